using System;
using System.Diagnostics;
using System.Threading;
using BELDARIO.Exam.BLL.OtherComponents;

namespace BELDARIO.Exam.BLL
{
    public static class Monitor
    {
        /// <summary>后台线程：按检查间隔不断清除超时未报到的在线状态</summary>
        public static void RefreshOnline()
        {
            while (true)
            {
                try
                {
                    ReLoginManager.RemoveTimeout();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("刷新在线状态失败: " + ex.Message);
                }
                Thread.Sleep(ReLoginManager.CheckOnlineIntervalTime > TimeSpan.Zero ? ReLoginManager.CheckOnlineIntervalTime : TimeSpan.FromSeconds(30));
            }
        }
    }
}
