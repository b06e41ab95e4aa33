/*
 * A JSON endpoint that adds, removes or reorders the signed-in user's favourite menu entries. It
 * trims the action, menuId, menuTitle, menuUrl and orderedMenuIds inputs, lowercases the action,
 * and calls UserClass with the session user's id. Every branch writes a single JSON object through
 * WriteJson and returns. The status is 401 with no session user, 400 for missing or bad input or
 * an unknown action, and 500 when an exception is logged.
 */
using System;
using System.Web;
using System.Web.SessionState;
using ElreDor.Classes;
using System.Web.Script.Serialization;


namespace ElreDor.Handler
{
    public class MenuFavorites : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";

            try
            {
                // This check comes before any input is read, so a request without a session user
                // always gets 401.
                if (SessionState._User == null)
                {
                    context.Response.StatusCode = 401;
                    WriteJson(context, new { success = false, message = "Unauthorized" });
                    return;
                }

                // HttpRequest's indexer searches the query string, form, cookies and server
                // variables. Lowercasing lets "Add" and "ADD" match.
                string action = (context.Request["action"] ?? string.Empty).Trim().ToLowerInvariant();
         
                string menuId = (context.Request["menuId"] ?? string.Empty).Trim();
                string menuTitle = (context.Request["menuTitle"] ?? string.Empty).Trim();
                string menuUrl = (context.Request["menuUrl"] ?? string.Empty).Trim();
                string orderedMenuIds = (context.Request["orderedMenuIds"] ?? string.Empty).Trim();


                
                UserClass uc = new UserClass();
                int userId = Convert.ToInt32(SessionState._User.UserId);

                // Reorder is handled before the menuId check because it uses only orderedMenuIds.
                if (action == "reorder")
                {
                    // For example, "5,,9," gives "5" and "9". Entries are not trimmed, so "5, 9"
                    // passes " 9" with its leading space.
                    string[] menuIds = orderedMenuIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (menuIds.Length == 0)
                    {
                        context.Response.StatusCode = 400;
                        WriteJson(context, new { success = false, message = "Favorite order is required." });
                        return;
                    }

                    uc.UpdateUserFavoriteMenuOrder(userId, menuIds);
                    WriteJson(context, new { success = true });
                    return;
                }


                // Both add and remove need menuId, so an unknown action sent without a menuId gets
                // this message instead of "Invalid action."
                if (string.IsNullOrWhiteSpace(menuId))
                {
                    context.Response.StatusCode = 400;
                    WriteJson(context, new { success = false, message = "Menu ID is required." });
                    return;
                }

                if (action == "add")
                {
                    if (string.IsNullOrWhiteSpace(menuTitle) || string.IsNullOrWhiteSpace(menuUrl))
                    {
                        context.Response.StatusCode = 400;
                        WriteJson(context, new { success = false, message = "Menu title and URL are required." });
                        return;
                    }

                    // Accepts a URL that starts with "/" or "http" in any case. "Reports/x.aspx"
                    // is rejected, while "/Reports/x.aspx" and a value beginning "HTTPS:" pass.
                    if (!menuUrl.StartsWith("/", StringComparison.OrdinalIgnoreCase) &&
                        !menuUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        context.Response.StatusCode = 400;
                        WriteJson(context, new { success = false, message = "Invalid menu URL." });
                        return;
                    }

                    uc.AddUserFavoriteMenu(userId, menuId, menuTitle, menuUrl);
                    WriteJson(context, new { success = true });
                    return;
                }

                if (action == "remove")
                {
                    uc.RemoveUserFavoriteMenu(userId, menuId);
                    WriteJson(context, new { success = true });
                    return;
                }

                // Reached only by an action other than reorder, add or remove.
                context.Response.StatusCode = 400;
                WriteJson(context, new { success = false, message = "Invalid action." });
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                // Any failure, including a non-numeric session UserId, ends as a 500 with a
                // generic message.
                context.Response.StatusCode = 500;
                WriteJson(context, new { success = false, message = "Something went wrong." });
            }
        }

        public bool IsReusable
        {
            // False means a new handler instance serves each request.
            get { return false; }
        }

        private static void WriteJson(HttpContext context, object payload)
        {
            // Serializes the anonymous object's properties as JSON keys, for example
            // {"success":false,"message":"Unauthorized"}.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            context.Response.Write(serializer.Serialize(payload));
        }
    }
}
