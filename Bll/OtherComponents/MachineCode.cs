/*
 * Derives a stable machine code by hashing the machine name and its non-loopback physical
 * addresses through Security.MD5.Encrypt, then upper-casing the result.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>本服务器的机器码：机器名与各网卡物理地址的 MD5，同一台机器不变</summary>
    public static class MachineCode
    {
        public static string GetMachineCode()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).Where(m => m.Trim('0') != "").OrderBy(m => m);
            return Security.MD5.Encrypt(Environment.MachineName + "|" + string.Join(",", macs)).ToUpper();
        }
    }
}
