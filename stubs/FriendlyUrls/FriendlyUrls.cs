// Stand-in for Microsoft.AspNet.FriendlyUrls (not served by NuGet): only the members ElreDor calls.
// Extensionless URLs reach their .aspx page; with RedirectMode.Permanent/Temporary a GET of /X.aspx is
// redirected to /X. POSTs, page-method calls (/X.aspx/Method) and handlers are never redirected.
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.UI;

namespace Microsoft.AspNet.FriendlyUrls
{
    public enum RedirectMode { Off, Temporary, Permanent }

    public class FriendlyUrlSettings
    {
        public RedirectMode AutoRedirectMode { get; set; }
    }

    public static class RouteCollectionExtensions
    {
        public static void EnableFriendlyUrls(this RouteCollection routes, FriendlyUrlSettings settings)
        {
            routes.RouteExistingFiles = true;
            routes.Add(new FriendlyUrlRoute(settings));
        }
    }

    internal class FriendlyUrlRoute : RouteBase
    {
        private readonly FriendlyUrlSettings settings;

        public FriendlyUrlRoute(FriendlyUrlSettings settings) { this.settings = settings; }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            var request = httpContext.Request;
            string path = request.AppRelativeCurrentExecutionFilePath;
            if (!string.IsNullOrEmpty(request.PathInfo) || path == null)
                return null;
            if (path.EndsWith(".aspx", System.StringComparison.OrdinalIgnoreCase))
            {
                if (settings.AutoRedirectMode == RedirectMode.Off || request.HttpMethod != "GET")
                    return null;
                string target = VirtualPathUtility.ToAbsolute(path.Substring(0, path.Length - 5));
                if (target.EndsWith("/Default", System.StringComparison.OrdinalIgnoreCase))
                    return null;
                return new RouteData(this, new RedirectHandler(target + request.Url.Query, settings.AutoRedirectMode == RedirectMode.Permanent));
            }
            if (path.EndsWith("/") || VirtualPathUtility.GetExtension(path) != "")
                return null;
            // Only an exact match to an existing page is served; the real FriendlyUrls also maps
            // extra trailing segments (such as /Orders/Details/5) to the nearest page and exposes
            // them as URL segments, which this stub never does.
            string page = path + ".aspx";
            if (!HostingEnvironment.VirtualPathProvider.FileExists(page))
                return null;
            return new RouteData(this, new FriendlyPageHandler(page));
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;
    }

    internal class FriendlyPageHandler : IRouteHandler
    {
        private readonly string page;
        public FriendlyPageHandler(string page) { this.page = page; }

        public IHttpHandler GetHttpHandler(RequestContext requestContext) =>
            (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath(page, typeof(Page));
    }

    internal class RedirectHandler : IRouteHandler, IHttpHandler
    {
        private readonly string url;
        private readonly bool permanent;
        public RedirectHandler(string url, bool permanent) { this.url = url; this.permanent = permanent; }

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (permanent) context.Response.RedirectPermanent(url, false);
            else context.Response.Redirect(url, false);
        }
    }
}
