/*
 * Passes the exam id and identity from the query string to the SelectUser1 control and sets it to
 * the judging-group creation task; missing values convert to 0.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Web.UserControl;

namespace Web.Widget
{
    public partial class SelectJudger : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int examid = Convert.ToInt32(Request.QueryString["id"]);
            int identity = Convert.ToInt32(Request.QueryString["identity"]);
            SelectUser1.ExamID = examid;
            SelectUser1.Identity = identity;
            SelectUser1.WhatIamDoing = Web.UserControl.IamDoing.CreatingJGroup;
        }
    }
}
