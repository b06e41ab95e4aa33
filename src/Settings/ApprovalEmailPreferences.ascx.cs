/*
 * Lets the signed-in user choose how approval emails arrive for the Timesheet and Expenses
 * modules, with one radio list for each. On first load, BindPreferences resets both lists to
 * "Individual" and then applies any stored rows for the session user. On save, both selections are
 * always sent together to ApprovalEmailPreferenceStore. Failures in either path are written to
 * ErrorLog and shown as a toastr error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class ApprovalEmailPreferences : System.Web.UI.UserControl
    {
        private readonly ApprovalEmailPreferenceStore _PreferenceStore = new ApprovalEmailPreferenceStore();
        private readonly ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Binding only on the first request keeps the user's posted selections from being
            // overwritten before the save handler reads them.
            if (!IsPostBack)
            {
                BindPreferences();
            }
        }

        private void BindPreferences()
        {
            try
            {
                // Defaults go in first, so a module with no stored row, or with a mode its list
                // does not offer, still shows "Individual".
                SetDefaults();

                int userId = Convert.ToInt32(SessionState._User.UserId);
                DataTable preferences = _PreferenceStore.GetPreferencesByUserId(userId);

                // Rows for other modules are ignored, and if one module has several rows, the last
                // one read wins.
                foreach (DataRow row in preferences.Rows)
                {
                    string moduleName = Convert.ToString(row["ModuleName"]);
                    string deliveryMode = Convert.ToString(row["DeliveryMode"]);

                    if (moduleName.Equals("Timesheet", StringComparison.OrdinalIgnoreCase))
                    {
                        SetSelection(rblTimesheetMode, deliveryMode);
                    }
                    else if (moduleName.Equals("Expenses", StringComparison.OrdinalIgnoreCase))
                    {
                        SetSelection(rblExpensesMode, deliveryMode);
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "ApprovalPrefLoadError",
                    "toastr.error('Something went wrong. Please try again.');",
                    true);
            }
        }

        protected void btnSavePreferences_Click(object sender, EventArgs e)
        {
            try
            {
                // If the session user id cannot be converted, the exception lands in the catch
                // below and nothing is saved.
                int userId = Convert.ToInt32(SessionState._User.UserId);

                List<ApprovalEmailPreferenceStore.PreferenceInput> preferences =
                    new List<ApprovalEmailPreferenceStore.PreferenceInput>
                    {
                        new ApprovalEmailPreferenceStore.PreferenceInput
                        {
                            ModuleName = "Timesheet",
                            DeliveryMode = GetSelectedMode(rblTimesheetMode)
                        },
                        new ApprovalEmailPreferenceStore.PreferenceInput
                        {
                            ModuleName = "Expenses",
                            DeliveryMode = GetSelectedMode(rblExpensesMode)
                        }
                    };

                // The session user id fills both the first and the third arguments.
                _PreferenceStore.SavePreferences(userId, preferences, userId);

                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "ApprovalPrefSaved",
                    "toastr.success('Approval email preferences saved successfully.');",
                    true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "ApprovalPrefSaveError",
                    "toastr.error('Something went wrong. Please try again.');",
                    true);
            }
        }

        private void SetDefaults()
        {
            SetSelection(rblTimesheetMode, "Individual");
            SetSelection(rblExpensesMode, "Individual");
        }

        /// <summary>
        /// Sets the value only when the list offers it, and an unknown value leaves the current
        /// selection untouched, which is what lets SetDefaults act as a fallback.
        /// </summary>
        private static void SetSelection(RadioButtonList list, string value)
        {
            if (list.Items.FindByValue(value) != null)
            {
                list.SelectedValue = value;
            }
        }

        private static string GetSelectedMode(RadioButtonList list)
        {
            string selectedMode = list.SelectedValue;
            // An empty or blank selection is saved as "Individual", matching the default shown on
            // load.
            return string.IsNullOrWhiteSpace(selectedMode) ? "Individual" : selectedMode;
        }
    }
}
