/*
 * Backs a client detail page. Two static page methods, which need a signed-in session user, serve
 * client-side script. The first returns a JSON list of client and entity tree nodes read one
 * parent level at a time from a stored procedure. The second returns two HTML fragments for a
 * chosen node id: a contacts table and a Bootstrap accordion of projects. A private method loads
 * clients by role and chooses which panel to show. Failures go to the error log and are replaced
 * by a toast or an alert fragment, so callers still get a response.
 */
using ElreDor.Classes;
using GlobalVars;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ElreDor
{
    public partial class ClientDetail : System.Web.UI.Page
    {
        public List<string> ErrorMessages { get; private set; } = new List<string>();
        FillControls _FillControls = new FillControls();
        ClientClass _ClientClass = new ClientClass();
        EntityClass _EntityClass = new EntityClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        string duplicateMessage = "";
        ProjectClass _ProjectClass = new ProjectClass();
        string projectName = "2025 Tax";
        private const string ContactsSessionKey = "Contacts";
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Admins pass null to fetch every client, and other users pass their own UserId. The
        /// method only ever sets one panel to visible and never hides the other, so the starting
        /// visibility of both panels comes from the markup.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                DataSet dsClient;

                // Admin check
                if (SessionState._User.role == "Admin")
                {
                    dsClient = _ClientClass.GetAllClients(null);
                }
                else
                {
                    dsClient = _ClientClass.GetAllClients(SessionState._User.UserId);
                }

                // Decide visibility based on data availability
                if (dsClient != null && dsClient.Tables.Count > 0 && dsClient.Tables[0] != null && dsClient.Tables[0].Rows.Count > 0)
                {
                    clientDetailBox.Visible = true;
                }
                else
                {
                    NoClientData.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // The exception detail is only logged. The user sees a fixed generic message and
                // never the exception text.
                _ErrorLog.InsertErrorlog(ex);

                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";

                // The final true makes ScriptManager wrap the code in script tags, and the key
                // stops the same toast from being registered twice in one response.
                ScriptManager.RegisterStartupScript(
                    this, this.GetType(),
                    "showErrorMessage",
                    script,
                    true
                );
            }

        }

        #region  Client Tree
        /// <summary>
        /// Returns a JSON array in which each node has id, text, icon, a children flag and a data
        /// object with the client fields. children is a boolean, not a list, so child nodes are
        /// never included here and come from another call that passes a node key as parentNodeKey.
        /// A null parentNodeKey is sent to the procedure as DBNull.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string GetClientEntityTreeJson(
             string parentNodeKey = null,
             bool showAssignedOnly = false)
        {
            var nodes = new List<object>();
            string connStr = DbConfig.GetConnectionString();

            int? userId = null;

            // Without a session user no query runs and the caller gets the serialized empty list,
            // "[]".
            if (SessionState._User == null)
                return new JavaScriptSerializer().Serialize(nodes);

            // The user filter depends only on the flag. With showAssignedOnly false, @UserId is
            // DBNull even for a signed-in user.
            if (showAssignedOnly)
                userId = Convert.ToInt32(SessionState._User.UserId);

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("Zalrevia_GetClientEntityNodes", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ParentNodeKey", (object)parentNodeKey ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@IncludeDeleted", 0); // always false
                    cmd.Parameters.AddWithValue("@ShowAssignedOnly", showAssignedOnly);
                    cmd.Parameters.AddWithValue("@UserId", (object)userId ?? DBNull.Value);

                    using (var reader = cmd.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            // Columns are read by name, so each one must be in the result set or
                            // the indexer throws. A DBNull value turns into an empty string
                            // through ToString. A NodeType of "Client" gets the user icon and
                            // every other value gets the building icon. The (int) cast unboxes, so
                            // HasChildren must come back as a non-null int; a bit or NULL value
                            // throws InvalidCastException.
                            nodes.Add(new
                            {
                                id = reader["id"].ToString(),
                                text = reader["text"].ToString(),
                                icon = reader["NodeType"].ToString() == "Client"
                                            ? "fa fa-user"
                                            : "fa fa-building",
                                children = (int)reader["HasChildren"] == 1,

                                data = new
                                {
                                    clientid = reader["SNumber"].ToString(),
                                    name = reader["Client"].ToString(),
                                    type = reader["Type"].ToString(),
                                    ssn = reader["SSN_ITIN_EIN"].ToString(),
                                    taxyearend = reader["TaxYearEnd"].ToString(),
                                    status = reader["Status"].ToString(),
                                    contact = reader["ContactPerson"].ToString(),
                                    phone = reader["Phone"].ToString(),
                                    email = reader["Email"].ToString(),
                                    difficulty = reader["DifficultyType"].ToString()
                                }
                            });
                        }
                    }
                }
            }

            // Because a string is returned, the page-method layer serializes it again. The caller
            // gets this JSON as a string inside the response wrapper and has to parse it a second
            // time.
            return new JavaScriptSerializer().Serialize(nodes);
        }
        #endregion

        /// <summary>
        /// Both fragments come back together in one page-method response and reach script as an
        /// object with ContactsHtml and ProjectHtml properties.
        /// </summary>
        public class ProjectResponse
        {
            public string ContactsHtml { get; set; }
            public string ProjectHtml { get; set; }
        }

        /// <summary>
        /// The same id drives both the contacts lookup and the project lookup. Each section is
        /// built in its own try block, so a failure in one still returns the other section, with an
        /// alert fragment in place of the failed one.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ProjectResponse GetProjectAccordionHtml(int id)
        {
            // With no session user, both properties are empty strings rather than null.
            if (SessionState._User == null)
                return new ProjectResponse { ContactsHtml = "", ProjectHtml = "" };

            ClientClass cls = new ClientClass();

            StringBuilder sbContacts = new StringBuilder();
            StringBuilder sbProject = new StringBuilder();

            #region Contacts

            try
            {
                DataSet contactsDs = cls.GetContactsById(id);


                // Only the first table is read. If the DataSet is null or has no tables, the
                // exception lands in the catch below before any contacts markup is written.
                DataTable dtContacts = contactsDs.Tables[0];
                sbContacts.Append(@"
    <div class='box-header h3 align-items-center d-flex'>Contacts</div>
    <div class='box-body'><div class='table-responsive '>
        <table class='table theme-tbl  row-border order-column table-hover'>
            <thead>
                <tr>
                    <th>Name</th>
                    <th>Phone</th>
                    <th>Email</th>
                </tr>
            </thead>
            <tbody>
");

                if (dtContacts.Rows.Count == 0)
                {
                    sbContacts.Append(@"
                <tr>
                    <td colspan='5' class='text-center text-muted'>No Contacts Found</td>
                </tr>");
                }
                else
                {
                    foreach (DataRow row in dtContacts.Rows)
                    {
                        // Convert.ToBoolean throws on DBNull, so every contact row needs a
                        // non-null IsPrimary value or the whole contacts section fails. The
                        // primary contact's phone cell is shown green and bold, and all other
                        // phone cells are dark.
                        bool isPrimary = Convert.ToBoolean(row["IsPrimary"]);

                        // Every value is HTML-encoded, and a DBNull field becomes an empty string
                        // through Convert.ToString. The country code goes in a data-cc attribute
                        // beside the PhoneNumberMask class instead of into the cell text.
                        sbContacts.Append(string.Format(@"
                <tr>
                    <td>{0}</td>
                    <td class='PhoneNumberMask {1}'
                        data-cc='{2}'>
                        {3}
                    </td>
                    <td>{4}</td>
                   
                  
                </tr>",
                            HttpUtility.HtmlEncode(Convert.ToString(row["Name"])),
                         
                            isPrimary ? "text-success fw-bold" : "text-dark",
                            HttpUtility.HtmlEncode(Convert.ToString(row["CountryCode"])),
                          
                            HttpUtility.HtmlEncode(Convert.ToString(row["PhoneNumber"])),
                           
                            HttpUtility.HtmlEncode(Convert.ToString(row["Email"]))
                          
                        ));
                    }
                }

                // This closes the tbody, table and both wrapper divs opened in the header, whether
                // or not any rows were written.
                sbContacts.Append(@"
            </tbody>
        </table>
</div>
</div>");


            }
            catch (Exception ex)
            {
                // The alert is added after whatever markup was already written, so an exception
                // partway through the rows leaves those rows ahead of the alert.
                sbContacts.Append("<div class='alert alert-danger'>Failed to load contacts.</div>");
                ErrorLog _ErrorLog = new ErrorLog();
                _ErrorLog.InsertErrorlog(ex);

            }
            #endregion

            #region Project Details (3 Tables: Project, Services, Tiers)

            try
            {
                // A using block on a null DataSet is allowed and simply skips disposal, so the
                // null check below can run inside it.
                using (DataSet projectDs = cls.GetProjectDetailsForClientOrEntity(id))
                {
                    // ✅ No project found
                    if (projectDs == null || projectDs.Tables.Count < 3)
                    {
                        // With fewer than three tables the section shows the "No Projects Found"
                        // card. For example, a DataSet holding only the project and services
                        // tables lands here. With three tables but no project rows, the loop
                        // writes nothing and an empty accordion div is returned.
                        sbProject.Append(@"
<div class='box my-3 p-4 rounded'>
    <div class='box-body text-center p-4'>
        <i class='fa fa-folder-open fa-3x text-dark mb-2'></i><br/>
        <h6 class='text-dark'>No Projects Found</h6>
        <p class='text-dark'>This client or entity has no assigned projects.</p>
    </div>
</div>");
                    }
                    else
                    {
                        // The tables are identified only by position, so the procedure must return
                        // them in the order project, services, tiers.
                        DataTable dtProject = projectDs.Tables[0];    // Project Info
                        DataTable dtServices = projectDs.Tables[1];   // Services
                        DataTable dtTiers = projectDs.Tables[2];      // Tiers

                        // ✅ ACCORDION START
                        sbProject.Append("<div class='accordion' id='ProjectAccordion'>");

                        // idx counts the projects rendered so far. The first project (idx 0) opens
                        // expanded: it gets "show", aria-expanded true and no "collapsed" class.
                        // data-bs-parent makes Bootstrap close the open item when another one
                        // opens.
                        int idx = 0;

                        foreach (DataRow row in dtProject.Rows)
                        {
                            // nc returns HTML-encoded text, so the button label is already
                            // encoded. Only the first word is shown: "Individual Tax Return" gives
                            // "Individual", and a missing name gives "Unknown".
                            string projectName = nc(row["ProjectName"], "Unknown Project");
                            string firstWord = projectName.Contains(" ")
                                                ? projectName.Split(' ')[0]
                                                : projectName;

                            // The position is added to the id so element ids stay unique even when
                            // two rows share a Project_id. For example, id 12 at position 0 gives
                            // "collapse_12_0".
                            string projectId = nc(row["Project_id"], "0");
                            string collapseId = $"collapse_{projectId}_{idx}";

                            // ✅ Filter services and tiers per project
                            DataRow[] services = dtServices.Select("ProjectID = " + projectId);
                            // Both tables are filtered with the same expression, such as
                            // "ProjectID = 12", so each table must have a ProjectID column. Select
                            // returns an empty array when nothing matches, and the branches below
                            // turn that into placeholder text.
                            DataRow[] tiers = dtTiers.Select("ProjectID = " + projectId);

                            // Accordion Header
                            sbProject.Append($@"
<div class='accordion-item'>
    <h2 class='accordion-header'>
        <button class='accordion-button {(idx == 0 ? "" : "collapsed")}'
            type='button'
            data-bs-toggle='collapse'
            data-bs-target='#{collapseId}'
            aria-expanded='{(idx == 0 ? "true" : "false")}'
            aria-controls='{collapseId}'>
            {firstWord}
        </button>
    </h2>

    <div id='{collapseId}'
        class='accordion-collapse collapse {(idx == 0 ? "show" : "")}'
        data-bs-parent='#ProjectAccordion'>
        <div class='accordion-body'>

            <div class='row'>
                <!-- Project Details -->
                <div class='col-12 col-lg-4 my-15'>
                    <div class='box h-full'>
                        <div class='box-header h3'>Project Detail</div>
                        <div class='box-body'>
                            <ul class='pl-0 listing-view'>
                                <li><strong>Project Lead:</strong>
                                    <h4 class='m-0'>{nc(row["ProjectLead"], "N/A")}</h4>
                                </li>
                                <li><strong>Lead Deadline:</strong>
                                    <h4 class='m-0'>{nd(row["LeadDeadline"], "dd-MM-yyyy", "N/A")}</h4>
                                </li>
                                <li><strong>Project Co-Lead:</strong>
                                    <h4 class='m-0'>{nc(row["ProjectCoLead"], "N/A")}</h4>
                                </li>
                                <li><strong>Location:</strong>
                                    <h4 class='m-0'>{nc(row["Location"], "N/A")}</h4>
                                </li>
                            </ul>
                        </div>
                    </div>
                </div>

                <!-- Services -->
                <div class='col-12 col-lg-4 my-15'>
                    <div class='box h-full'>
                        <div class='box-header h3'>Services</div>
                        <div class='box-body'>
                            <ul class='pl-0 listing-view'>");

                            // Each service row becomes one list item showing its TaskCategory,
                            // with "N/A" when the value is blank.
                            if (services.Length == 0)
                            {
                                sbProject.Append("<li class='text-muted'>No services assigned.</li>");
                            }
                            else
                            {
                                foreach (DataRow s in services)
                                {
                                    sbProject.Append($@"
                                <li>
                                    <h4 class='m-0'>{nc(s["TaskCategory"], "N/A")}</h4>
                                </li>");
                                }
                            }

                            // This closes the services list and its column, then opens the tiers
                            // column. The tier-line div is written once, before any tier items, so
                            // all items share a single line.
                            sbProject.Append(@"
                            </ul>
                        </div>
                    </div>
                </div>

                <!-- Tiers -->
                <div class='col-12 col-lg-4 my-15'>
                    <div class='box h-full'>
                        <div class='box-header h3'>Tiers</div>
                        <div class='box-body position-relative'>
                            <div class='tier-line'></div>"); // One continuous line 

                            // TIERS DISPLAY — BEAUTIFUL TIMELINE STYLE

                            if (tiers.Length == 0)
                            {
                                sbProject.Append("<div class='text-muted'>No team assigned for tiers.</div>");
                            }
                            else
                            {
                                // Each tier row renders its TierLevel in the badge and its
                                // TierUserName beside it, and either one falls back to "N/A".
                                foreach (DataRow t in tiers)
                                {
                                    sbProject.Append($@"
                            <div class='tier-item'>
                                <div class='profile-card'>
                                    <div class='profile-img'>
                                        <strong>{nc(t["TierLevel"], "N/A")}</strong>
                                    </div>
                                    <div class='profile-text'>
                                        {nc(t["TierUserName"], "N/A")}
                                    </div>
                                </div>
                            </div>");
                                }
                            }


                            // This closes the tiers column, the row, the accordion body, the
                            // collapse div and the accordion-item opened in the header, so each
                            // project's markup stays balanced.
                            sbProject.Append(@"
                        </div>
                    </div>
                </div>
            </div>

        </div>
    </div>
</div>");

                            // Close accordion item
                            idx++;
                        } // end foreach project

                        // This closes the wrapper opened before the loop. It is written only on
                        // the branch that opened it.
                        sbProject.Append("</div>"); // close #ProjectAccordion
                    }


                } // end using
            }
            catch (Exception ex)
            {
                // As with contacts, the warning comes after any project markup already written
                // before the failure.
                new ErrorLog().InsertErrorlog(ex);
                sbProject.Append("<div class='alert alert-warning'>Projects could not be loaded.</div>");
            }

            #endregion

            #region Helpers

            // Null, DBNull, empty and whitespace-only values all return the fallback, which is not
            // encoded. Any other value is HTML-encoded, so "A&B" becomes "A&amp;B" and "  "
            // becomes "N/A".
            string nc(object value, string fallback = "N/A")
            {
                if (value != DBNull.Value && value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                    return HttpUtility.HtmlEncode(value.ToString());
                return fallback;
            }

            // The value goes through its string form and back with DateTime.TryParse, using the
            // current culture for both steps. Text that does not parse gives the fallback, as
            // DBNull does. The result is not HTML-encoded.
            string nd(object value, string format = "dd-MM-yyyy", string fallback = "N/A")
            {
                if (value == DBNull.Value || value == null)
                    return fallback;

                if (DateTime.TryParse(value.ToString(), out DateTime dt))
                    return dt.ToString(format);

                return fallback;
            }

            #endregion


            // RESPONSE
            return new ProjectResponse
            {
                ContactsHtml = sbContacts.ToString(),
                ProjectHtml = sbProject.ToString()
            };
        }

    }

}
