/*
 * Creates a business-layer object of type T bound to the current user's ID.
 */
using System.Web;
using BELDARIO.Exam.BLL;

namespace Web
{
    public static class Service<T> where T : BLL_Root, new()
    {
        public static T Load()
        {
            var needCheck = BLL_Root.NeedCheckProductAuthorization;

            return new T() {CurrentUserId = UserState.ID};
        }
    }
}
