/*
 * Marks announcements as read for the signed-in user when the page is first opened, then lists all
 * announcements twenty to a page. A numeric announcementId in the query string marks just that
 * one; otherwise every announcement is marked. The page index lives in view state so the Previous
 * and Next buttons can move it across postbacks. Each move rebinds the list, which clamps the
 * index to the pages that exist. Errors are logged and shown as a toastr message.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.Collections.Generic;

namespace ElreDor.Announcement
{
    public partial class ViewAllAnnouncements : System.Web.UI.Page
    {
        AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                try
                {
                    int userId = (int)SessionState._User.UserId;
                    // For example ?announcementId=7 marks only announcement 7, while a missing or
                    // non-numeric value such as ?announcementId=abc marks all of them.
                    if (int.TryParse(Request.QueryString["announcementId"], out var announcementId))
                    {
                        _AnnouncementClass.MarkAnnouncementAsRead(userId, announcementId);
                    }
                    else
                    {
                        _AnnouncementClass.MarkAllAnnouncementsAsRead(userId);
                    }
                }
                catch (Exception ex)
                {
                    _ErrorLog.InsertErrorlog(ex);
                    string error = $"Something went wrong. Please try again.";
                    string script = $" toastr.error('{error}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                }
                    // This call sits outside the try above, so the list is still bound when
                    // marking as read fails.
                    BindAnnouncements();
            }
        }

        private const int PageSize = 20;

        private void BindAnnouncements()
        {
            try
            {
                // A null result is treated as an empty list, which takes the no-notifications
                // branch.
                var announcements = _AnnouncementClass.GetAllAnnouncements() ?? new List<AnnouncementModel>();

                if (announcements.Count > 0)
                {
                    // For example 45 announcements give ceil(45 / 20.0) = 3 pages; dividing as a
                    // double keeps the remainder from being truncated.
                    int totalPages = (int)Math.Ceiling(announcements.Count / (double)PageSize);

                    if (CurrentPage < 0) CurrentPage = 0;
                    // If Next pushes the index past the end, it falls back to the last page: with
                    // 3 pages a stored index of 3 becomes 2 and the label reads Page 3 of 3.
                    if (CurrentPage >= totalPages) CurrentPage = totalPages - 1;

                    var pds = new PagedDataSource
                    {
                        DataSource = announcements,
                        AllowPaging = true,
                        PageSize = PageSize,
                        CurrentPageIndex = CurrentPage
                    };

                    rptAllAnnouncements.DataSource = pds;
                    rptAllAnnouncements.DataBind();
                    lblNotfication.Visible = false;

                    // Each pager control is checked for null before use; the pager is shown only
                    // when there is more than one page.
                    if (pagerWrapper != null)
                        pagerWrapper.Visible = pds.PageCount > 1;
                    if (btnPrev != null) btnPrev.Enabled = !pds.IsFirstPage;
                    if (btnNext != null) btnNext.Enabled = !pds.IsLastPage;

                    if (lblPageInfo != null)
                        lblPageInfo.Text = $"Page {CurrentPage + 1} of {pds.PageCount}";
                }
                else
                {
                    rptAllAnnouncements.DataSource = null;
                    rptAllAnnouncements.DataBind();
                    lblNotfication.Visible = true;
                    lblNotfication.Text = "No Notifications at the Moment";

                    if (pagerWrapper != null)
                        pagerWrapper.Visible = false;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $" toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        // Expose current page index with ViewState persistence
        protected int CurrentPage
        {
            get
            {
                object obj = ViewState["CurrentPage"];
                // Returns 0 until a page has been stored, so the first bind shows the first page.
                return (obj != null) ? (int)obj : 0;
            }
            set
            {
                ViewState["CurrentPage"] = value;
            }
        }

        protected void btnPrev_Click(object sender, EventArgs e)
        {
            // On the first page the click does nothing and no rebind happens.
            if (CurrentPage > 0)
            {
                CurrentPage--;
                BindAnnouncements();
            }
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            // Underlying count may have changed; next page is optimistic.
            CurrentPage++;
            BindAnnouncements();
        }

    }
}
