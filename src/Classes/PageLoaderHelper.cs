/*
 * Queues client script that calls showPageLoader() or hidePageLoader() once the page renders,
 * through ScriptManager startup scripts. Each call uses a fixed key per page type, so registering
 * the same call twice in one request runs it only once.
 */
using System;
using System.Web.UI;

namespace ElreDor.Classes
{
    public static class PageLoaderHelper
    {
        public static void ShowPageLoader(Page page)
        {
            if (page == null) throw new ArgumentNullException("page");

            ScriptManager.RegisterStartupScript(
                page,
                page.GetType(),
                "ShowPageLoader",
                "showPageLoader();",
                true
            );
        }

        public static void HidePageLoader(Page page)
        {
            if (page == null) throw new ArgumentNullException("page");

            ScriptManager.RegisterStartupScript(
                page,
                page.GetType(),
                "HidePageLoader",
                "hidePageLoader();",
                true
            );
        }
    }
}
