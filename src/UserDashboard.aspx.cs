using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;



namespace ElreDor
{
    public partial class UserDashboard : System.Web.UI.Page
    {
        private void LoadAnnouncements()
        {
            var highPriorityAnnouncements = _AnnouncementClass.GetAnnouncementsHighPriorityForUser(SessionState._User.UserId)
                                      .GroupBy(a => a.Id)
                                      .Select(g => g.First()) // take one record per Id
                                      .OrderByDescending(a => a.CreatedDate)
                                      .ToList();

            // Group by date
            var groupedAnnouncements = highPriorityAnnouncements
                .GroupBy(a => a.CreatedDate.Date)
                .OrderByDescending(g => g.Key);

            foreach (var dateGroup in groupedAnnouncements)
            {
                string headingDate = dateGroup.Key.ToString("MMMM dd, dddd");

                // Day section start
                Literal litDayStart = new Literal();
                litDayStart.Text = $@"
<div class='item Alerts-item'>
    <button type='button' aria-expanded='true' aria-controls='collapse-{dateGroup.Key:yyyyMMdd}' data-toggle='collapse' href='#collapse-{dateGroup.Key:yyyyMMdd}' class='m-0 p-0 btn btn-link text-decoration-none text-dark'>
        <p class='day-heading'><i class='icon ion-android-arrow-dropright text-muted'></i>{headingDate}</p>
    </button>
    <div data-parent='#exampleAccordion' id='collapse-{dateGroup.Key:yyyyMMdd}' class='collapse show'>
";
                exampleAccordion.Controls.Add(litDayStart);

                // Add announcements for this day
                foreach (var announcement in dateGroup)
                {
                    string time = announcement.CreatedDate.ToString("hh:mmtt");
                    string iconClass = "fa-exclamation";
                    string alertClass = "bg-info-solid";
                    string alerterror = "bg-danger-solid";
                    string colorclass = "";
                    if (announcement.IsHighPriority)
                    {
                        colorclass = alerterror;
                    }
                    else
                    {
                        colorclass = alertClass;
                    }
                    if (!announcement.IsRead)
                    {
                        iconClass = "fa-exclamation";
                        alertClass = "bg-warning-solid";
                    }

                    Literal litAnnouncement = new Literal();
                    litAnnouncement.Text = $@"
        <div class='day-alert'>
            <div><p>{time}</p></div>
            <div class='alerticon {colorclass}'><i class='fa {iconClass}'></i></div>
            <div>
                <h6 class='alert-heading'>{System.Web.HttpUtility.HtmlEncode(announcement.Title)}</h6>
                <span class='font-300'>{System.Web.HttpUtility.HtmlEncode(announcement.Message)}</span>
            </div>
        </div>";
                    exampleAccordion.Controls.Add(litAnnouncement);
                }

                // Day section end
                Literal litDayEnd = new Literal { Text = $"</div></div>" };
                exampleAccordion.Controls.Add(litDayEnd);
            }
        }
     
    private void LoadNotifications()
        {
            var notifications = _AnnouncementClass.GetNotifications(SessionState._User.UserId)
                                .GroupBy(n => n.ID)
                                .Select(g => g.First())
                                .OrderByDescending(n => n.CreatedAt)
                                .ToList();

            var groupedNotifications = notifications
                .GroupBy(n => n.CreatedAt.Date)
                .OrderByDescending(g => g.Key);
            string Serverpath = System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
            foreach (var dateGroup in groupedNotifications)
            {
                string headingDate = dateGroup.Key.ToString("MMMM dd, dddd");
                string time = dateGroup.First().CreatedAt.ToString("hh:mmtt");

                // Day section start
                Literal litDayStart = new Literal();
                litDayStart.Text = $@"
<div class='item Alerts-item'>
    <button type='button' aria-expanded='true' aria-controls='collapse-{dateGroup.Key:yyyyMMdd}' data-toggle='collapse' href='#collapse-{dateGroup.Key:yyyyMMdd}' class='m-0 p-0 btn btn-link text-decoration-none text-dark'>
        <p class='day-heading'><i class='icon ion-android-arrow-dropright text-muted'></i>{headingDate} |  {time}</p>
    </button>
    <div data-parent='#NotificationAccordion' id='collapse-{dateGroup.Key:yyyyMMdd}' class='collapse show'>
";
                NotificationAccordion.Controls.Add(litDayStart);

                // Add notifications
                foreach (var notification in dateGroup)
                {
                    string notificationTime = notification.CreatedAt.ToString("hh:mmtt");

                    string targetUrl = Serverpath + notification.NotificationType;
                    Literal litNotification = new Literal();
                    litNotification.Text = $@"
        <div class='day-alert'>
           
            <div>
                <h6 class='alert-heading font-weight-normal'>
                    <a href='{System.Web.HttpUtility.HtmlEncode(targetUrl)}' target='_blank' class='text-dark d-block mx-15'>{System.Web.HttpUtility.HtmlEncode(notification.Notification)}</a>
                </h6>
            </div>
        </div>";
                    NotificationAccordion.Controls.Add(litNotification);
                }

                // Day section end
                NotificationAccordion.Controls.Add(new Literal { Text = $"</div></div>" });
            }
        }
 
