/*
 * Lets a user create and edit master tasks tied to a client and a task category, and lists
 * existing tasks in a grid. On the first request the client and category dropdowns are filled from
 * the Common class and the grid is bound; later postbacks do not rebuild them here. The hidden
 * original-task field holds the edit state: LoadTask sets it when a grid row's edit command fires,
 * btnSave_Click treats a non-empty value as an update, and ClearForm empties it so the next save
 * creates a task. Errors are written to the error log and shown as a generic toastr message.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class MasterTasks : System.Web.UI.UserControl
    {
        private readonly Common _CommonClass = new Common();

        private ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Only the first request fills the lists and the grid, so a postback keeps the user's
            // current selections instead of resetting them.
            if (!IsPostBack)
            {
                LoadClientDropdown();
                LoadTaskCategoryDropdown();
                BindTasks();
            }
        }

        private void LoadClientDropdown()
        {
            // Clearing first means a repeat call rebuilds the list rather than appending a second
            // copy of every client.
            ddlClient.Items.Clear();

            DataSet dsDependencies = _CommonClass.GetTaskDependencies();
            DataTable dt = dsDependencies != null && dsDependencies.Tables.Count > 0 ? dsDependencies.Tables[0] : null;

            // btnSave_Click treats the placeholder's empty value as "no client chosen". The
            // placeholder is added before the null check, so the list has it even when no
            // dependency data comes back.
            ddlClient.Items.Add(new ListItem("-- Select Client --", string.Empty));

            if (dt == null)
            {
                return;
            }

            foreach (DataRow row in dt.Rows)
            {
                string dependencyId = Convert.ToString(row["DependencyID"]).Trim();
                string companyBucket = Convert.ToString(row["CompanyBucket"]).Trim();

                // Rows with a blank id or a blank name are skipped, and so is any id already in
                // the list, so the first row wins. For example, two rows with DependencyID "7"
                // give one item, labelled with the first row's CompanyBucket.
                if (string.IsNullOrWhiteSpace(dependencyId) || string.IsNullOrWhiteSpace(companyBucket)
                    || ddlClient.Items.FindByValue(dependencyId) != null)
                {
                    continue;
                }

                ddlClient.Items.Add(new ListItem(companyBucket, dependencyId));
            }
        }

        private void LoadTaskCategoryDropdown()
        {
            // Built the same way as the client list: cleared, placeholder first, rows with a blank
            // or repeated category_id skipped, keyed by category_id and shown by category_name.
            ddlTaskCategory.Items.Clear();
            DataSet dsCategories = _CommonClass.GetTaskCategoryCodes();
            DataTable dt = dsCategories != null && dsCategories.Tables.Count > 0 ? dsCategories.Tables[0] : null;

            ddlTaskCategory.Items.Add(new ListItem("-- Select Task Category --", string.Empty));

            if (dt == null)
            {
                return;
            }

            foreach (DataRow row in dt.Rows)
            {
                string categoryId = Convert.ToString(row["category_id"]).Trim();
                string categoryName = Convert.ToString(row["category_name"]).Trim();

                if (string.IsNullOrWhiteSpace(categoryId) || string.IsNullOrWhiteSpace(categoryName)
                    || ddlTaskCategory.Items.FindByValue(categoryId) != null)
                {
                    continue;
                }

                ddlTaskCategory.Items.Add(new ListItem(categoryName, categoryId));
            }
        }

        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ddlClient.SelectedValue))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "clientRequired", "toastr.error('Client is required.');", true);
                    return;
                }

                if (string.IsNullOrWhiteSpace(ddlTaskCategory.SelectedValue))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "categoryRequired", "toastr.error('Task category is required.');", true);
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtTaskDescription.Text.Trim()))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "descriptionRequired", "toastr.error('Task description is required.');", true);
                    return;
                }

                // Client values come from DependencyID text, so a non-numeric value throws here
                // and ends in the catch block's generic error.
                int dependencyId = Convert.ToInt32(ddlClient.SelectedValue);
                string categoryCode = ddlTaskCategory.SelectedValue.Trim();
                // An empty hidden field means a new task. Any other value is the id the task had
                // when it was loaded for editing, and it is passed to SaveMasterTask alongside the
                // id in the task ID box.
                int? originalTaskId = string.IsNullOrEmpty(hfOriginalTaskID.Value) ? (int?)null : Convert.ToInt32(hfOriginalTaskID.Value);
                int assignedTaskId;

                if (originalTaskId.HasValue)
                {
                    // When editing, the id comes from the task ID box and must parse as an
                    // integer: "15" passes, while "15a" stops the save with a toast.
                    if (!int.TryParse(txtTaskID.Text.Trim(), out assignedTaskId))
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "taskIdRequired", "toastr.error('Valid task ID is required.');", true);
                        return;
                    }
                }
                else
                {
                    // A new task gets its id from GetNextMasterTaskId for the chosen category. The
                    // id is written into the task ID box, where it stays visible only if the save
                    // below throws, because a successful save clears the form.
                    assignedTaskId = _CommonClass.GetNextMasterTaskId(categoryCode);
                    txtTaskID.Text = assignedTaskId.ToString();
                }

                _CommonClass.SaveMasterTask(originalTaskId, assignedTaskId, categoryCode, txtTaskDescription.Text.Trim(), dependencyId, chkIsActive.Checked);

                // Clearing before rebinding leaves the form ready for a new task and the grid
                // showing the saved row.
                ClearForm();
                BindTasks();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errorScript, true);
            }
        }

        private void BindTasks()
        {
            try
            {
                // Only the first table is bound. A null data set or one with no tables raises an
                // exception that lands in the catch block, and the grid keeps its earlier rows.
                DataTable dt = _CommonClass.GetMasterTasks().Tables[0];
                gvTasks.DataSource = dt;
                gvTasks.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errorScript, true);
            }
        }

        protected void gvTasks_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Other command names fall through and do nothing.
            if (e.CommandName == "EditTask")
            {
                int taskId;
                // Here taskId holds the grid row index from the command argument. It is checked
                // against the row count before it is used to read DataKeys; for example, argument
                // "2" in a three-row grid reads the third row's key.
                if (!int.TryParse(Convert.ToString(e.CommandArgument), out taskId))
                {
                    return;
                }

                if (taskId < 0 || taskId >= gvTasks.Rows.Count)
                {
                    return;
                }

                object dataKey = gvTasks.DataKeys[taskId]?.Value;

                // The row's data key, not its index, is the task id passed to LoadTask.
                if (dataKey == null || !int.TryParse(Convert.ToString(dataKey), out int dataKeySelectedTaskId))
                {
                    return;
                }

                LoadTask(dataKeySelectedTaskId);
            }
        }

        private void LoadTask(int taskId)
        {
            try
            {
                DataTable dt = _CommonClass.GetMasterTaskById(taskId).Tables[0];

                // An unknown id leaves the form unchanged.
                if (dt.Rows.Count == 0)
                {
                    return;
                }

                DataRow row = dt.Rows[0];

                // Setting the hidden field here is what makes the next save an update of this
                // task.
                hfOriginalTaskID.Value = taskId.ToString();
                txtTaskID.Text = taskId.ToString();
                string categoryCode = Convert.ToString(row["CategoryCode"]);

                // A blank category leaves the category list on its current selection.
                if (!string.IsNullOrWhiteSpace(categoryCode))
                {
                    ddlTaskCategory.SelectedValue = categoryCode;
                }

                txtTaskDescription.Text = Convert.ToString(row["TaskDescription"]);
                chkIsActive.Checked = Convert.ToBoolean(row["Is_Active"]);

                // The client is selected only when the stored DependencyID is non-null and present
                // in the list; otherwise the client list keeps its previous selection.
                if (row["DependencyID"] != DBNull.Value)
                {
                    int dependencyId = Convert.ToInt32(row["DependencyID"]);
                    var clientItem = ddlClient.Items.FindByValue(dependencyId.ToString());

                    if (clientItem != null)
                    {
                        ddlClient.SelectedValue = dependencyId.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errorScript, true);
            }
        }

        private void ClearForm()
        {
            hfOriginalTaskID.Value = "";
            txtTaskID.Text = "";
            // Index 0 is the placeholder in both lists, and the active box defaults to checked for
            // a new task.
            ddlTaskCategory.SelectedIndex = 0;
            txtTaskDescription.Text = "";
            chkIsActive.Checked = true;
            ddlClient.SelectedIndex = 0;
        }
    }
}
