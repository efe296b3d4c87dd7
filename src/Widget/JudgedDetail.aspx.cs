/*
 * Shows one ambiguous-answer submission. The AMBIGUOUSDETAILID query value selects a single
 * AmbiguousDetails record, which is bound to ListView1 as a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using BELDARIO.Exam.Model.Filter;

namespace Web.Widget
{
    public partial class JudgedDetail : System.Web.UI.Page
    {
        int ambiguousDetailID;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing query value converts to 0; a non-numeric one throws FormatException,
                // which is rethrown unchanged.
                ambiguousDetailID = Convert.ToInt32(Request.QueryString["AMBIGUOUSDETAILID"]);
            }
            catch (Exception)
            {
                throw;
            }
            AmbiguousDetails ad = new AmbiguousDetailBLL().Retrieve(ambiguousDetailID);
            //已批阅的提交详情默认都是生效的，并且是有赋分的。
            ListView1.DataSource = new List<AmbiguousDetails>() {ad};
            ListView1.DataBind();
        }
    }
}