        private const string ContactsSessionKey = "Contacts";
        FillControls _FillControls = new FillControls();
        TaskClass _TaskClass = new TaskClass();
        private long UserId;
        UserDashboardClass _UserDashboardClass = new UserDashboardClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
                {
                    Response.Redirect("~/Login.aspx", true);
                    return;
                }
                UserId = ElreDor.Classes.SessionState._User.UserId;
                ElreDor.Classes.PageLoaderHelper.ShowPageLoader(this);
                if (!IsPostBack)
                {
                    BindRepeater(UserId);
                    DashboardCountReport(UserId);
                    BindRepeaterTeamTask(UserId, UserId);
                    pnlLeadCo.Visible = true;
                    LoadAnnouncements();

                    LoadNotifications();



                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = " toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        private void BindRepeater(long UserId)
        {
            DataSet Ds = _TaskClass.GetTaskByUserID(UserId);
            DataTable dt = Ds.Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataTable top5Table = dt.AsEnumerable().Take(5).CopyToDataTable();
                _FillControls.FillRepeater(Repeater1, top5Table);
            }
            else
            {
                _FillControls.FillRepeater(Repeater1, Ds.Tables[0]);
            }
            ElreDor.Classes.PageLoaderHelper.HidePageLoader(this);
        }
        private void BindRepeaterTeamTask(long ProjectLeadId, long ProjectCoLeadId)
        {
            DataSet Ds = _TaskClass.GetTaskByLeadCoLeadID(ProjectLeadId, ProjectCoLeadId);
            DataTable dt = Ds.Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataTable top5Table = dt.AsEnumerable().Take(2).CopyToDataTable();
                _FillControls.FillRepeater(Repeater2, top5Table);
            }
            else
            {
                _FillControls.FillRepeater(Repeater2, Ds.Tables[0]);
            }
            ElreDor.Classes.PageLoaderHelper.HidePageLoader(this);
        }

        private void DashboardCountReport(long UserId)
        {
            try
            {
                DataSet Ds = _UserDashboardClass.GetUserDashboardCountReport(UserId);
                if (Ds.Tables[0].Rows.Count > 0)
                {
                    lblTotaltask.Text = Ds.Tables[0].Rows[0]["TotalCount"].ToString();
                    lblOpentask.Text = Ds.Tables[0].Rows[0]["Open"].ToString();
                    lblClosedtask.Text = Ds.Tables[0].Rows[0]["Closed"].ToString();
                    lblPendingtask.Text = Ds.Tables[0].Rows[0]["Pending"].ToString();
                    lblInProgresstask.Text = Ds.Tables[0].Rows[0]["In Progress"].ToString();
                    lblOnHoldtask.Text = Ds.Tables[0].Rows[0]["On Hold"].ToString();

                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        [System.Web.Services.WebMethod(EnableSession = true)]
        public static List<TaskCategoryData> GetUserDashboardDount()
        {
            long UserId = SessionState._User.UserId;
            UserDashboardClass _UserDashboardClass = new UserDashboardClass();
            List<TaskCategoryData> employeeData = _UserDashboardClass.GetUserDashboardDount(UserId);

            return employeeData;
        }

        [System.Web.Services.WebMethod(EnableSession = true)]
        public static List<ClientTaskCount> GetDashboardBarData()
        {
            long UserId = SessionState._User.UserId;
            UserDashboardClass _UserDashboardClass = new UserDashboardClass();
            List<ClientTaskCount> employeeData = _UserDashboardClass.GetUserDashboardBar(UserId);

            return employeeData;
        }
    }
}
