/*
 * Holds static values shared across the site: the website URL from app settings, a fixed
 * month-day-year display format, and a User object kept in the current HTTP session under "_User".
 */
using System;
using System.Web;

namespace ElreDor.Classes
{
    public class SessionState
    {
        public static string WebsiteURL
        {
            get
            {
                return Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["WebsiteURL"]);
            }
        }
        public static string DateFormat
        {
            get
            {
                return "MMM-dd-yyyy";

            }
        }
        public static User _User
        {
            get
            {
                // Yields null when nothing has been stored under this key for the session.
                if (HttpContext.Current.Session["_User"] != null)
                    return (User)HttpContext.Current.Session["_User"];
                else
                    return null;
            }
            set
            {
                HttpContext.Current.Session["_User"] = value;
            }
        }
    }
}
