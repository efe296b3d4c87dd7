/*
 * Takes a posted list of problem IDs and adds them to the current user's personal problem library
 * under the collection category.
 */
using BELDARIO.Exam.BLL;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;
using System;
using System.Web;
using System.Web.SessionState;

namespace Web
{
    /// <summary>
    /// Summary description for AddToMyProbLib
    /// </summary>
    public class AddToMyProbLib : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string probids = context.Request.Form["probids"];
            // An absent or empty probids field gets an empty reply. Otherwise the reply is "OK" on
            // success or the exception message, so a client can tell success only by the exact
            // text OK.
            if (!string.IsNullOrEmpty(probids))
            {
                try
                {
                    new PersonalProblemLibBLL(UserState.ID).AddProblemToLib(BELDARIO.Exam.BLL.ExtendMethod.GetIntList(probids), Enum_PersonalProblemLibCategory.CollectionLib);
                    context.Response.Write("OK");
                }
                catch (Exception e)
                {
                    context.Response.Write(e.Message);
                }
            }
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
