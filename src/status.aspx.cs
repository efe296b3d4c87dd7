/*
 * Lists online users in a repeater. A numeric kick query value first deletes that user's online
 * status, then returns to the referring page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BELDARIO.Exam.BLL;

namespace Web
{
    public partial class status : System.Web.UI.Page
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            int userId = -1;

            if (int.TryParse(Request.QueryString["kick"], out userId))
            {
                Service<UserBLL>.Load().DeleteStatuByUserID(userId);
                // Only the referrer's path is kept, so its query string, including kick, is
                // dropped and the reloaded page lists users without kicking again.
                Response.Redirect(Request.UrlReferrer.AbsolutePath, true);
            }

            List<BELDARIO.Exam.BLL.OtherComponents.OnlineUser> onlineUsers;
            Service<UserBLL>.Load().RetrieveAllOnlineStatus(out onlineUsers);
            this.onlineList.DataSource = onlineUsers;
            this.onlineList.DataBind();
        }
    }
}
