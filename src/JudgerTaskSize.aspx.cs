/*
 * Shows the judger allocations for the exam named by the examid query string in GridView1. The id
 * is saved in ViewState on the first request and read back on postbacks, and the grid is rebound
 * on every request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Model.Entity;

namespace Web
{
    public partial class JudgerTaskSize : Page
    {
        private int Examid;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                var examid = Request.QueryString["examid"];
                ViewState["examid"] = examid;
            }
            // A missing id gives 0 and skips binding; non-numeric text throws FormatException.
            Examid = Convert.ToInt32(ViewState["examid"]);
            if (Examid != 0)
            {
                InitView();
            }
        }

        private void InitView()
        {
            JudgeExamBLL bll = new JudgeExamBLL(UserState.ID);
            List<JudgerAllocate> allocates = null;
            int total = 0;
            bll.RetrieveAllocate(Examid, out allocates, out total, 0, 0, true);
            // A null list leaves the grid as it was.
            if (allocates != null)
            {
                this.GridView1.DataSource = allocates;
                this.GridView1.DataBind();
            }
        }
    }
}
