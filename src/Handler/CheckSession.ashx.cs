/*
 * Answers with plain text True or False, as written by bool.ToString, telling whether the session
 * holds a user with a non-empty user name. The session marker interface gives the handler access
 * to session state.
 */
using ElreDor.Classes;
using System.Web;
using System.Web.Services;


namespace ElreDor.Handler
{
    public class CheckSession : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            bool isLoggedIn = !string.IsNullOrEmpty(SessionState._User?.UserName);
            context.Response.Write(isLoggedIn);
        }

        public bool IsReusable => false;
    }
}
