/*
 * Manages announcements with one form that serves both creating and editing. The repeater lists
 * all announcements; its edit command loads one into the form and swaps Submit for Update, and the
 * update handler writes back the record whose ID sits in the hidden field. After each successful
 * save the list is rebound and the form is cleared; any failure is logged and shown as a toastr
 * error.
 */
using ElreDor.Classes;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes.Settings;

namespace ElreDor.Notifications
{
    public partial class Notifications : System.Web.UI.Page
    {
        #region "Instance Methods"

        private FillControls _FillControls = new FillControls();
        private AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        private Common _CommonClass = new Common();

        #endregion

        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {
             
            // Binding only on first load lets the repeater keep its items through view state on
            // postbacks, so its ItemCommand events still fire.
            if (!IsPostBack)
            {
                BindAnnouncements();
            
            }

        }

        #endregion

        #region "Methods"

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

                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {

                bool isHighPriority = chkIsHighPriority.Checked;

                // DateTime.Parse throws on an empty or unreadable end date, so nothing is inserted
                // and the catch shows the error toast.
                _AnnouncementClass.InsertAnnouncement(txtTitle.Text, txtMessage.Text, DateTime.Parse(txtEndDate.Text), isHighPriority);

                // Rebinding before clearing shows the new announcement at once, since the list is
                // otherwise bound only on first load.
                BindAnnouncements();
                ClearForm();
                
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // The ID comes from the hidden field that the edit command fills; if that field is
                // empty, int.Parse throws and no update is made.
                int id = int.Parse(hdnAnnouncementId.Value);
                bool isHighPriority = chkIsHighPriority.Checked; // capture checkbox state
                _AnnouncementClass.UpdateAnnouncement(id, txtTitle.Text, txtMessage.Text, DateTime.Parse(txtEndDate.Text), isHighPriority);

                BindAnnouncements();
                ClearForm();

               
                
                // Returns the form to create mode, reversing the swap made when the edit command
                // loaded the record.
                btnUpdate.Visible = false;
                btnSubmit.Visible = true;
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void rptAnnouncements_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "EditAnnouncement")
            {
                // Other command names are ignored; for this one, the argument is parsed as the
                // integer announcement ID.
                int id = int.Parse(e.CommandArgument.ToString());
                AnnouncementModel ann = _AnnouncementClass.GetAnnouncementById(id);
                if (ann != null)
                {
                    txtTitle.Text = ann.Title;
                    txtMessage.Text = ann.Message;
                    // The end date is written as MM/dd/yyyy text, which the update handler reads
                    // back with DateTime.Parse.
                    txtEndDate.Text = ann.EndDate.ToString("MM/dd/yyyy");
                    hdnAnnouncementId.Value = ann.Id.ToString();
                    chkIsHighPriority.Checked = Convert.ToBoolean(ann.IsHighPriority);

                   

                    btnSubmit.Visible = false;
                    btnUpdate.Visible = true;
                }
            }
        }


        

        /// <summary>
        /// hdnAnnouncementId is left as it is; only the Update button reads it, and that button is
        /// hidden after each update.
        /// </summary>
        private void ClearForm()
        {
            txtTitle.Text = string.Empty;
            txtMessage.Text = string.Empty;
            txtEndDate.Text = string.Empty;
            chkIsHighPriority.Checked = false;
            

        }






#endregion

    }
}
