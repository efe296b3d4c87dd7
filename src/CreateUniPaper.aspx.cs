/*
 * Lists paper-selection schemes, loaded through a PaperParamBLL built for the signed-in user, so
 * that one can be picked. The first request binds the grid once: BindColumns_PaperParam sets the
 * columns and Init_PaperParamList fills them. Just before rendering, PaperParamList_PreRender
 * rewrites each row's cells by position.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using System.IO.Compression;


namespace Web
{
    public partial class CreateUniPaper : System.Web.UI.Page
    {
       

        #region 事件
        protected void Page_Load(object sender, EventArgs e)
        {
            // Users without a valid state are sent to the login page and nothing is bound.
            if (!UserState.IsValid)
            {
                Response.Redirect("login.htm");
                return;
            }
            // Only the first, non-postback request binds the grid.
            if (IsPostBack)
                return;
            Init_PaperParamList();
        }

        protected void PaperParamList_PreRender(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, string> typeDic =
                    BELDARIO.Exam.Enum.EnumComMethod.GetEnumDic(typeof(Enum_PaperParamType));
                int index = 1;
                foreach (GridViewRow row in SolutionList.Rows)
                {
                    // The radio id and the label read the scheme ID in cell 1 and the name in cell
                    // 2 before those cells are overwritten. For example, ID 7 and name A give
                    // radio id 7-A, a label calling showInfo('random',7), and cell 1 becomes 1.
                    row.Cells[0].Text = "<input type='radio' id = '" + row.Cells[1].Text + "-" + row.Cells[2].Text +
                              "' onclick='chooseSolution($(this))' ></input>";
                    row.Cells[2].Text =
                        "<label class=\"Btn\" onclick=\"showInfo('random'," + row.Cells[1].Text + ");\">" + row.Cells[2].Text +
                        "</label>";
                    row.Cells[1].Text = index++.ToString();
                    // A type value missing from the dictionary throws, and the empty catch then
                    // leaves the remaining rows unconverted.
                    row.Cells[3].Text = typeDic[row.Cells[3].Text];
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 初始化页面参数
        private void Init_PaperParamList()
        {
            //绑定选题方案列表
            BindColumns_PaperParam();
            DataAdapter.DataList<PaperParamBasic> paperParams;
            // A page size of int.MaxValue on page 1 fetches every scheme, in ascending ID order.
            new PaperParamBLL(UserState.ID).RetrieveBrief(new BELDARIO.Exam.Model.Filter.Filter_PaperParam(), int.MaxValue, 1, PaperParamBLL.SortOrder.IDAsc, out paperParams, false);
            SolutionList.DataSource = paperParams.data.rows;
            SolutionList.DataBind();

            UpdatePanel2.Update();
        }



        private void BindColumns_PaperParam()
        {
            //首先移除已有的列
            int count = SolutionList.Columns.Count;
            // Column 0 is kept for the radio button, and index 1 is removed count-1 times. With 6
            // columns, 5 removals leave one. The columns added next become cells 1 to 5, which
            // PreRender reads by position.
            for (int i = 1; i < count; i++)
            {
                SolutionList.Columns.RemoveAt(1);
            }
            //再添加需要展示的列
            BoundField paperID_Field = new BoundField();
            paperID_Field.DataField = "ID";
            paperID_Field.HeaderText = "方案序号";
            SolutionList.Columns.Add(paperID_Field);

            BoundField paperName_Field = new BoundField();
            paperName_Field.DataField = "Name";
            paperName_Field.HeaderText = "方案名称";
            SolutionList.Columns.Add(paperName_Field);

            BoundField paperType_Field = new BoundField();
            paperType_Field.DataField = "ParamType";
            paperType_Field.HeaderText = "出卷类型";
            SolutionList.Columns.Add(paperType_Field);

            BoundField paperAuthor_Field = new BoundField();
            paperAuthor_Field.DataField = "AuthorName";
            paperAuthor_Field.HeaderText = "出卷人";
            SolutionList.Columns.Add(paperAuthor_Field);

            BoundField paperCreateTime_Field = new BoundField();
            paperCreateTime_Field.DataField = "CreatedTime";
            paperCreateTime_Field.HeaderText = "创建时间";
            paperCreateTime_Field.DataFormatString = "{0:yyyy-MM-dd HH:mm}";
            SolutionList.Columns.Add(paperCreateTime_Field);
        }
        #endregion


        protected void RefreshBtn_Click(object sender, EventArgs e)
        {
            
        }
    }
}
