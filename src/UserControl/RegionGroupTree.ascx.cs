/*
 * Builds a TreeView of user groups under a single root, with an extra leaf for users not assigned
 * to a unit, and exposes the numeric value of the selected leaf as RegionGroupID. The tree is
 * built only on the first request, from ComGroupBLL data, by placing each group under the node
 * found from its Path; after that the TreeView keeps its own nodes across postbacks.
 * Page_PreRender toggles the selected node open or closed and swaps its folder image, while
 * SelectedNodeChanged passes the tree's own selection event on to subscribers.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model;
using BELDARIO.Exam.Model.Entity;

namespace Web.UserControl
{
    public partial class RegionGroupTree : System.Web.UI.UserControl
    {
        /// <summary>
        /// Path lengths for each tree depth; only index 2 is read, to mark area nodes that are
        /// drawn collapsed.
        /// </summary>
        private readonly int[] path_lengths = { 3, 7, 11, 15 };

        private int _groupID;

        public const string leaf_gif = "~/UserControl/images/leaf.gif";
        private const string folder_gif = "~/UserControl/images/folder.gif";
        private const string folder_open_gif = "~/UserControl/images/folder-open.gif";

        public const string rootValue = "0";

        public int RegionGroupID
        {
            get
            {
                return _groupID;
            }
        }

        public event EventHandler SelectedNodeChanged;        //改变事件

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on every request before any node lookup, since FindNode and value paths split on
            // this character.
            RegionGroupTreeView.PathSeparator = '>';
            if (!IsPostBack)
            {
                RenderRegionGroupTree();
            }
            else
            {
                TreeNode node = RegionGroupTreeView.SelectedNode;
                // Only leaves, or a node valued -2, set RegionGroupID; selecting a folder leaves
                // it at 0, and the unassigned leaf gives -1.
                if ((node != null && node.ImageUrl == leaf_gif) || (node != null && node.Value == "-2"))
                {
                    _groupID = Convert.ToInt32(node.Value);
                }
            }
        }

        private void RenderRegionGroupTree()
        {
            IOrderedEnumerable<ComGroup> data = ComGroupBLL.GetTreeviewData();
            RegionGroupTreeView.Nodes.Add(new TreeNode("所有用户", "0", folder_open_gif));
            RegionGroupTreeView.Nodes[0].ChildNodes.Add(new TreeNode("未归属到单位", "-1", leaf_gif));

            foreach (ComGroup item in data)
            {
                if (item.Path.IsNullOrEmpty())
                {
                    continue;
                }
                // The Path with its first and last character removed is used as the parent's value
                // path, so each item's parent must appear earlier in data for FindNode to find it.
                TreeNode parent = RegionGroupTreeView.FindNode(RemoveFirstAndLastChar(item.Path));
                TreeNode node = new TreeNode(item.Name, item.Id.Value.ToString());
                bool hasNode = true;
                if (item.Group_Flag.HasValue && item.Group_Flag.Value == Enum_GroupFlags.Area)
                {
                    // An area whose path length is 11 is drawn collapsed, and it is dropped
                    // entirely when no item in data names it as parent; shallower areas are drawn
                    // open, and deeper ones get no image.
                    if (item.Path.Length == path_lengths[2])
                    {
                        if (data.Count(x => x.Parent_ID.Value == item.Id.Value) == 0)
                        {
                            hasNode = false;
                        }
                        node.Expanded = false;
                        node.ImageUrl = folder_gif;
                    }
                    else if (item.Path.Length < path_lengths[2])
                    {
                        node.ImageUrl = folder_open_gif;
                    }
                }
                else
                {
                    node.ImageUrl = leaf_gif;
                }

                if (hasNode)
                {
                    // Nodes built for skipped areas are simply discarded, so their subtree
                    // position stays empty.
                    parent.ChildNodes.Add(node);
                }
            }
        }

        protected void RegionGroupTreeView_SelectedNodeChanged(object sender, EventArgs e)
        {
            //调用事件
            if (SelectedNodeChanged != null)
            {
                // Subscribers receive the TreeView itself as sender, not this control.
                SelectedNodeChanged(sender, e);
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            TreeNode node = RegionGroupTreeView.SelectedNode;
            if (node != null)
            {
                // Runs on every request that has a selection, so the selected node flips between
                // open and closed each time; leaves keep their leaf image.
                node.ToggleExpandState();
                if (node.ImageUrl != leaf_gif)
                {
                    if (node.Expanded.HasValue && node.Expanded.Value == true)
                    {
                        node.ImageUrl = folder_open_gif;
                    }
                    else if (node.Expanded.HasValue && node.Expanded.Value == false)
                    {
                        node.ImageUrl = folder_gif;
                    }
                }
            }
        }

        private string RemoveFirstAndLastChar(string path)
        {
            if (path.IsNullOrEmpty())
            {
                return string.Empty;
            }
            // Drops one character at each end, e.g. "abcd" becomes "bc"; a one-character path
            // throws, because the length passed becomes -1.
            return path.Substring(1, path.Length - 2);
        }
    }
}
