/*
 * Manages the client buckets kept through the Common task-dependency methods. A grid lists them,
 * and a single form both adds new ones and edits existing ones. The hidden field hfDependencyID
 * carries the id of the record being edited, and when it is empty the next save creates a record.
 * Grid commands either fill that form or delete a row, and every successful save or delete clears
 * the form and rebinds the grid. Each step logs failures to ErrorLog and shows a toastr error
 * under its own script key.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class DependencyClients : System.Web.UI.UserControl
    {
        private readonly Common _CommonClass = new Common();
        private readonly ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Later requests rely on the grid rebuilt from view state, while save and delete
            // rebind it explicitly.
            if (!IsPostBack)
            {
                BindDependencyClients();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                string companyBucket = txtCompanyBucket.Text.Trim();

                // The value is trimmed first, so input made only of spaces is rejected here too.
                if (string.IsNullOrWhiteSpace(companyBucket))
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "dependencyClientRequired",
                        "toastr.error('Client bucket is required.');",
                        true);
                    return;
                }

                // An empty hidden field yields null, meaning a new record, while a non-numeric
                // value makes Convert.ToInt32 throw into the catch below.
                int? dependencyId = string.IsNullOrWhiteSpace(hfDependencyID.Value)
                    ? (int?)null
                    : Convert.ToInt32(hfDependencyID.Value);

                _CommonClass.SaveTaskDependency(dependencyId, companyBucket);
                // Clearing before the rebind ends edit mode, so the next save starts a new record.
                ClearForm();
                BindDependencyClients();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = $"toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "dependencyClientSaveError", script, true);
            }
        }

        private void BindDependencyClients()
        {
            try
            {
                DataTable dependencyClients = _CommonClass.GetTaskDependencies().Tables[0];
                gvDependencyClients.DataSource = dependencyClients;
                gvDependencyClients.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = $"toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "dependencyClientBindError", script, true);
            }
        }

        protected void gvDependencyClients_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // CommandArgument is expected to be the row index, and anything unparsable or outside
            // the current rows is ignored silently.
            if (!int.TryParse(Convert.ToString(e.CommandArgument), out int rowIndex))
            {
                return;
            }

            if (rowIndex < 0 || rowIndex >= gvDependencyClients.Rows.Count)
            {
                return;
            }

            // The record id comes from the grid's data key for that row, not from the command
            // argument itself.
            object dataKeyValue = gvDependencyClients.DataKeys[rowIndex]?.Value;
            if (dataKeyValue == null || !int.TryParse(Convert.ToString(dataKeyValue), out int dependencyId))
            {
                return;
            }

            if (e.CommandName == "EditDependency")
            {
                LoadDependencyClient(dependencyId);
                return;
            }

            if (e.CommandName == "DeleteDependency")
            {
                DeleteDependencyClient(dependencyId);
            }
        }

        private void LoadDependencyClient(int dependencyId)
        {
            try
            {
                // When no row comes back, the form keeps whatever it already held.
                DataTable dependencyData = _CommonClass.GetTaskDependencyById(dependencyId).Tables[0];
                if (dependencyData.Rows.Count == 0)
                {
                    return;
                }

                DataRow row = dependencyData.Rows[0];
                hfDependencyID.Value = dependencyId.ToString();
                txtCompanyBucket.Text = Convert.ToString(row["CompanyBucket"]);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = $"toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "dependencyClientLoadError", script, true);
            }
        }

        private void DeleteDependencyClient(int dependencyId)
        {
            try
            {
                _CommonClass.DeleteTaskDependency(dependencyId);
                // Clearing also drops a pending edit of the deleted record, so a later save cannot
                // target its id.
                ClearForm();
                BindDependencyClients();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = $"toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "dependencyClientDeleteError", script, true);
            }
        }

        private void ClearForm()
        {
            hfDependencyID.Value = string.Empty;
            txtCompanyBucket.Text = string.Empty;
        }
    }
}
