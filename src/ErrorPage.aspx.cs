/*
 * Logs the latest unhandled error when the error page loads. It takes the exception from the
 * server, or from the LastError session entry if the server has none, and unwraps an
 * HttpUnhandledException. It then wraps the exception with the status code, URL, user and client
 * IP, and passes it to the error log. The server error is cleared only after logging, and the
 * session entry is removed either way.
 */
using System;
using System.Web.UI;

namespace ElreDor
{
    public partial class ErrorPage : Page
    {
        private Classes.ErrorLog _ErrorLog = new Classes.ErrorLog();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var ex = Server.GetLastError();
                if (ex == null)
                    ex = Session["LastError"] as Exception;

                // Wrap with URL + user context so the log entry is useful
                int statusCode = Response.StatusCode;
                string url = Request.QueryString["aspxerrorpath"]
                          ?? Request.RawUrl
                          ?? "unknown";
                string user = Context.User?.Identity?.Name ?? "Anonymous";
                // A forwarded-for header, when present, takes priority over the direct connection
                // address.
                string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"]
                          ?? Request.ServerVariables["REMOTE_ADDR"]
                          ?? "unknown";

                // Unwrap HttpUnhandledException to get the real inner exception
                if (ex is System.Web.HttpUnhandledException && ex.InnerException != null)
                    ex = ex.InnerException;

                if (ex != null)
                {
                    string message = $"HTTP {statusCode} | URL: {url} | User: {user} | IP: {ip} | Error: {ex.Message}";
                    Exception wrapped;
                    try
                    {
                        // Throwing and catching gives the wrapper a populated stack trace before
                        // it is logged.
                        throw new Exception(message, ex);
                    }
                    catch (Exception thrown)
                    {
                        wrapped = thrown;
                    }
                    _ErrorLog.InsertErrorlog(wrapped);
                    Server.ClearError();
                }
                Session.Remove("LastError");
            }
            catch { }
        }
    }
}
