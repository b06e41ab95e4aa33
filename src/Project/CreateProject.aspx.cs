/*
 * Creates or edits a project. On first load it fills the client, project name, location, lead and
 * co-lead lists and starts an empty tier list in Session. When the query string holds a numeric
 * projectid, it also loads that project's fields, saved services and tiers. Choosing a client
 * rebuilds the entity list for that client, and choosing an entity replaces the list with that
 * entity's children. Tiers live in a Session slot whose key each page instance keeps in ViewState;
 * the add, remove and user-change handlers edit that list and the tier repeater is rebound from
 * it. Saving writes the project row first, then uses the returned project id for services, "All"
 * entity fan-out and tiers, mails the lead and co-lead, and redirects.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Project
{
    public partial class CreateProject : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        /// <summary>
        /// Project, service and tier reads and writes go through this instance, while the entity
        /// lists below are queried directly with SqlConnection.
        /// </summary>
        ProjectClass _ProjectClass = new ProjectClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        private readonly UserClass _userClass = new UserClass();
        SendMail _SendMail = new SendMail();
        /// <summary>
        /// Session is shared by every tab of one browser session, so each page instance keys its
        /// tier list with an id kept in its own ViewState.
        /// </summary>
        private const string TierSessionKey = "tiers";

        /// <summary>
        /// Created on first read: the first access stores "tiers_" plus a 32-digit hex GUID in
        /// ViewState. Later postbacks of the same page then reach the same Session slot, while a
        /// second tab gets a different key and its own list.
        /// </summary>
        private string TierKey
        {
            get
            {
                if (ViewState["TierKey"] == null)
                {
                    ViewState["TierKey"] = TierSessionKey + "_" + Guid.NewGuid().ToString("N");
                }
                return (string)ViewState["TierKey"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // All setup runs only on the first request. Postbacks rebuild the lists from
                // ViewState and read tiers from Session instead of querying again.
                if (!Page.IsPostBack)
                {
                    // The only other use of this flag is in ddlEntity_SelectedIndexChanged, which
                    // sets it to false on the first entity change.
                    Session["InitialLoad"] = true;
                    HideErrors();
                    // The lookup lists must be filled before LoadProjectsById, because
                    // FillControls selects values inside them.
                    FirstPos();
                    // A fresh empty list is stored before any load, so a new project starts with
                    // no tiers even if the key was used before.
                    Session[TierKey] = new List<TierData>();
                    BindTierRepeater();
                    // TryParse keeps the page in create mode for a missing or non-numeric id; for
                    // example, "?projectid=abc" loads nothing.
                    if (Request.QueryString["projectid"] != null && int.TryParse(Request.QueryString["projectid"], out int projectId))
                    {
                        LoadProjectsById(projectId);
                    }
                    // Binding services last matters: rptServices_ItemDataBound reads the services
                    // table that LoadProjectsById has just put into ViewState.
                    BindServiceRepeater();
                }
            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// A null Session slot, as left by a client change or by cancel, binds an empty list
        /// without storing it back, so the repeater shows no rows.
        /// </summary>
        private void BindTierRepeater()
        {
            List<TierData> tiers = Session[TierKey] as List<TierData> ?? new List<TierData>();
            TierRepeater.DataSource = tiers;
            TierRepeater.DataBind();
        }

        /// <summary>
        /// Reads one DataSet: table 0 holds the project row, table 1 its saved services and table 2
        /// its tiers. When table 0 has no rows, nothing on the page changes.
        /// </summary>
        private void LoadProjectsById(int projectId)
        {
            try
            {
                DataSet dset = _ProjectClass.GetProjectsById(projectId);

                if (dset != null && dset.Tables.Count > 0 && dset.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = dset.Tables[0];
                    FillControls(dt.Rows[0]);

                    if (dset.Tables.Count > 1 && dset.Tables[1].Rows.Count > 0)
                    {
                        // Kept in ViewState rather than applied here, because the service
                        // checkboxes are set later, while BindServiceRepeater raises
                        // rptServices_ItemDataBound.
                        ViewState["servicesTable"] = dset.Tables[1];
                    }
                    if (dset != null && dset.Tables[2].Rows.Count > 0)
                    {
                        ViewState["TierData"] = dset.Tables[2];

                        DataTable dtTiers = dset.Tables[2];
                        // Each tier row becomes a TierData with string fields; a DBNull column
                        // comes back from Field<object> as null, so that property stays null.
                        List<TierData> tiers = dtTiers.AsEnumerable().Select(row => new TierData
                        {
                            UserId = row.Field<object>("UserId")?.ToString(),
                            TierLevel = row.Field<object>("TierLevel")?.ToString()
                        }).ToList();
                        // Replaces the empty list that Page_Load stored, so later add, remove and
                        // save operations work on the loaded tiers.
                        Session[TierKey] = tiers;

                        TierRepeater.DataSource = Session[TierKey];
                        TierRepeater.DataBind();
                    }
                }
            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Copies one project row into the form. Each DBNull column becomes empty text, an
        /// unchecked box or an empty selection, and each date is written as MM-dd-yyyy text.
        /// </summary>
        private void FillControls(DataRow row)
        {
            ddlClient.SelectedValue = row["ClientID"] != DBNull.Value ? row["ClientID"].ToString() : "";
            int entityid = (row["Entityid"] != DBNull.Value) ? Convert.ToInt32(row["Entityid"].ToString()) : 0;
            // Kept in ViewState so that BindEntitiesRecursively can tell which entity to look for
            // and the "All for" save path knows whose children to use.
            ViewState["EntityID"] = entityid;
            ddlProjectLead.SelectedValue = row["ProjectLeadID"] != DBNull.Value ? row["ProjectLeadID"].ToString() : "";
            ddlProjectCoLead.SelectedValue = row["ProjectCoLeadID"] != DBNull.Value ? row["ProjectCoLeadID"].ToString() : "";
            txtLeadDeadline.Text = row["LeadDeadline"] != DBNull.Value ? Convert.ToDateTime(row["LeadDeadline"]).ToString("MM-dd-yyyy") : "";
            txtcoLeadDeadline.Text = row["CoLeadDeadline"] != DBNull.Value ? Convert.ToDateTime(row["CoLeadDeadline"]).ToString("MM-dd-yyyy") : "";
            ddlFederalTaxReturn.SelectedValue = row["FederalTaxReturn"] != DBNull.Value ? row["FederalTaxReturn"].ToString() : "";
            chkExtension.Checked = row["Extension"] != DBNull.Value ? Convert.ToBoolean(row["Extension"]) : false;
            txtDueDate.Text = row["DueDate"] != DBNull.Value ? Convert.ToDateTime(row["DueDate"]).ToString("MM-dd-yyyy") : "";
            txtInternalDeadline.Text = row["InternalDeadline"] != DBNull.Value ? Convert.ToDateTime(row["InternalDeadline"]).ToString("MM-dd-yyyy") : "";
            txtExternalDeadline.Text = row["ExternalDeadline"] != DBNull.Value ? Convert.ToDateTime(row["ExternalDeadline"]).ToString("MM-dd-yyyy") : "";
            // Project name and location are matched by display text rather than id; when no item
            // has that text, the list keeps its current selection.
            string projectname = row["ProjectName"].ToString();
            if (!string.IsNullOrEmpty(projectname))
            {
                ListItem item = ddProjectName.Items.FindByText(projectname);
                if (item != null)
                {
                    ddProjectName.ClearSelection();
                    item.Selected = true;
                }
            }
            string location = row["Location"].ToString();
            if (!string.IsNullOrEmpty(location))
            {
                ListItem item = ddlLocation.Items.FindByText(location);
                if (item != null)
                {
                    ddlLocation.ClearSelection();
                    item.Selected = true;
                }
            }
            // The client's full entity list is built first. BindEntitiesRecursively may then
            // replace it with the level that holds the saved entity.
            BindDetailsDropDownList(Convert.ToInt32(ddlClient.SelectedValue));
            if (entityid > 0)
            {
                BindEntitiesRecursively(entityid);
            }

        }

        /// <summary>
        /// Walks up the entity tree. Each call lists the children of entityId and stops once the
        /// entity stored in ViewState["EntityID"] is among them. Otherwise it reads entityId's
        /// parent and calls itself with that id, and the walk ends when no parent is found.
        /// </summary>
        private void BindEntitiesRecursively(int entityId)
        {
            bool entityIdFound = false;

            // Retrieve the connection string
            string connectionString = DbConfig.GetConnectionString();

            // SQL query to get entities based on ParentEntityID
            string query = @"SELECT EntityID, ParentEntityID, 
                                  LTRIM(RTRIM(ISNULL(FirstName, '') + N' ' + 
                                  ISNULL(LastName, '') + N' ')) + ISNULL(BusinessName, N'') AS Entity 
                           FROM Zalrevia_Entity 
                           WHERE ParentEntityID = @ParentEntityID 
                           ORDER BY EntityID";

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@ParentEntityID", entityId);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);

                        // When entityId has no children, the list is left as the previous call or
                        // BindDetailsDropDownList built it. "Select" gets value 0 and "All" value
                        // 1, and the save code tells these items apart by text.
                        if (dt.Rows.Count > 0)
                        {
                            // Populate the DropDownList with entities found
                            ddlEntity.Items.Clear();
                            ddlEntity.DataSource = dt;
                            ddlEntity.DataTextField = "Entity";
                            ddlEntity.DataValueField = "EntityID";
                            ddlEntity.DataBind();

                            // Insert the options "Select" and "All"
                            ddlEntity.Items.Insert(0, new ListItem("Select", "0"));
                            ddlEntity.Items.Insert(1, new ListItem("All", "1"));

                            // Field<int> requires EntityID to come back as an int column.
                            entityIdFound = dt.AsEnumerable().Any(row => row.Field<int>("EntityID") == Convert.ToInt32(ViewState["EntityID"]));
                        }
                    }
                }
            }

            ddlEntity.SelectedValue = entityId.ToString();

            if (entityIdFound)
            {
                return;
            }

            // The parent lookup opens its connection explicitly, while SqlDataAdapter.Fill above
            // opens and closes its own connection.
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT ParentEntityID FROM Zalrevia_Entity WHERE EntityID = @EntityID", con))
                {
                    cmd.Parameters.AddWithValue("@EntityID", entityId);
                    con.Open();
                    object result = cmd.ExecuteScalar();

                    // A NULL or missing parent ends the recursion at a root entity.
                    if (result != null && result != DBNull.Value)
                    {
                        int parentEntityID = (int)result;

                        BindEntitiesRecursively(parentEntityID);
                    }
                }
            }
        }

        /// <summary>
        /// Changing the client discards everything chosen for the previous one: the entity list is
        /// rebuilt, service ticks and dates are cleared, and the tier list is emptied.
        /// </summary>
        protected void ddlClient_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                int selectedValue = int.Parse(ddlClient.SelectedValue);
                BindDetailsDropDownList(selectedValue);

                foreach (RepeaterItem item in rptServices.Items)
                {
                    CheckBox chkService = item.FindControl("chkService") as CheckBox;
                    if (chkService != null)
                    {
                        chkService.Checked = false;
                    }

                    TextBox txtServiceDate = item.FindControl("txtServiceDate") as TextBox;
                    if (txtServiceDate != null)
                    {
                        txtServiceDate.Text = string.Empty;
                    }
                }

                Session[TierKey] = null;
                BindTierRepeater();
                // Rebinding after the manual clear runs rptServices_ItemDataBound again, so on an
                // edited project the services kept in ViewState["servicesTable"] are ticked again.
                BindServiceRepeater();
            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $" toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Lists every entity of the client, whatever its parent. With rows, "Self" (value 0) and
        /// "All" (value 1) go on top, so a client with three entities gives five items. With no
        /// rows, the list holds only "N/A" with value 1.
        /// </summary>
        private void BindDetailsDropDownList(int selectedValue)
        {
            string connectionString = DbConfig.GetConnectionString();
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                string query = @"SELECT EntityID, ParentEntityID, ClientID, LTRIM(RTRIM(ISNULL(FirstName, '') + N' ' +  ISNULL(LastName, '') + N' '))
                            +ISNULL(BusinessName, N'') AS Entity FROM Zalrevia_Entity WHERE(ClientID = @Client)  ORDER BY ClientID, EntityID";
                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@Client", selectedValue);
                    DataTable dtUsers = new DataTable();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dtUsers);
                        ddlEntity.Items.Clear();
                        ddlEntity.DataSource = dtUsers;
                        ddlEntity.DataTextField = "Entity";
                        ddlEntity.DataValueField = "EntityID";
                        ddlEntity.DataBind();
                    }

                    if (dtUsers.Rows.Count > 0)
                    {
                        ddlEntity.Items.Insert(0, new ListItem("Self", "0"));
                        ddlEntity.Items.Insert(1, new ListItem("All", "1"));
                        return;
                    }
                    ddlEntity.Items.Insert(0, new ListItem("N/A", "1"));
                }

            }

        }

        /// <summary>
        /// Entity picks drive a drill-down: each pick stores the entity id and replaces the list
        /// with that entity's children.
        /// </summary>
        protected void ddlEntity_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Session["InitialLoad"] != null && (bool)Session["InitialLoad"])
            {
                Session["InitialLoad"] = false;
            }

            // Any item whose text contains "All" stops here, so both "All" and "All for …" leave
            // the list and ViewState["EntityID"] as they are for the save code to read.
            if (ddlEntity.SelectedItem.Text.Contains("All")) return;
            int selectedValue = int.Parse(ddlEntity.SelectedValue);
            // "Self" has value 0, so picking it stores 0 and then lists the entities whose parent
            // is 0.
            ViewState["EntityID"] = selectedValue;
            // ListItem.ToString returns the item's text, which becomes part of the "All for"
            // label.
            BindDetailsDropDownListEntity(selectedValue, ddlEntity.SelectedItem.ToString());
        }

        /// <summary>
        /// When the entity has children, the list becomes those children headed by "All for
        /// &lt;name&gt;" with value 0. For example, picking "North" (7) with children 8 and 9 gives
        /// "All for North", 8 and 9. With no children, the list is left unchanged and the pick
        /// stays selected.
        /// </summary>
        private void BindDetailsDropDownListEntity(int selectedValue, string selectedtext)
        {
            string connectionString = DbConfig.GetConnectionString();
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                string query = @"SELECT EntityID, ParentEntityID, ClientID, LTRIM(RTRIM(ISNULL(FirstName, '') + N' ' +  ISNULL(LastName, '') + N' '))
                            +ISNULL(BusinessName, N'') AS Entity FROM Zalrevia_Entity WHERE(ParentEntityID = @ParentEntityID)  ORDER BY ClientID, EntityID";
                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@ParentEntityID", selectedValue);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dtUsers = new DataTable();
                        da.Fill(dtUsers);

                        if (dtUsers.Rows.Count > 0)
                        {
                            ddlEntity.Items.Clear();
                            ddlEntity.DataSource = dtUsers;
                            ddlEntity.DataTextField = "Entity";
                            ddlEntity.DataValueField = "EntityID";
                            ddlEntity.DataBind();

                            string allText = "All for " + selectedtext;
                            ddlEntity.Items.Insert(0, new ListItem(allText, "0"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the five lookup lists; the lead and co-lead lists come from the same user query.
        /// </summary>
        private void FirstPos()
        {
            FillClients();
            FillProjectName();
            FillLocation();
            FillProjectLead();
            FillProjectCoLead();
        }

        private void FillProjectName()
        {
            DataTable dt = _CommonClass.GetProjectName().Tables[0];
            _FillControls.FillDropDownList(ddProjectName, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillClients()
        {
            DataTable dt = _CommonClass.GetClientsDDL().Tables[0];
            _FillControls.FillDropDownList(ddlClient, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillLocation()
        {
            DataTable dt = _CommonClass.GetLocation().Tables[0];
            _FillControls.FillDropDownList(ddlLocation, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillProjectLead()
        {
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlProjectLead, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillProjectCoLead()
        {
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlProjectCoLead, dt, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// One repeater row per task category. Each row raises rptServices_ItemDataBound, which
        /// sets its tick and date from any saved services.
        /// </summary>
        private void BindServiceRepeater()
        {
            DataSet ds = _ProjectClass.GetTaskCategory();
            rptServices.DataSource = ds;
            rptServices.DataBind();
        }

        /// <summary>
        /// Syncs service rows by category name, taken from each row's label. A ticked row with a
        /// saved row updates the deadline, a ticked row without one inserts, and an unticked row
        /// with one deletes; an unticked row without one is left alone. After that, the selected
        /// entity decides whether the project is copied to other entities.
        /// </summary>
        private void SaveServicesFromRepeater(int projectid)
        {
            foreach (RepeaterItem item in rptServices.Items)
            {
                CheckBox chkService = item.FindControl("chkService") as CheckBox;
                TextBox txtServiceDate = item.FindControl("txtServiceDate") as TextBox;
                Label lblServiceName = item.FindControl("lblServiceName") as Label;

                string taskCategory = lblServiceName.Text;
                // An empty date box saves a null deadline, so a ticked service can be stored
                // without a date.
                DateTime? deadlineDate = !string.IsNullOrEmpty(txtServiceDate.Text) ? (DateTime?)Convert.ToDateTime(txtServiceDate.Text) : null;
                // This lookup runs for every row, ticked or not, because the delete branch needs
                // to know whether a saved row exists.
                DataTable dtservices = _ProjectClass.GetProjectServiceByProjectIDAndTaskCategory(projectid, taskCategory);

                if (chkService.Checked)
                {
                    if (dtservices != null && dtservices.Rows.Count > 0)
                    {
                        DataTable dt = _ProjectClass.UpdateProjectServiceDeadline(projectid, taskCategory, deadlineDate);
                    }
                    else
                    {
                        DataTable dt = _ProjectClass.InsertProjectServices(projectid, taskCategory, deadlineDate);
                    }
                }
                else
                {
                    if (dtservices != null && dtservices.Rows.Count > 0)
                    {
                        _ProjectClass.DeleteProjectService(projectid, taskCategory);
                    }
                }
            }

            // "All" must match exactly; only BindDetailsDropDownList and BindEntitiesRecursively
            // create that item. It sends a null entity list to InsertProjectForAll.
            if (ddlEntity.SelectedItem.Text == "All")
            {
                _ProjectClass.InsertProjectForAll(projectid, null);
                return;
            }
            else if (ddlEntity.SelectedItem.Text.Contains("All for"))
            {
                // For "All for <name>", the children of the entity stored by
                // ddlEntity_SelectedIndexChanged are fetched, and only the first row's entityids
                // text is passed on. Any other selection adds no copies.
                DataTable dtentity = _ProjectClass.GetChildEntityIDs(Convert.ToInt32(ViewState["EntityID"]));
                if (dtentity.Rows.Count > 0)
                {
                    string entityids = dtentity.Rows[0]["entityids"].ToString();
                    _ProjectClass.InsertProjectForAll(projectid, entityids);
                }
            }

        }

        /// <summary>
        /// The steps run in order: require a ticked service, insert or update the project row, then
        /// use its returned id to save services, tiers and mail, and redirect last.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                bool isAnyServiceSelected = false;

                // Only the tick matters here; nothing is saved unless at least one service is
                // ticked.
                foreach (RepeaterItem item in rptServices.Items)
                {
                    CheckBox chkService = item.FindControl("chkService") as CheckBox;
                    TextBox txtServiceDate = item.FindControl("txtServiceDate") as TextBox;
                    Label lblServiceName = item.FindControl("lblServiceName") as Label;

                    if (chkService != null && chkService.Checked)
                    {
                        isAnyServiceSelected = true;
                    }
                }

                if (!isAnyServiceSelected)
                {
                    string message = "Please select at least one service to continue.";

                    string script = $"toastr.error('{message}');";

                    ScriptManager.RegisterStartupScript(this, GetType(), "showSelectServiceError", script, true);
                    return;
                }

                if (rptServices.Items.Count <= 0)
                {
                    string message = "Please provide a service deadline date for the selected service(s) before proceeding.";
                    string script = $" toastr.error('{message}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                    return;
                }
                // Read now only to decide whether InsertTaskTier runs. That method reads the
                // Session list again and then clears it.
                var tiers = Session[TierKey] as List<TierData>;

                // A missing or empty projectid is passed on as null; otherwise the query-string
                // text is passed as it stands.
                string ProjectID = Request.QueryString["projectid"];
                if (string.IsNullOrEmpty(ProjectID))
                {
                    ProjectID = null;
                }
                // Each list sends both its value and its display text. FillControls later matches
                // project name and location back by text.
                string ProjectName = ddProjectName.SelectedItem.Text;
                long? ClientID = !string.IsNullOrEmpty(ddlClient.SelectedValue) ? Convert.ToInt64(ddlClient.SelectedValue) : (long?)null;
                string CLIENT = ddlClient.SelectedItem.Text;
                // The entity value follows the chosen item: "Self" and "All for …" send 0, while
                // "All" and "N/A" send 1.
                long? Entityid = !string.IsNullOrEmpty(ddlEntity.SelectedValue) ? Convert.ToInt64(ddlEntity.SelectedValue) : (long?)null;
                string EntityName = ddlEntity.SelectedItem.Text;
                long? LocationID = !string.IsNullOrEmpty(ddlLocation.SelectedValue) ? Convert.ToInt64(ddlLocation.SelectedValue) : (long?)null;
                string LocationName = ddlLocation.SelectedItem.Text;
                string ProjectLeadName = ddlProjectLead.SelectedItem.Text;
                DateTime? LeadDeadline = !string.IsNullOrEmpty(txtLeadDeadline.Text) ? Convert.ToDateTime(txtLeadDeadline.Text) : (DateTime?)null;
                string coLeadName = ddlProjectCoLead.SelectedItem.Text;
                DateTime? CoLeadDeadline = !string.IsNullOrEmpty(txtcoLeadDeadline.Text) ? Convert.ToDateTime(txtcoLeadDeadline.Text) : (DateTime?)null;
                string FederalTaxReturnName = ddlFederalTaxReturn.SelectedItem.Text;
                bool isChecked = chkExtension.Checked;
                DateTime? DueDate = !string.IsNullOrEmpty(txtDueDate.Text) ? Convert.ToDateTime(txtDueDate.Text) : (DateTime?)null;
                DateTime? ExternalDeadline = !string.IsNullOrEmpty(txtExternalDeadline.Text) ? Convert.ToDateTime(txtExternalDeadline.Text) : (DateTime?)null;
                DateTime? InternalDeadline = !string.IsNullOrEmpty(txtInternalDeadline.Text) ? Convert.ToDateTime(txtInternalDeadline.Text) : (DateTime?)null;
                long? ProjectLeadID = !string.IsNullOrEmpty(ddlProjectLead.SelectedValue) ? Convert.ToInt64(ddlProjectLead.SelectedValue) : (long?)null;
                long? ProjectCoLeadID = !string.IsNullOrEmpty(ddlProjectCoLead.SelectedValue) ? Convert.ToInt64(ddlProjectCoLead.SelectedValue) : (long?)null;
                // Uses the signed-in user held in SessionState._User for both the user id and the
                // user name.
                DataTable dt = _ProjectClass.InsertOrUpdateProject(ProjectID, ProjectName, ClientID, CLIENT, Entityid, EntityName, LocationID, LocationName, ProjectLeadID, ProjectLeadName, LeadDeadline, ProjectCoLeadID, coLeadName, CoLeadDeadline, FederalTaxReturnName, isChecked, DueDate, ExternalDeadline, InternalDeadline, SessionState._User.UserId, SessionState._User.UserName);

                if (dt == null || dt.Rows.Count == 0)
                {
                    string message = "Something went wrong. Please try again.";
                    string script = $"toastr.error('{message}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                }
                // A true RetParam in the first row gates all follow-up work, and Project_id
                // supplies the id used for services, tiers and nothing else.
                if (dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["RetParam"]))
                {
                    int projectid = Convert.ToInt32(dt.Rows[0]["Project_id"]);
                    SaveServicesFromRepeater(projectid);
                    if (tiers != null && tiers.Count > 0)
                    {
                        InsertTaskTier(projectid);
                    }
                    // Builds the id list for the mail lookup; for example, lead 5 and co-lead 7
                    // give "5,7".
                    string allUserIds = string.IsNullOrEmpty(ProjectLeadID.ToString()) ? ProjectLeadID.ToString() : ProjectLeadID.ToString() + "," + ProjectCoLeadID.ToString();
                    List<string> email = _userClass.GetUserEmailsById(allUserIds);

                    // Built from the current request's scheme and authority, so the mailed link
                    // points at whichever host served this save.
                    var baseUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" +
                      System.Web.HttpContext.Current.Request.Url.Authority + "/";
                    baseUrl = baseUrl.TrimEnd('/');
                    var projectDetailsUrl = $"{baseUrl}/Project/UserProjects.aspx";
                    _SendMail.AssignProject("User", CLIENT, string.IsNullOrWhiteSpace(EntityName) ? "N/A" : EntityName, "Project Assign Notification", email, Server.MapPath("~/Template/"), "You’ve Been Assigned a New Project", projectDetailsUrl);
                    // The redirect only happens on a successful save; on failure the user stays on
                    // the form with the toastr message.
                    Response.Redirect("Projects.aspx");
                }
            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $" toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Resets the form in place without reloading. Lists go back to their first item, and the
        /// lead, co-lead and due dates and the extension box are cleared.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                if (ddProjectName.Items.Count > 0)
                {
                    ddProjectName.SelectedIndex = 0;
                }

                if (ddlClient.Items.Count > 0)
                {
                    ddlClient.SelectedIndex = 0;
                }

                if (ddlEntity.Items.Count > 0)
                {
                    // Only the selection is reset; the entity list keeps whatever level the
                    // drill-down reached.
                    ddlEntity.SelectedIndex = 0;
                }

                if (ddlLocation.Items.Count > 0)
                {
                    ddlLocation.SelectedIndex = 0;
                }

                if (ddlProjectLead.Items.Count > 0)
                {
                    ddlProjectLead.SelectedIndex = 0;
                }

                if (ddlProjectCoLead.Items.Count > 0)
                {
                    ddlProjectCoLead.SelectedIndex = 0;
                }

                if (ddlFederalTaxReturn.Items.Count > 0)
                {
                    ddlFederalTaxReturn.SelectedIndex = 0;
                }

                txtLeadDeadline.Text = string.Empty;
                txtcoLeadDeadline.Text = string.Empty;
                txtDueDate.Text = string.Empty;
                chkExtension.Checked = false;

                // Reset the TierRepeater items (ddlUser and its validator)
                foreach (RepeaterItem item in TierRepeater.Items)
                {
                    DropDownList ddlUser = (DropDownList)item.FindControl("ddlUser");
                    if (ddlUser != null)
                    {
                        ddlUser.SelectedIndex = 0;
                    }

                    RequiredFieldValidator ddlrequiredFieldValidator1 = (RequiredFieldValidator)item.FindControl("rfvProjectLead");
                    if (ddlrequiredFieldValidator1 != null)
                    {
                        ddlrequiredFieldValidator1.Enabled = true;
                    }


                }

                foreach (RepeaterItem item in rptServices.Items)
                {
                    CheckBox chkService = item.FindControl("chkService") as CheckBox;
                    if (chkService != null)
                        chkService.Checked = false;

                    TextBox txtServiceDate = item.FindControl("txtServiceDate") as TextBox;
                    if (txtServiceDate != null)
                        txtServiceDate.Text = string.Empty;
                }

                // Clear session for tiers and bind again to reset
                Session[TierKey] = null; // Clear session data for tiers
                BindTierRepeater(); // Rebind the tier repeater after clearing session data
                // As with a client change, rebinding re-ticks the services held in ViewState when
                // a project is being edited.
                BindServiceRepeater();
                string script = "toastr.success('Fields have been cleared successfully!');";
                ScriptManager.RegisterStartupScript(this, GetType(), "clearSuccess", script, true);

            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Applies only when a project was loaded; on a new project ViewState has no services table
        /// and each row keeps its markup defaults.
        /// </summary>
        protected void rptServices_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DataTable savedServicesTable = ViewState["servicesTable"] as DataTable;

                    DataRowView dataItem = (DataRowView)e.Item.DataItem;
                    CheckBox chkService = (CheckBox)e.Item.FindControl("chkService");
                    TextBox txtServiceDate = (TextBox)e.Item.FindControl("txtServiceDate");
                    Label lblServiceName = (Label)e.Item.FindControl("lblServiceName");


                    if (savedServicesTable != null)
                    {
                        // Matching is by name: the label text, already bound from the data item
                        // before this event fires, is compared with each saved TaskCategory.
                        DataRow matchingService = savedServicesTable.Rows.Cast<DataRow>()
                            .FirstOrDefault(r => r["TaskCategory"].ToString() == lblServiceName.Text);

                        if (matchingService != null)
                        {
                            // A saved service with a date shows the date as MM-dd-yyyy with the
                            // box enabled, while one without a date is ticked with the box empty
                            // and disabled.
                            chkService.Checked = true;
                            if (matchingService["DeadlineDate"] != DBNull.Value)
                            {
                                txtServiceDate.Text = Convert.ToDateTime(matchingService["DeadlineDate"]).ToString("MM-dd-yyyy");
                                txtServiceDate.Enabled = true;
                            }
                            else
                            {
                                txtServiceDate.Text = "";
                                txtServiceDate.Enabled = false;
                            }
                        }
                        else
                        {
                            // Categories that were not saved for this project are shown unticked
                            // with a disabled, empty date box.
                            chkService.Checked = false;
                            txtServiceDate.Text = "";
                            txtServiceDate.Enabled = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _ErrorLog.InsertErrorlog(Ex);
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Sends each tier in Session to AssignTasksToUser and then clears the slot.
        /// Convert.ToInt32 turns a null UserId into 0, so a tier with no user chosen is sent with
        /// user 0. An empty or missing list throws before any call is made.
        /// </summary>
        private void AssignTasksToUser(int ProjectID)
        {
            List<TierData> tiers = Session[TierKey] as List<TierData>;
            if (tiers == null || tiers.Count == 0)
            {
                throw new Exception("No tier data found in session.");
            }

            string Username = SessionState._User.UserName;

            foreach (var tier in tiers)
            {
                DataTable dt = _ProjectClass.AssignTasksToUser(ProjectID, Convert.ToInt32(tier.UserId), tier.TierLevel, Username);
            }

            Session[TierKey] = null;
        }

        /// <summary>
        /// Same loop as AssignTasksToUser but writes through InsertTaskTier. btnSave_Click calls it
        /// only with a non-empty list, and the Session slot is cleared after the last insert.
        /// </summary>
        private void InsertTaskTier(int ProjectID)
        {
            List<TierData> tiers = Session[TierKey] as List<TierData>;
            if (tiers == null || tiers.Count == 0)
            {
                throw new Exception("No tier data found in session.");
            }

            string Username = SessionState._User.UserName;

            foreach (var tier in tiers)
            {
                DataTable dt = _ProjectClass.InsertTaskTier(ProjectID, Convert.ToInt32(tier.UserId), tier.TierLevel);
            }

            Session[TierKey] = null;
        }

        /// <summary>
        /// One tier row: UserId holds the selected value of the row's user list, and TierLevel
        /// holds a label such as "Tier 2". Instances live in Session between postbacks.
        /// </summary>
        public class TierData
        {
            public string UserId { get; set; }
            public string TierLevel { get; set; }
        }

        /// <summary>
        /// Each tier row gets its own user query and a "Please Select User " item with value 0 on
        /// top. It then shows the user and "Tier n:" label stored at the same index in the Session
        /// list, which keeps the rows and the list aligned by position.
        /// </summary>
        protected void TierRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DropDownList ddlUser = (DropDownList)e.Item.FindControl("ddlUser");
                Label lblTier = (Label)e.Item.FindControl("lblTier");

                if (ddlUser != null)
                {
                    DataSet ds = _CommonClass.GetUsersDDL();
                    ddlUser.DataSource = ds.Tables[0];
                    ddlUser.DataTextField = "Name";
                    ddlUser.DataValueField = "Id";
                    ddlUser.DataBind();

                    ddlUser.Items.Insert(0, new ListItem("Please Select User ", "0"));

                    List<TierData> tiers = Session[TierKey] as List<TierData>;

                    if (tiers != null && e.Item.ItemIndex < tiers.Count)
                    {
                        ddlUser.SelectedValue = tiers[e.Item.ItemIndex].UserId;

                        lblTier.Text = tiers[e.Item.ItemIndex].TierLevel + ":";
                    }
                }
            }
        }

        /// <summary>
        /// Stores a row's new user choice in the Session list at the row's repeater index, which
        /// the NamingContainer gives. No rebind happens here, so the dropdown keeps its own state.
        /// </summary>
        protected void ddlUserTier_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<TierData> tiers = Session[TierKey] as List<TierData> ?? new List<TierData>();

            DropDownList ddlUserTier = sender as DropDownList;
            RepeaterItem item = ddlUserTier.NamingContainer as RepeaterItem;
            int index = item.ItemIndex;

            if (index < tiers.Count)
            {
                tiers[index].UserId = ddlUserTier.SelectedValue;
                // A row keeps its label, so a user change can't give it a label that another row
                // holds; only a row without one is labelled by its position.
                if (string.IsNullOrEmpty(tiers[index].TierLevel)) tiers[index].TierLevel = string.Format("Tier {0}", index + 1);
            }
            // Written back even when nothing changed, so a missing slot becomes an empty list.
            Session[TierKey] = tiers;
        }

        /// <summary>
        /// Appends a tier and rebuilds every row from Session. A row's user therefore survives only
        /// if ddlUserTier_SelectedIndexChanged has already stored it.
        /// </summary>
        protected void AddTier_Click(object sender, EventArgs e)
        {
            List<TierData> tiers = Session[TierKey] as List<TierData> ?? new List<TierData>();
            // The new tier takes the lowest label not in use: with "Tier 1" and "Tier 2" it is
            // "Tier 3", and after "Tier 1" is removed it is "Tier 1" again. UserId stays null until
            // a user is chosen.
            int next = 1;
            while (tiers.Any(t => t.TierLevel == string.Format("Tier {0}", next))) next++;
            tiers.Add(new TierData { TierLevel = string.Format("Tier {0}", next) });
            Session[TierKey] = tiers;

            BindTierRepeater();
        }

        /// <summary>
        /// Removes a tier only after the database confirms the delete, so the list and the saved
        /// assignments stay in step. The index comes from the button's CommandArgument, which must
        /// match the row's position in the Session list.
        /// </summary>
        protected void RemoveTier_Click(object sender, EventArgs e)
        {
            var button = (Button)sender;
            int index = int.Parse(button.CommandArgument);

            List<TierData> tiers = Session[TierKey] as List<TierData>;

            if (tiers != null && index >= 0 && index < tiers.Count)
            {

                string userId = tiers[index].UserId;
                string tierLevel = tiers[index].TierLevel;

                // Convert.ToInt32 of a null string gives 0, so a tier with no user, or a page
                // without a projectid, sends 0 to the delete.
                int user = Convert.ToInt32(userId);
                int projectid = Convert.ToInt32(Request.QueryString["projectid"]);

                // Call the function to delete the tier assignment
                bool isDeleted = _ProjectClass.DeleteTaskAssignmentTier(projectid, tierLevel, user);

                if (isDeleted)
                {
                    // Remove tier if deletion is successful
                    tiers.RemoveAt(index);
                    // The other rows keep their labels; removing "Tier 2" from three tiers leaves
                    // "Tier 1" and "Tier 3".
                    Session[TierKey] = tiers;
                    BindTierRepeater();
                    return;
                }
                else
                {
                    // Handle failed record deletion
                    string message = "Failed to delete tier assignment.";
                    string scriptMessage = $"toastr.error('{message}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "error", scriptMessage, true);
                }
            }
        }

        /// <summary>
        /// Empties and hides the error area; Page_Load calls it once on the first request.
        /// </summary>
        public void HideErrors()
        {
            DivError.InnerHtml = string.Empty;
            DivError.Visible = false;
        }
    }
}
