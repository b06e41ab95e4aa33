namespace ElreDor
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl masterBody;
        protected global::System.Web.UI.WebControls.HiddenField hfHasSecurityAnswer;
        protected global::System.Web.UI.WebControls.HiddenField hfHasHasSalt;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor logoLink;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl HighPriorityBanner;
        protected global::System.Web.UI.WebControls.Literal litHighPriorityAnnouncements;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl statusText;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl statusTime;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl userAvailabilityDiv;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl notificationIcon;
        protected global::System.Web.UI.WebControls.Literal litNotificationCount;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl notificationList;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ViewAllAnnouncement;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl usernameDisplay2;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl userEmail;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor myProfile;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor logoutLink;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl usernameDisplay;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl FavoritesMenu;
        protected global::System.Web.UI.WebControls.Literal litFavoriteMenus;
        protected global::System.Web.UI.WebControls.Literal litSidebarMenus;
        protected global::System.Web.UI.WebControls.LinkButton lnkAdminConsole;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl adminConsoleIcon;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl adminConsoleLabel;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
        protected global::System.Web.UI.WebControls.RadioButton rbAvailable;
        protected global::System.Web.UI.WebControls.RadioButton rbNotAvailable;
        protected global::System.Web.UI.WebControls.RadioButton rbAvailableLater;
        protected global::System.Web.UI.WebControls.TextBox fromTime;
        protected global::System.Web.UI.WebControls.TextBox toTime;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.DropDownList ddlSecurityQuestion1;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer1;
        protected global::System.Web.UI.WebControls.DropDownList ddlSecurityQuestion2;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer2;
        protected global::System.Web.UI.WebControls.DropDownList ddlSecurityQuestion3;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer3;
        protected global::System.Web.UI.WebControls.Button btnSaveSecurityQuestions;
        protected global::System.Web.UI.WebControls.HiddenField hfGlobalUserId;
        protected global::System.Web.UI.WebControls.HiddenField hfGlobalUserName;
        protected global::System.Web.UI.WebControls.HiddenField hfFavoriteMenusJson;
    }
}
