/*
 * Turns on friendly URLs, so pages answer without the .aspx extension and requests that use it get
 * a permanent redirect.
 */
using Microsoft.AspNet.FriendlyUrls;
using System.Web;
using System.Web.Routing;

namespace ElreDor
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            var settings = new FriendlyUrlSettings();
            settings.AutoRedirectMode = RedirectMode.Permanent;
            routes.EnableFriendlyUrls(settings);
        }
    }
}
