/*
 * Reads the file version of an assembly in a given folder, chosen by enum member.
 */
using System.Diagnostics;

namespace Web
{
    /// <summary>
    /// 获取dll文件的版本号
    /// </summary>
    public class AllDllVersion
    {
        public enum DllType
        {
            Bll,
            SQLServerDAL,
            Web,
            Framework,
            Model,
            DataAdapter
        }

        private string currentDirectory;
        public AllDllVersion(string bllDirectory)
        {
            currentDirectory = bllDirectory;
        }
        public string GetVersion(DllType dllType)
        {
            // The enum member's name becomes the file name, so DllType.Bll maps to folder\Bll.dll.
            string assemblyname = currentDirectory + "\\" + dllType + ".dll";
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assemblyname);
            return info.FileVersion;
        }
    }
}
