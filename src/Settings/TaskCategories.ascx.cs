/*
 * Lists task categories in a grid and lets the user add, edit and delete them. The hidden
 * original-id field marks edit mode: LoadTaskCategory fills it from a grid row, and btnSave_Click
 * passes it with the typed id to SaveTaskCategory, as null for a new category. ClearForm empties
 * the field. Every successful save or delete clears the form and rebinds the grid, while failures
 * are logged and shown as a toastr message with a separate key for each operation.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class TaskCategories : System.Web.UI.UserControl
    {
        private readonly Common _CommonClass = new Common();

        private readonly ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                BindTaskCategories();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The id is typed by the user and must parse: "12" passes, while "12a" or a blank
                // box is rejected before the name is checked.
                if (!int.TryParse(txtCategoryID.Text.Trim(), out int categoryId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "taskCategoryIdRequired", "toastr.error('Valid category ID is required.');", true);
                    return;
                }

                string categoryName = txtCategoryName.Text.Trim();

                if (string.IsNullOrWhiteSpace(categoryName))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "taskCategoryRequired", "toastr.error('Task category is required.');", true);
                    return;
                }

                // A non-numeric hidden value throws here and ends in the catch block.
                int? originalCategoryId = string.IsNullOrWhiteSpace(hfOriginalCategoryID.Value)
                    ? (int?)null
                    : Convert.ToInt32(hfOriginalCategoryID.Value);

                _CommonClass.SaveTaskCategory(originalCategoryId, categoryId, categoryName);

                ClearForm();
                BindTaskCategories();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorScript = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "taskCategorySaveError", errorScript, true);
            }
        }

        private void BindTaskCategories()
        {
            try
            {
                // Only the first table is bound. A null set or a set with no tables lands in the
                // catch block.
                DataTable dt = _CommonClass.GetTaskCategoryCodes().Tables[0];
                gvTaskCategories.DataSource = dt;
                gvTaskCategories.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorScript = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "taskCategoryBindError", errorScript, true);
            }
        }

        protected void gvTaskCategories_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // The argument is a grid row index. It is checked against the row count and mapped
            // through DataKeys to the category id before the command name is read, so both
            // commands share this lookup; other command names do nothing.
            if (!int.TryParse(Convert.ToString(e.CommandArgument), out int rowIndex))
            {
                return;
            }

            if (rowIndex < 0 || rowIndex >= gvTaskCategories.Rows.Count)
            {
                return;
            }

            object dataKey = gvTaskCategories.DataKeys[rowIndex]?.Value;

            if (dataKey == null || !int.TryParse(Convert.ToString(dataKey), out int categoryId))
            {
                return;
            }

            if (e.CommandName == "EditCategory")
            {
                LoadTaskCategory(categoryId);
            }
            else if (e.CommandName == "DeleteCategory")
            {
                DeleteTaskCategory(categoryId);
            }
        }

        private void LoadTaskCategory(int categoryId)
        {
            try
            {
                DataTable dt = _CommonClass.GetTaskCategoryById(categoryId).Tables[0];

                // An unknown id leaves the form unchanged.
                if (dt.Rows.Count == 0)
                {
                    return;
                }

                DataRow row = dt.Rows[0];

                // Setting the hidden field makes the next save update this category, even if the
                // id box is changed.
                hfOriginalCategoryID.Value = categoryId.ToString();
                txtCategoryID.Text = categoryId.ToString();
                txtCategoryName.Text = Convert.ToString(row["category_name"]);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorScript = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "taskCategoryLoadError", errorScript, true);
            }
        }

        private void DeleteTaskCategory(int categoryId)
        {
            try
            {
                _CommonClass.DeleteTaskCategory(categoryId);

                // The form is cleared after any delete, so an edit in progress on a different
                // category is dropped too.
                ClearForm();
                BindTaskCategories();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorScript = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "taskCategoryDeleteError", errorScript, true);
            }
        }

        private void ClearForm()
        {
            // An empty hidden field makes the next save a new category.
            hfOriginalCategoryID.Value = string.Empty;
            txtCategoryID.Text = string.Empty;
            txtCategoryName.Text = string.Empty;
        }
    }
}
