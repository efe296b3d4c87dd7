/*
 * Passes every request on server-side to the page named by the TJumpUrl setting, so the browser's
 * address stays unchanged.
 */
using System.Web;
using System.Configuration;

namespace Web.Handlers
{
    public class ShortLogin : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Server.Transfer(ConfigurationManager.AppSettings["TJumpUrl"]);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
