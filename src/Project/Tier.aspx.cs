/*
 * Builds and saves a set of tiers for one project and service, each with selected tasks, an
 * assigned user, a deadline and a list of state and form pairs. Between postbacks the tiers exist
 * only as the repeater's rows. Every add or remove first reads the rows back into a fresh list,
 * changes it and rebinds, and item binding refills each row's lists and dropdowns and restores the
 * selections. Client, entity and location ids loaded into hidden fields on first load feed later
 * binds and the save, which sends every row to TierClass and redirects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI.HtmlControls;
using ElreDor.Classes;
using System.Threading.Tasks;

namespace ElreDor.Project
{
    public partial class Tier : System.Web.UI.Page
    {

        FillControls _FillControls = new FillControls();
        TierClass _TierClass = new TierClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();

        /// <summary>
        /// A new empty list on every request; handlers fill it from the repeater just before
        /// rebinding, so on first load no tier rows are bound.
        /// </summary>
        List<TierData> tierDataList = new List<TierData>();
        /// <summary>
        /// One state and form pair in a tier, matched by display text rather than by id.
        /// </summary>
        public class StateFormData
        {
            public string StateName { get; set; }
            public string FormType_Name { get; set; }
        }

        /// <summary>
        /// One tier row. Task holds the selected task ids and User the selected user id, both as
        /// strings; the id fields, TierLevel and CreatedBy are filled only when saving. StateForms
        /// starts empty so binding can test its Count without a null check.
        /// </summary>
        public class TierData
        {
            public List<string> Task { get; set; }
            public string User { get; set; }
            public string State { get; set; }
            public List<StateFormData> StateForms { get; set; } = new List<StateFormData>();
            public string TierLevel { get; set; }
            public string Deadline { get; set; }

            public int ClientID { get; set; }
            public int EntityID { get; set; }
            public int LocationID { get; set; }
            public int ProjectID { get; set; }
            public int ServiceId { get; set; }
            public string CreatedBy { get; set; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadExistingTiers();
                // Order here does not matter on first load because the tier list is empty and no
                // row reads the hidden ids yet; any later bind needs them set.
                LoadlabelHiddenFields();
            }
        }

        private void LoadlabelHiddenFields()
        {
            // Expects projectid and service in the query string; only the first returned row is
            // read.
            var dt = _TierClass.GetProjectDetailForTier(Convert.ToInt32(Request.QueryString["projectid"]), Request.QueryString["service"].ToString());
            if (dt != null)
            {
                lblClientName.Text = dt.Rows[0]["Client"].ToString();
                lblEntityName.Text = dt.Rows[0]["Entity"].ToString();
                lbltaskCategory.Text = dt.Rows[0]["TaskCategory"].ToString();
                lblProjectName.Text = dt.Rows[0]["ProjectName"].ToString();
                hdnClientID.Value = dt.Rows[0]["ClientID"].ToString();
                hdnEntityID.Value = dt.Rows[0]["EntityID"].ToString();
                hdnLocationID.Value = dt.Rows[0]["LocationID"].ToString();
            }
        }

        private void LoadExistingTiers()
        {
            BindRepeater();
        }

        /// <summary>
        /// Captures the tasks, user, deadline and state and form rows posted in each repeater row.
        /// The state dropdown, form type dropdown and tier label are not copied; on rebind the
        /// state selection is recovered from the first state and form pair.
        /// </summary>
        private List<TierData> GetTierDataFromRepeater()
        {
            var tierDataList = new List<TierData>();
            foreach (RepeaterItem item in TierRepeater.Items)
            {
                var lstTask = (ListBox)item.FindControl("lstTask");
                var ddlUser = (DropDownList)item.FindControl("ddlUser");
                var ddlState = (DropDownList)item.FindControl("ddlState");
                var txtDeadline = (TextBox)item.FindControl("txtDeadline");
                var StateFormRepeater = (Repeater)item.FindControl("StateFormRepeater");

                // Task values are kept rather than their text, so the selection can be restored by
                // value after rebinding.
                var selectedTasks = lstTask.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value).ToList();

                var stateForms = new List<StateFormData>();
                foreach (RepeaterItem stateFormItem in StateFormRepeater.Items)
                {
                    var lblState = (Label)stateFormItem.FindControl("lblState");
                    var lblForm = (Label)stateFormItem.FindControl("lblForm");
                    stateForms.Add(new StateFormData
                    {
                        StateName = lblState.Text,
                        FormType_Name = lblForm.Text
                    });
                }

                tierDataList.Add(new TierData
                {
                    Task = selectedTasks,
                    User = ddlUser.SelectedValue,
                    StateForms = stateForms,
                    Deadline = txtDeadline.Text

                });
            }
            return tierDataList;
        }

        private void BindRepeater()
        {
            try
            {
                TierRepeater.DataSource = tierDataList;
                TierRepeater.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnAddTier_Click(object sender, EventArgs e)
        {
            ViewState["SelectedState"] = "";
            AddTier();
        }

        /// <summary>
        /// For example with two tiers on screen, both are read back, a blank third is appended and
        /// the rebind labels it Tier 3.
        /// </summary>
        private void AddTier()
        {
            tierDataList = GetTierDataFromRepeater();
            tierDataList.Add(new TierData
            {
                StateForms = new List<StateFormData>()
            });
            BindRepeater();
        }

        protected void TierRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only item and alternating rows carry a TierData; header, footer and separator rows
            // are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                var tierData = (TierData)e.Item.DataItem;

                // Bind the StateForms to the nested repeater
                var StateFormRepeater1 = (Repeater)e.Item.FindControl("StateFormRepeater");
                // Binding the nested repeater here gives each tier row its own list of state and
                // form pairs, which are later read back through lblState and lblForm.
                StateFormRepeater1.DataSource = tierData.StateForms;
                StateFormRepeater1.DataBind();

                // Initialize dropdowns for each tier
                InitializeTierControls(e, tierData);
            }
        }

        private void InitializeTierControls(RepeaterItemEventArgs e, TierData tierData)
        {
            var lstTask = (ListBox)e.Item.FindControl("lstTask");
            if (lstTask != null)
            {
                // The task list is queried again for every row on every bind, so each tier gets
                // its own full list of the project's tasks.
                var dt = _TierClass.GetTaskDescription(Request.QueryString["service"].ToString(), Request.QueryString["projectid"].ToString());
                lstTask.DataSource = dt;
                lstTask.DataTextField = "TaskDescription";
                lstTask.DataValueField = "TaskId";
                lstTask.DataBind();

                // Selections are restored by matching each item value against the saved task ids;
                // a saved id that is not in the list selects nothing.
                var selectedTasks = DataBinder.Eval(e.Item.DataItem, "Task") as List<string>;
                if (selectedTasks != null)
                {
                    foreach (ListItem item in lstTask.Items)
                    {
                        if (selectedTasks.Contains(item.Value))
                        {
                            item.Selected = true;
                        }
                    }
                }
            }

            var ddlUser = (DropDownList)e.Item.FindControl("ddlUser");
            if (ddlUser != null)
            {
                var dt = _CommonClass.GetUsersDDL();
                ddlUser.DataSource = dt.Tables[0];
                ddlUser.DataTextField = "Name";
                ddlUser.DataValueField = "Id";
                ddlUser.DataBind();
                // A new tier has no User, so the dropdown keeps its first entry.
                var selectedUserId = DataBinder.Eval(e.Item.DataItem, "User");
                if (selectedUserId != null)
                {
                    ddlUser.SelectedValue = selectedUserId.ToString();
                }
            }

            var ddlState = (DropDownList)e.Item.FindControl("ddlState");
            if (ddlState != null)
            {
                var dt = _CommonClass.GetStateTaxDetails(Convert.ToInt32(hdnClientID.Value), Convert.ToInt32(hdnEntityID.Value));
                ddlState.DataSource = dt.Tables[0];
                ddlState.DataTextField = "Name";
                ddlState.DataValueField = "Id";
                ddlState.DataBind();
                // The placeholder is inserted after DataBind so it stays first and is not replaced
                // by the bound rows.
                ddlState.Items.Insert(0, new ListItem("Please select", ""));

                if (tierData.StateForms.Count > 0)
                {
                    var firstStateForm = tierData.StateForms.FirstOrDefault();
                    if (firstStateForm?.StateName is string stateName && !string.IsNullOrEmpty(stateName))
                    {
                        // The state is found by its display text, taken from the first state and
                        // form pair; if no pair exists or the name is not in the list, the
                        // placeholder stays selected and no form types are loaded.
                        var matchingItem = ddlState.Items.FindByText(stateName);
                        if (matchingItem != null)
                        {
                            ddlState.SelectedValue = matchingItem.Value;
                            BindFormTypes(ddlState, e.Item, tierData);
                        }
                    }
                }
            }
            var txtDeadline = (TextBox)e.Item.FindControl("txtDeadline");
            if (txtDeadline != null)
            {
                // A new tier has a null Deadline, which leaves the box empty.
                txtDeadline.Text = (string)DataBinder.Eval(e.Item.DataItem, "Deadline");
            }

            var lblTier = (Label)e.Item.FindControl("lblTier");
            if (lblTier != null)
            {
                // Labels follow row position, so removing Tier 1 of three renumbers the rest as
                // Tier 1 and Tier 2; the save stores this text as TierLevel.
                lblTier.Text = "Tier " + (e.Item.ItemIndex + 1).ToString();
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads the rows like GetTierDataFromRepeater but also adds the tier label and the
                // project, client, entity, location, service and creator values needed for saving.
                List<TierData> tierDataList = new List<TierData>();
                foreach (RepeaterItem item in TierRepeater.Items)
                {
                    var lstTask = (ListBox)item.FindControl("lstTask");
                    var ddlUser = (DropDownList)item.FindControl("ddlUser");
                    var Deadline = (TextBox)item.FindControl("txtDeadline");
                    var lblTier = (Label)item.FindControl("lblTier");
                    var StateFormRepeater1 = (Repeater)item.FindControl("StateFormRepeater");

                    var selectedTasks = lstTask.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value).ToList();

                    var stateForms = new List<StateFormData>();

                    foreach (RepeaterItem stateFormItem in StateFormRepeater1.Items)
                    {
                        var lblState = (Label)stateFormItem.FindControl("lblState");
                        var lblForm = (Label)stateFormItem.FindControl("lblForm");

                        // Pairs whose labels are missing are skipped rather than failing the save.
                        if (lblState != null && lblForm != null)
                        {
                            stateForms.Add(new StateFormData
                            {
                                StateName = lblState.Text,
                                FormType_Name = lblForm.Text
                            });
                        }
                    }

                    // ProjectID is read from the projectid key but ServiceId from the ServiceId
                    // key, while the rest of the page reads the service key; the creator's name
                    // comes from the session user.
                    var tierData = new TierData
                    {
                        Task = selectedTasks,
                        User = ddlUser.SelectedValue,
                        Deadline = Deadline.Text,
                        TierLevel = lblTier.Text,
                        ClientID = Convert.ToInt32(hdnClientID.Value),
                        EntityID = Convert.ToInt32(hdnEntityID.Value),
                        LocationID = Convert.ToInt32(hdnLocationID.Value),
                        ProjectID = Convert.ToInt32(Request.QueryString["projectid"]),
                        CreatedBy = SessionState._User.UserName,
                        ServiceId = Convert.ToInt32(Request.QueryString["ServiceId"]),
                        StateForms = stateForms
                    };

                    tierDataList.Add(tierData);
                }
                // All tiers go to SaveTierData in one call; the redirect runs only after that call
                // returns without throwing.
                _TierClass.SaveTierData(tierDataList);
                Response.Redirect("UserProjects.aspx");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }


        protected void btnRemoveTier_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // The button's command argument holds the tier's row index.
            int index = int.Parse(button.CommandArgument);
            RemoveTier(index);
        }

        private void RemoveTier(int index)
        {
            tierDataList = GetTierDataFromRepeater();
            // An index outside the list is ignored and the rows are simply rebound.
            if (index >= 0 && index < tierDataList.Count)
            {
                tierDataList.RemoveAt(index);
            }
            BindRepeater();
        }

        protected void ddlState_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                DropDownList ddlState = (DropDownList)sender;
                string selectedState = ddlState.SelectedItem.Text;
                ViewState["SelectedState"] = selectedState;

                // The dropdown's naming container is its tier row, so the lookup finds the form
                // type dropdown of that same tier only.
                var item = (RepeaterItem)ddlState.NamingContainer;
                DropDownList ddlFormTypes = (DropDownList)item.FindControl("ddlFormTypes");
                // The state is passed to GetFormDetails by its text, the same way saved pairs
                // refer to it.
                var dt = _CommonClass.GetFormDetails(Convert.ToInt32(hdnClientID.Value), Convert.ToInt32(hdnEntityID.Value), selectedState);
                ddlFormTypes.DataSource = dt.Tables[0];
                ddlFormTypes.DataTextField = "Name";
                ddlFormTypes.DataValueField = "Id";
                ddlFormTypes.DataBind();


            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = $"toastr.error('Something went wrong while binding form types.');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnAddStateForm_Click(object sender, CommandEventArgs e)
        {
            try
            {
                // Reading the rows first keeps unsaved edits in every other tier when the list is
                // rebound.
                tierDataList = GetTierDataFromRepeater();

                var tierIndex = int.Parse(e.CommandArgument.ToString());

                if (tierIndex < 0 || tierIndex >= tierDataList.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(tierIndex), "Invalid tier index.");
                }

                // The state and form choice is read from the live row, since the list read back
                // above carries no dropdown selections; an empty form type list leaves
                // SelectedItem null, and the exception goes to the catch.
                var tierItem = TierRepeater.Items[tierIndex];
                var ddlFormTypes = (DropDownList)tierItem.FindControl("ddlFormTypes");
                var ddlState = (DropDownList)tierItem.FindControl("ddlState");

                var selectedStateForm = new StateFormData
                {
                    StateName = ddlState.SelectedItem.Text,
                    FormType_Name = ddlFormTypes.SelectedItem.Text
                };

                var tierData = tierDataList[tierIndex];
                tierData.StateForms.Add(selectedStateForm); // Add StateForm to the specified Tier

                BindRepeater(); // Rebind to reflect changes
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = $"Something went wrong. Please try again.";
                string script = $"toastr.error('{error}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void StateFormRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Remove")
            {
                // e.Item is a row of the nested repeater; its naming container is that repeater,
                // and the next one up is the owning tier row.
                var tierItem = (RepeaterItem)e.Item.NamingContainer.NamingContainer;
                int tierIndex = tierItem.ItemIndex;

                tierDataList = GetTierDataFromRepeater();
                // For example removing the second pair of the first tier gives tierIndex 0 and
                // stateFormIndex 1.
                int stateFormIndex = e.Item.ItemIndex;

                // Remove the specific StateForm based on the index
                tierDataList[tierIndex].StateForms.RemoveAt(stateFormIndex);
                BindRepeater(); // Re-bind to refresh the UI
            }
        }

        /// <summary>
        /// Loads the form types for the state chosen in ddlState and preselects the form type of
        /// the tier's first state and form pair; later pairs do not affect the selection.
        /// </summary>
        private void BindFormTypes(DropDownList ddlState, RepeaterItem item, TierData tierData)
        {
            var ddlFormTypes = (DropDownList)item.FindControl("ddlFormTypes");
            if (ddlFormTypes != null && ddlState.SelectedItem != null)
            {
                var stateName = ddlState.SelectedItem.Text;
                var dt = _CommonClass.GetFormDetails(
                    Convert.ToInt32(hdnClientID.Value),
                    Convert.ToInt32(hdnEntityID.Value),
                    stateName
                );

                ddlFormTypes.DataSource = dt.Tables[0];
                ddlFormTypes.DataTextField = "Name";
                ddlFormTypes.DataValueField = "Id";
                ddlFormTypes.DataBind();

                var firstStateForm = tierData.StateForms.FirstOrDefault();

                if (firstStateForm?.FormType_Name is string formTypeName && !string.IsNullOrEmpty(formTypeName))
                {
                    var matchingItem = ddlFormTypes.Items.FindByText(formTypeName);
                    if (matchingItem != null)
                    {
                        ddlFormTypes.SelectedValue = matchingItem.Value;
                    }
                }
            }
        }
    }
}
