/*
 * Role and permission rows, with a role's operation names joined into one string.
 */
using System.Collections.Generic;

namespace DataAdapter
{
    public class RoleInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        /// <summary>角色包含的操作名称，以“、”连接</summary>
        public string role { get; set; }
        /// <summary>内置角色</summary>
        public bool inner { get; set; }
        /// <summary>
        /// roles holds integers separately from the joined text in role, and nothing here keeps the
        /// two consistent.
        /// </summary>
        public List<int> roles { get; set; }
    }

    public class PermissionInfo
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
