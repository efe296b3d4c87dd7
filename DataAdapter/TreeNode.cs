/*
 * One node of a nested tree sent to the client; its children are kept in items as further TreeNode
 * objects, so the whole tree nests through that list.
 */
using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>树节点</summary>
    public class TreeNode
    {
        public int id { get; set; }
        public int fid { get; set; }
        public string text { get; set; }
        public string type { get; set; }
        public bool leaf { get; set; }
        public bool expanded { get; set; }
        public string extra { get; set; }
        public List<TreeNode> items { get; set; }
    }
}
