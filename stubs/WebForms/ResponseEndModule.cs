// Stand-in (not Microsoft's code) for how ASP.NET stops a page at Response.End(), which Mono's runtime does
// not always do.
//
// Response.End() (and Response.Redirect(url)) stop a page by aborting its thread. Pages catch that
// ThreadAbortException (catch (ThreadAbortException) { }, catch (Exception)); ASP.NET raises it again at the
// end of the catch, so the page stops after its file. Mono 6.8 often does not: the thread stays
// "AbortRequested", the page goes on to render, and its HTML lands after the downloaded file. This module,
// registered in Web.config, raises the pending abort again at the page's next stage, where Page.ProcessRequest
// ends the page as ASP.NET does.
using System;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.UI;

namespace ElreDor.Stubs
{
    public class ResponseEndModule : IHttpModule
    {
        private static readonly MethodInfo AbortState =
            typeof(Thread).GetMethod("GetAbortExceptionState", BindingFlags.Instance | BindingFlags.NonPublic);

        public void Init(HttpApplication application)
        {
            application.PreRequestHandlerExecute += (sender, e) =>
            {
                var page = application.Context.Handler as Page;
                if (page == null) return;
                page.InitComplete += StopIfEnded;
                page.LoadComplete += StopIfEnded;
                page.PreRenderComplete += StopIfEnded;
                page.SaveStateComplete += StopIfEnded;
            };
        }

        /// <summary>Raises again an abort that the page's code caught and that Mono left pending.</summary>
        private static void StopIfEnded(object sender, EventArgs e)
        {
            Thread thread = Thread.CurrentThread;
            if ((thread.ThreadState & ThreadState.AbortRequested) == 0) return;
            object state = AbortState.Invoke(thread, null);
            Thread.ResetAbort();
            thread.Abort(state);
        }

        public void Dispose() { }
    }
}
