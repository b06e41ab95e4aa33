/*
 * Drives a page that adds or edits state tax form records. The StateFormID query value picks the
 * mode: without it, the add panel shows a repeater of date rows kept as a List<DateDetails> in
 * session, and saving writes one record per row after a duplicate check; with it, the edit panel
 * loads one record into single date fields and updating writes it back under that id. Each handler
 * that changes the rows first copies typed values into the session list and then rebinds the
 * repeater from it, so typed data survives the rebuild. Dropdowns are filled on first load before
 * the record is loaded, because saved values are selected by matching item text.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    /// <summary>
    /// This class is used to apply business logic on page functionality
    /// </summary>
    public partial class TaxForm : System.Web.UI.Page
    {
        /// <summary>
        /// This object is used to access all the methods of FillControls Class.
        /// </summary>
        private FillControls _FillControls = new FillControls();
        /// <summary>
        /// This object is used to access all the methods of Common Class.
        /// </summary>
        private Common _CommonClass = new Common();
        /// <summary>
        /// This object is used to access all the methods of ErrorLog Class.
        /// </summary>
        private ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Object for accessing StateTaxForms database methods and functions.
        /// </summary>
        private StateTaxFormsClass _StateTaxFormsClass = new StateTaxFormsClass();
        /// <summary>
        /// Session key for the list of date rows kept between postbacks; every handler that reads
        /// or rewrites the rows goes through this key.
        /// </summary>
        private const string DateDetailsSessionKey = "DateDetailsSessionKey";
        /// <summary>
        /// This function is used to handle all the Page funtionality.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the presence of StateFormID decides the mode, and visibility is set on every
            // request, postbacks included, so the shown panel and button always follow the URL.
            string StateFormID = Request.QueryString["StateFormID"];
            if (string.IsNullOrEmpty(StateFormID))
            {
                AddStateDateDetail.Visible = true;
                EditStateDateDetail.Visible = false;
                btnUpdate.Visible = false;
                btnSave.Visible = true;
            }
            else
            {
                AddStateDateDetail.Visible = false;
                btnSave.Visible = false;
                EditStateDateDetail.Visible = true;
                btnUpdate.Visible = true;
            }
            // First load only: fill the dropdowns, start an empty row list (discarding rows left
            // in session from an earlier visit), bind it, then load the record. The order matters
            // because GetTaxFormDetails selects dropdown items that must already exist. Postbacks
            // skip this so typed values and session rows are kept.
            if (!Page.IsPostBack)
            {
                FirstPos();

                Session[DateDetailsSessionKey] = new List<DateDetails>();
                BindDateDetailsRepeater();
                GetTaxFormDetails();
            }
        }
        private void FirstPos()
        {
            FillAddressState();
            FillEntityType();
        }
        /// <summary>
        /// This function is used to fill fillAddressState
        /// </summary>
        private void FillAddressState()
        {
            DataTable dataTable = _CommonClass.GetStateFull().Tables[0];
            // Name is the shown text and Id the value; GetTaxFormDetails later matches saved
            // records against this shown text.
            _FillControls.FillDropDownList(ddlStateHQ, dataTable, "Name", "Id", "Select", "0", "0");
        }
        /// <summary>
        /// This function is used to fill FillEntityType
        /// </summary>
        private void FillEntityType()
        {
            DataTable dataTable = _CommonClass.GetEntityType().Tables[0];
            _FillControls.FillDropDownList(ddlEntityType, dataTable, "Name", "Id", "Select", "0", "0");
        }
        protected void BindDateDetailsRepeater()
        {
            // The as cast yields null for a missing or non-list session value, and that case binds
            // an empty list, so the repeater renders no rows instead of failing.
            var dateDetails = Session[DateDetailsSessionKey] as List<DateDetails>;
            if (dateDetails == null)
            {
                dateDetails = new List<DateDetails>();
            }

            rptDateDetail.DataSource = dateDetails;
            rptDateDetail.DataBind();
        }
        /// <summary>
        /// Runs once per bound repeater item; header, footer and separator items are skipped by the
        /// type check, and each data row gets its text boxes filled from its DateDetails entry.
        /// </summary>
        protected void rptDateDetail_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DateDetails dateDetail = (DateDetails)e.Item.DataItem;
                    TextBox txtDueDate = (TextBox)e.Item.FindControl("txtDueDate");
                    TextBox txtExtendedDueDate = (TextBox)e.Item.FindControl("txtExtendedDueDate");
                    TextBox txtExtendedMonth = (TextBox)e.Item.FindControl("txtExtendedMonth");              
                    if (txtDueDate != null)
                    {
                        txtDueDate.Text = !string.IsNullOrEmpty(dateDetail.DueDate) ? dateDetail.DueDate : string.Empty;
                    }
                    if (txtExtendedDueDate != null)
                    {
                        txtExtendedDueDate.Text = !string.IsNullOrEmpty(dateDetail.ExtendedDueDate) ? dateDetail.ExtendedDueDate : string.Empty;
                    }
                    if (txtExtendedMonth != null)
                    {
                        // A null ExtendedMonth, as in a freshly added row, shows as blank; a value
                        // of 3 shows as "3".
                        txtExtendedMonth.Text = dateDetail.ExtendedMonth.HasValue ? dateDetail.ExtendedMonth.ToString() : string.Empty;
                    }
                    DropDownList ddlPhoneType = (DropDownList)e.Item.FindControl("ddlCode");
                    if (ddlPhoneType != null)
                    {
                        // The country-code list is fetched again for each row on every rebind, and
                        // binding replaces that row's ddlCode items.
                        DataSet countryData1 = _CommonClass.GetCountryCode();
                        ddlPhoneType.DataSource = countryData1.Tables[0];
                        ddlPhoneType.DataTextField = "Name";
                        ddlPhoneType.DataValueField = "Id";
                        ddlPhoneType.DataBind();
                     
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in one row is logged and shown as a generic toastr message; the
                // exception stops there, so binding moves on to the next row.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Adds an empty date row. Typed values must be copied into the session list first, because
        /// rebinding rebuilds every row from that list and would otherwise wipe anything typed
        /// since the last bind.
        /// </summary>
        protected void AddNewDateDetail_Click(object sender, EventArgs e)
        {
            // Retrieve the current list of date details from the session
            var dateDetails = Session[DateDetailsSessionKey] as List<DateDetails>;
            if (dateDetails == null)
            {
                dateDetails = new List<DateDetails>();
            }

            // Loop through the repeater items to keep the entered data in the list
            KeepTypedDateDetails(dateDetails);

            // Add a new empty object to the repeater
            dateDetails.Add(new DateDetails());

            // Update the session with the modified list of date details
            Session[DateDetailsSessionKey] = dateDetails;

            // Rebind the repeater to show the new empty item
            BindDateDetailsRepeater();
            // Enables the required-field validators in the rows, then registers statetaxfunction()
            // to run in the browser after this response.
            ToggleRepeaterValidation();  // Apply validation logic
            ScriptManager.RegisterStartupScript(this, this.GetType(), "statetaxmask", "statetaxfunction();", true);

        }
        /// <summary>Copies what is typed in the date rows into the list, row by row.</summary>
        private void KeepTypedDateDetails(List<DateDetails> dateDetails)
        {
            foreach (RepeaterItem item in rptDateDetail.Items)
            {
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {

                    TextBox txtDueDate = item.FindControl("txtDueDate") as TextBox;
                    TextBox txtExtendedDueDate = item.FindControl("txtExtendedDueDate") as TextBox;
                    TextBox txtExtendedMonth = item.FindControl("txtExtendedMonth") as TextBox;
                    // Repeater item i was bound from list entry i, so ItemIndex maps each row back
                    // to its entry; rows past the end of the list are skipped.
                    int itemIndex = item.ItemIndex;

                    // Update the date details list with the entered data from the controls
                    if (itemIndex < dateDetails.Count)
                    {
                        dateDetails[itemIndex].DueDate = txtDueDate.Text;
                        dateDetails[itemIndex].ExtendedDueDate = txtExtendedDueDate.Text;                    
                        // Blank Extended Month text becomes null, "6" becomes 6, and non-numeric
                        // text makes Convert.ToInt32 throw FormatException.
                        dateDetails[itemIndex].ExtendedMonth = !string.IsNullOrEmpty(txtExtendedMonth.Text) ? Convert.ToInt32(txtExtendedMonth.Text) : (int?)null;
                    }
                }
            }
        }
        protected void RemoveDateDetail_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            // The clicked button's CommandArgument holds the row's index, so "1" removes the
            // second row.
            int index = int.Parse(btn.CommandArgument);

            // Retrieve the current list of date details from the session
            var dateDetails = Session[DateDetailsSessionKey] as List<DateDetails>;

            // Keep the entered data of every row in the list before removing one
            KeepTypedDateDetails(dateDetails);

            // Remove the date detail at the specified index
            if (index >= 0 && index < dateDetails.Count)
            {
                // An index outside 0 to Count-1 removes nothing and the list is rebound unchanged.
                dateDetails.RemoveAt(index);
            }

            // Update the session with the modified list of date details
            Session[DateDetailsSessionKey] = dateDetails;

            // Rebind the repeater
            BindDateDetailsRepeater();
        }
        private void GetTaxFormDetails()
        {
            // Convert.ToInt32 of a missing query value gives 0, so on the add page the lookup runs
            // for id 0 and fields are filled only if a row comes back.
            int taxFormID = Convert.ToInt32(Request.QueryString["StateFormID"]);
            DataSet taxFormDetails = _StateTaxFormsClass.GetStateTaxFormsById(taxFormID);
            // Only the first row of the first table is read.
            if (taxFormDetails != null && taxFormDetails.Tables[0].Rows.Count > 0)
            {
                DataRow row = taxFormDetails.Tables[0].Rows[0];
                txtFormName.Text = row["FormName"].ToString();
                txtDescription.Text = row["Description"].ToString();
                txtDueDate.Text = row["dueDate"].ToString();
                txtExtendedDueDate.Text = row["extendedDueDate"].ToString();
                txtExtendedMonth.Text = row["extendedMonth"].ToString();                
                // State, entity type and form type are stored as shown text, so each is matched
                // against dropdown item text; an empty or unmatched value leaves the list's
                // selection unchanged.
                string stateCode = row["StateName"].ToString().Trim();

                if (!string.IsNullOrEmpty(stateCode))
                {
                    ListItem stateItem = ddlStateHQ.Items.FindByText(stateCode);
                    if (stateItem != null)
                    {
                        // ClearSelection comes first because a DropDownList with two selected
                        // items throws when it renders.
                        ddlStateHQ.ClearSelection();
                        stateItem.Selected = true;
                    }
                }
                string entityCode = row["EntityType"].ToString();

                if (!string.IsNullOrEmpty(entityCode))
                {
                    ListItem entityItem = ddlEntityType.Items.FindByText(entityCode);
                    if (entityItem != null)
                    {
                        ddlEntityType.ClearSelection();
                        entityItem.Selected = true;
                    }
                }

                string formType = row["FormType"].ToString();

                if (!string.IsNullOrEmpty(formType))
                {
                    ListItem formTypeItem = ddlFormType.Items.FindByText(formType);
                    if (formTypeItem != null)
                    {
                        ddlFormType.ClearSelection();
                        formTypeItem.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the edit-mode fields back under the StateFormID from the URL, using the
        /// page-level date boxes rather than repeater rows; dropdowns send their shown text, not
        /// their Id values.
        /// </summary>
        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {               
                int? id = Convert.ToInt32(Request.QueryString["StateFormID"]);     
                string stateCode = ddlStateHQ.SelectedItem?.Text;
                string entityCode = ddlEntityType.SelectedItem?.Text;
                string formType = ddlFormType.SelectedItem?.Text;
                string formName = txtFormName.Text;
                string description = txtDescription.Text;
                string dueDate = txtDueDate.Text;
                string extendedDueDate = txtExtendedDueDate.Text;
                // An empty Extended Month box makes Convert.ToInt32 throw FormatException, which
                // the catch below logs and reports as the generic error, so nothing is written.
                int? extendedMonth = Convert.ToInt32(txtExtendedMonth.Text);

                DataTable result = _StateTaxFormsClass.InsertOrUpdateTaxForm(id, formName, stateCode, entityCode, formType, description, dueDate, extendedDueDate, null, extendedMonth);

                // On success the toast shows and the browser moves to GlobalTaxForms.aspx after
                // 2000 ms.
                string scriptUpdate = @"
                    toastr.success('Saved successfully!');
                    setTimeout(function() {
                        window.location.href = 'GlobalTaxForms.aspx';
                    }, 2000);";
                ScriptManager.RegisterStartupScript(this, GetType(), "saveSuccess", scriptUpdate, true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "An error occurred while processing your request.";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('" + errorMessage + "');", true);
            }


        }
        /// <summary>
        /// Saves the add-mode rows through three gates: validation of group View2Group, at least
        /// one row, and a duplicate check of every row before anything is written, so one duplicate
        /// blocks the whole save.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Row validators are enabled before Page.Validate so the View2Group check covers
                // the row fields too.
                ToggleRepeaterValidation();
                Page.Validate("View2Group");
                if (!Page.IsValid)
                {                   
                    return;
                }
                // With no rows there is nothing to save, so an error toast is shown and the method
                // returns.
                if (rptDateDetail.Items.Count == 0)
                {
                    string errorMessage = "Please Add Dates";
                    string script = " toastr.error('" + errorMessage + "');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                    return;
                }
                bool hasErrors = false;
                string errorDescription = string.Empty;
                foreach (RepeaterItem item in rptDateDetail.Items)
                {
                    if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                    {
                        TextBox txtDueDate = (TextBox)item.FindControl("txtDueDate");
                        TextBox txtExtendedDueDate = (TextBox)item.FindControl("txtExtendedDueDate");
                        TextBox txtExtendedMonth = (TextBox)item.FindControl("txtExtendedMonth");
                        string dueDate = txtDueDate?.Text;
                        string extendedDueDate = txtExtendedDueDate?.Text;
                        int? extendedMonth = !string.IsNullOrEmpty(txtExtendedMonth?.Text) ? Convert.ToInt32(txtExtendedMonth.Text) : (int?)null;
                        string stateCode = ddlStateHQ.SelectedItem?.Text;
                        string formType = ddlFormType.SelectedItem?.Text;
                        string formName = txtFormName.Text;
                        // Each row is checked with the shared header fields (state, form type,
                        // form name) plus its own dates; the first result with IsDuplicate equal
                        // to 1 stops the loop, and its Message becomes the toast text.
                        DataTable result = _StateTaxFormsClass.CheckDuplicateTaxForm(stateCode, formType, formName, dueDate, extendedDueDate, extendedMonth);
                        if (result != null && result.Rows.Count > 0 && Convert.ToInt32(result.Rows[0]["IsDuplicate"]) == 1)
                        {
                            hasErrors = true;
                            errorDescription = result.Rows[0]["Message"].ToString();
                            break;
                        }
                       

                    }
                }
                if (hasErrors)
                {
                    string script = "toastr.error('" + errorDescription + "');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "duplicateFound", script, true);
                    return;
                }

                // Second pass: each row becomes its own record, inserted with a null id, carrying
                // the same header fields and description plus that row's dates.
                foreach (RepeaterItem item in rptDateDetail.Items)
                {
                    if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                    {                   
                        TextBox txtDueDate = (TextBox)item.FindControl("txtDueDate");
                        TextBox txtExtendedDueDate = (TextBox)item.FindControl("txtExtendedDueDate");
                        TextBox txtExtendedMonth = (TextBox)item.FindControl("txtExtendedMonth");
                        string dueDate = txtDueDate?.Text;
                        string extendedDueDate = txtExtendedDueDate?.Text;
                        int? extendedMonth = !string.IsNullOrEmpty(txtExtendedMonth?.Text) ? Convert.ToInt32(txtExtendedMonth.Text) : (int?)null;
                        string stateCode = ddlStateHQ.SelectedItem?.Text; 
                        long? id = null;                        
                        string entityCode = ddlEntityType.SelectedItem?.Text;
                        string formType = ddlFormType.SelectedItem?.Text;
                        string formName = txtFormName.Text;
                        string description = txtDescription.Text;                     
                        DataTable result = _StateTaxFormsClass.InsertOrUpdateTaxForm(id, formName, stateCode, entityCode, formType, description, dueDate, extendedDueDate, null, extendedMonth);                                       
                    }
                }
                // After every row is written, the page reloads itself after 2000 ms, which is a
                // fresh first load with an empty row list.
                string scriptSave = @"
        toastr.success('Saved successfully!');
        setTimeout(function() {
            window.location.href = 'TaxForm.aspx';
        }, 2000);";
                ScriptManager.RegisterStartupScript(this, GetType(), "saveSuccess", scriptSave, true);
            }
            catch (Exception ex)
            {
                // Rows written before a failure in the second loop stay written; the user sees
                // only the generic error.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "An error occurred while processing your request.";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('" + errorMessage + "');", true);
            }
        }
        /// <summary>
        /// Enables the three required-field validators in each data row. isRepeaterPresent comes
        /// from the same Items collection the loop walks, so inside the loop it is true; with no
        /// rows nothing is touched.
        /// </summary>
        protected void ToggleRepeaterValidation()
        {
            bool isRepeaterPresent = rptDateDetail.Items.Count > 0; // Check if the repeater has items
            foreach (RepeaterItem item in rptDateDetail.Items)
            {
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {
                    // Toggle validation based on the presence of repeater controls
                    RequiredFieldValidator rfvDueDate = (RequiredFieldValidator)item.FindControl("rfvDueDate");
                    RequiredFieldValidator rfvExtendedDueDate = (RequiredFieldValidator)item.FindControl("rfvExtendedDueDate");
                    RequiredFieldValidator rfvExtendedMonth = (RequiredFieldValidator)item.FindControl("rfvExtendedMonth");

                    if (rfvDueDate != null)
                    {
                        rfvDueDate.Enabled = isRepeaterPresent;    // Enable when repeater is present
                    }

                    if (rfvExtendedDueDate != null)
                    {
                        rfvExtendedDueDate.Enabled = isRepeaterPresent; // Enable when repeater is present
                    }

                    if (rfvExtendedMonth != null)
                    {
                        rfvExtendedMonth.Enabled = isRepeaterPresent;  // Enable when repeater is present
                    }
                }
            }
        }
    }
}
