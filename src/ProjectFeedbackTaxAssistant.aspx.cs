/*
 * Serves a feedback form whose text boxes, required-field validators, positions list and rating
 * dropdowns are declared as fields so the page class can reach them. All server logic runs on the
 * first load. A TaskID in the query string triggers a task lookup, and the Success flag decides
 * whether the submit button stays visible. Postbacks do nothing in Page_Load.
 */
using ElreDor.Classes;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class ProjectFeedbackTaxAssistant : Page
    {
        /// <summary>
        /// Data access used by GetTaskByTaskID.
        /// </summary>
        private readonly TaskClass _TaskClass = new TaskClass();

        /// <summary>
        /// ASP.NET binds each protected field to the page control whose ID matches its name, so
        /// renaming a field requires renaming the control as well. Each form entry is declared as a
        /// label, its input and a RequiredFieldValidator.
        /// </summary>
        protected Label lblTaskDes;
        protected Label lblEmployeeName;
        protected TextBox txtEmployeeName;
        protected RequiredFieldValidator rfvEmployeeName;
        protected Label lblEvaluatorName;
        protected TextBox txtEvaluatorName;
        protected RequiredFieldValidator rfvEvaluatorName;
        protected Label lblPosition;
        protected DropDownList ddlPositions;
        protected Label lblReviewPeriod;
        protected TextBox txtReviewPeriod;
        protected RequiredFieldValidator rfvReviewPeriod;
        protected Label lblFullTimeHireDate;
        protected TextBox txtFullTimeHireDate;
        protected RequiredFieldValidator rfvFullTimeHireDate;
        protected Label lblLastPromotionDate;
        protected TextBox txtLastPromotionDate;
        protected RequiredFieldValidator rfvLastPromotionDate;
        protected Label lblHoursWorked;
        protected TextBox txtHoursWorked;
        protected RequiredFieldValidator rfvHoursWorked;
        protected Label lblDateOfReview;
        protected TextBox txtDateOfReview;
        protected RequiredFieldValidator rfvDateOfReview;
        protected Label lblEngagements;
        protected TextBox txtEngagements;
        protected RequiredFieldValidator rfvEngagements;
        protected Label lblChargeabilityGoal;
        protected TextBox txtChargeabilityGoal;
        protected RequiredFieldValidator rfvChargeabilityGoal;
        protected Label lblActualChargeability;
        protected TextBox txtActualChargeability;
        protected RequiredFieldValidator rfvActualChargeability;
        /// <summary>
        /// Rating dropdowns, declared out of numeric order (31 and 32 come after 14), so refer to
        /// them by name, not by sequence.
        /// </summary>
        protected DropDownList DropDownList4;
        protected DropDownList DropDownList5;
        protected DropDownList DropDownList1;
        protected DropDownList DropDownList2;
        protected DropDownList DropDownList3;
        protected DropDownList DropDownList6;
        protected DropDownList DropDownList7;
        protected DropDownList DropDownList8;
        protected DropDownList DropDownList9;
        protected DropDownList DropDownList10;
        protected DropDownList DropDownList11;
        protected DropDownList DropDownList12;
        protected DropDownList DropDownList13;
        protected DropDownList DropDownList14;
        protected DropDownList DropDownList31;
        protected DropDownList DropDownList32;
        protected DropDownList DropDownList15;
        protected DropDownList DropDownList16;
        protected DropDownList DropDownList17;
        protected DropDownList DropDownList18;
        protected DropDownList DropDownList19;
        protected DropDownList DropDownList20;
        protected DropDownList DropDownList21;
        protected DropDownList DropDownList22;
        protected DropDownList DropDownList23;
        protected DropDownList DropDownList24;
        protected DropDownList DropDownList25;
        protected DropDownList DropDownList26;
        protected DropDownList DropDownList27;
        protected DropDownList DropDownList28;
        protected DropDownList DropDownList29;
        protected DropDownList DropDownList30;
        protected DropDownList DropDownList33;
        protected DropDownList DropDownList34;
        protected DropDownList DropDownList35;
        protected DropDownList DropDownList36;
        protected DropDownList DropDownList37;
        protected DropDownList DropDownList38;
        protected DropDownList DropDownList39;
        protected DropDownList DropDownList40;
        protected DropDownList DropDownList41;
        protected DropDownList DropDownList42;
        protected DropDownList DropDownList43;
        protected DropDownList DropDownList44;
        protected DropDownList DropDownList45;
        protected DropDownList DropDownList46;
        protected DropDownList DropDownList47;
        protected DropDownList DropDownList48;
        /// <summary>
        /// Hidden on first load unless Success is exactly 1.
        /// </summary>
        protected Button btnSubmit;


        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request does anything; on postbacks the controls keep what view state
            // restored.
            if (!(Page.IsPostBack))
            {
                string TaskID = Request.QueryString["TaskID"];
                string Success = Request.QueryString["Success"];
                // Without a TaskID the page renders with the button visible and no task lookup.
                if (!string.IsNullOrEmpty(TaskID))
                {
                    // Exactly 1 shows the completion toast and keeps the submit button; any other
                    // value, or none, hides the button.
                    if (Success == "1")
                    {
                        string script = "toastr.success('Status Completed Successfully');";

                        ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
                    }
                    else
                    {

                        btnSubmit.Visible = false;
                    }

                    // Convert.ToInt32 throws FormatException on non-numeric text such as abc, or
                    // OverflowException past the Int32 range; neither is caught here.
                    GetTaskByTaskID(Convert.ToInt32(TaskID));
                }

            }
        }
        private void GetTaskByTaskID(int TaskID)
        {
            // The null and row-count checks keep the first-row access from throwing on an empty
            // result, though Tables[0] still assumes at least one table exists.
            System.Data.DataSet myDsTask = _TaskClass.GetTaskByTaskID(TaskID);
            if (myDsTask != null && myDsTask.Tables[0].Rows.Count > 0)
            {
                System.Data.DataRow myDrTask = myDsTask.Tables[0].Rows[0];
            }

        }
    }
}
