/*
 * Lets a user create announcements and edit existing ones on one form, with every announcement
 * listed in a repeater on the same page. The list is bound on first load and rebound after each
 * successful insert or update; on other postbacks the repeater is restored from view state.
 * Choosing Edit on a row copies that announcement into the form, stores its id in the hidden field
 * and swaps the Submit button for Update. Update writes the form back under that id and swaps the
 * buttons back. Every failure is written to the error log and shown to the user as a generic
 * toastr message.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ElreDor.Classes;

namespace ElreDor.Announcement
{
    public partial class Announcement : System.Web.UI.Page
    {

        FillControls _FillControls = new FillControls();
        AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request keeps postbacks from rebinding before the click
            // handlers run; the handlers rebind on their own after changing data.
            if (!IsPostBack)
            {
                BindAnnouncements();
            }
        }

        private void BindAnnouncements()
        {
            try
            {
                rptAnnouncements.DataSource = _AnnouncementClass.GetAllAnnouncements();
                rptAnnouncements.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                // The script is registered under a fixed type and key, so only one such error
                // script goes into a response.
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                bool isHighPriority = chkIsHighPriority.Checked;
                // DateTime.Parse runs before the insert call, so an empty or unparsable end date
                // throws into the catch and nothing is inserted.
                _AnnouncementClass.InsertAnnouncement(txtTitle.Text, txtMessage.Text, DateTime.Parse(txtEndDate.Text), isHighPriority);

                BindAnnouncements();
                ClearForm();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // The id comes from the hidden field filled by the Edit command; if the field is
                // empty, int.Parse throws and the catch skips the update.
                int id = int.Parse(hdnAnnouncementId.Value);
                bool isHighPriority = chkIsHighPriority.Checked;
                _AnnouncementClass.UpdateAnnouncement(id, txtTitle.Text, txtMessage.Text, DateTime.Parse(txtEndDate.Text), isHighPriority);

                BindAnnouncements();
                ClearForm();
                btnUpdate.Visible = false;
                btnSubmit.Visible = true;
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void rptAnnouncements_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "EditAnnouncement")
            {
                // The command argument carries the announcement id; if no announcement has that
                // id, the form stays unchanged.
                int announcementId = int.Parse(e.CommandArgument.ToString());
                var announcement = _AnnouncementClass.GetAnnouncementById(announcementId);

                if (announcement != null)
                {
                    txtTitle.Text = announcement.Title;
                    txtMessage.Text = announcement.Message;
                    txtEndDate.Text = announcement.EndDate.ToString("MM/dd/yyyy");
                    hdnAnnouncementId.Value = announcement.Id.ToString();
                    chkIsHighPriority.Checked = Convert.ToBoolean(announcement.IsHighPriority);

                    btnSubmit.Visible = false;
                    btnUpdate.Visible = true;
                }
            }
        }

        /// <summary>
        /// Resets the visible inputs only; the hidden announcement id keeps its value, and only the
        /// Update click reads it.
        /// </summary>
        private void ClearForm()
        {
            txtTitle.Text = string.Empty;
            txtMessage.Text = string.Empty;
            txtEndDate.Text = string.Empty;
            chkIsHighPriority.Checked = false;
        }

    }
}
