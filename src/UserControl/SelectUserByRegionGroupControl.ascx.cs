/*
 * A two-list teacher picker. The left list holds teachers from the region group selected in
 * RegionGroupTree1; the right list holds the chosen teachers. On a normal postback the left list
 * is rebuilt in PreRender from the current region and from WhatIamDoing. When the Add or Delete
 * button caused the postback, the rebuild is skipped so the items just moved are not lost. At the
 * end of every PreRender the right list's values are copied into SelectedUserIDs.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Web.UserControl
{
    public partial class SelectUserByRegionGroupControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// A new empty list is created on each request and filled only in PreRender, so reading it
        /// before then gives nothing.
        /// </summary>
        private List<int> _selectedUserIDs = new List<int>();   //对外面供数据，选中的ID

        /// <summary>
        /// The button handlers run before PreRender and set this flag, which tells PreRender not to
        /// rebuild the left list.
        /// </summary>
        private bool postBackByAddOrDeleteBtn = false;  //两个按钮被点击则为真



        /// <summary>
        /// 供获取选择对象方法获取的公共属性 
        /// </summary>
        public List<int> SelectedUserIDs
        {
            get
            {
                return this._selectedUserIDs;
            }
        }

        private IamDoing _whatIamDoing;

        public IamDoing WhatIamDoing
        {
            get { return _whatIamDoing; }
            set { _whatIamDoing = value; }
        }

        private int? _updatingJGroupID;

        public int? UpdatingJGroupID
        {
            get { return _updatingJGroupID; }
            set { _updatingJGroupID = value; }
        }

        public int ExamID { set; get; }

        //1是单选教师 IdentityType  2是多选教师
        public int Identity { set; get; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Identity 1 forces single selection; any other value keeps the mode set in the
            // markup.
            if (this.Identity == 1)//如果选择单选教师
            {
                teacherList.SelectionMode = ListSelectionMode.Single;//单选
            }
        }

        protected void Page_LoadComplete(object sender, EventArgs e)
        {
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {

            if (!postBackByAddOrDeleteBtn)
            {
                //注意，这里还是需要根据当前选择的地域来取用户的。
                this.PreRenderTeacherListBySelectedSchoolID();
            }

            // The right list is read only after any rebuild of the left list, so the IDs match
            // what will be rendered.
            _selectedUserIDs.Clear();
            foreach (ListItem it in selectedTeacherList.Items)
            {
                _selectedUserIDs.Add(Convert.ToInt32(it.Value));
            }
        }



        private void PreRenderTeacherListBySelectedSchoolID()
        {

            // -1 filters for teachers with no group, 0 removes the group filter, and any other
            // value filters on that group ID.
            int tmpSchoolID = RegionGroupTree1.RegionGroupID;

            //每回发一次就清理
            this.teacherList.Items.Clear();

            Filter_UserInfo fil = new Filter_UserInfo()
                                                {
                                                    Group_ID = tmpSchoolID == -1 ? (int?)null : tmpSchoolID,
                                                    Type = Enum_UserType.教师,
                                                };
            if (tmpSchoolID == -1)
            {
                fil.Group_ID_IsNull = true;
            }
            if (tmpSchoolID == 0)
            {
                fil.Group_ID_IsNull = null;
                fil.Group_ID = null;
            }

            var bll = new JudgeManageBLL(UserState.ID);

            // When creating a group, teachers already in any group of this exam are excluded. An
            // empty exclusion list is passed as null.
            if (_whatIamDoing == IamDoing.CreatingJGroup)
            {
                List<int> tmp = bll.GetUserIDInAllCurrentJGroup(ExamID).ToList();
                fil.Ids_NE = tmp.Count > 0 ? tmp : null;
            }
            else if (_whatIamDoing == IamDoing.UpdateJGroup)
            {
                // Updating requires UpdatingJGroupID to be set, otherwise this throws. The
                // exclusion list is passed even when it is empty.
                if (!_updatingJGroupID.HasValue) throw new Exception("正在更新组时，必须指定正在更新的组ID");
                fil.Ids_NE = bll.GetUserIDInAllCurrentJGroup(ExamID).ToList();
            }

            List<BELDARIO.Exam.Model.Entity.UserInfo> userList;
            // Only these three fields are loaded. Each item shows "UserName（RealName）" and stores
            // Id as its value.
            string[] fields = new string[] { "Id", "UserName", "RealName" };
            new UserBLL().Retrieve(fil, out userList, fields);
            if (userList.Count > 0)
            {
                userList.ForEach(x =>
                {
                    ListItem listitem = new ListItem(string.Format("{0}（{1}）", x.UserName, x.RealName), x.Id.Value.ToString());
                    this.teacherList.Items.Add(listitem);
                });

            }

        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            this.postBackByAddOrDeleteBtn = true;


            // In single mode, a teacher already on the right is moved back to the left before the
            // new one takes its place.
            if (this.Identity == 1)//如果选择单选教师
            {
                if (teacherList.SelectedItem != null)
                {
                    //如果右边已经有了一个老师，暂时换下去
                    if (selectedTeacherList.Items.Count == 1)
                    {
                        ListItem item = selectedTeacherList.Items[0];
                        selectedTeacherList.Items.Remove(item);
                        teacherList.Items.Add(item);
                    }
                    //加入右边，从左边删除
                    selectedTeacherList.Items.Add(teacherList.SelectedItem);
                    teacherList.Items.Remove(teacherList.SelectedItem);
                }
                return;
            }


            // Items cannot be removed from teacherList while looping over it. They are collected
            // here and removed later, when this control's PreRender fires.
            List<ListItem> willDeleteItem = new List<ListItem>();   //删除一整批

            foreach (ListItem it in this.teacherList.Items)
            {

                if (it.Selected)
                {
                    ListItem listitem = new ListItem(it.Text, it.Value);
                    // ListItem equality compares both Text and Value, so a teacher already on the
                    // right is neither added again nor removed from the left.
                    if (!selectedTeacherList.Items.Contains(listitem))
                    {
                        this.selectedTeacherList.Items.Add(listitem);
                        //置删除标志
                        willDeleteItem.Add(it);
                    }
                }
            }

            this.PreRender += (s, ee) => { willDeleteItem.ForEach(x => { this.teacherList.Items.Remove(x); }); };

        }

        protected void btnDelete_Click(object sender, EventArgs e)
        {
            this.postBackByAddOrDeleteBtn = true;
            //删除只需要把右边已选中的全体移到左边去即可。
            List<ListItem> willDeleteItem = new List<ListItem>();
            // Items are collected first and moved afterwards, because the collection cannot change
            // during the loop. Moved items are appended to the end of the left list.
            foreach (ListItem it in this.selectedTeacherList.Items)
            {
                if (it.Selected)
                {
                    willDeleteItem.Add(it);
                }
            }

            willDeleteItem.ForEach(x =>
            {
                selectedTeacherList.Items.Remove(x);
                this.teacherList.Items.Add(x);
            });
        }
}
}
