/*
 * Lets a signed-in user drill down through a client's tree of entities. On first load it reads the
 * client id from the query string, starts the breadcrumb trail with the client, and lists the
 * client's top-level entities. Choosing an entity adds it to the trail and lists its children.
 * Clicking a breadcrumb cuts the trail back to that item, and the client link reloads the page.
 * The trail is read back from ViewState and copied into Session each time it changes. The current
 * client id also lives in ViewState, so postback handlers depend on the first-load setup.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class Entity : System.Web.UI.Page
    {
        private const string ContactsSessionKey = "Contacts";

        protected Repeater BreadcrumbRepeater;
        protected Repeater Repeater1;
        protected Button btnConfirmDelete;
        protected HiddenField hfSelectedID;

        #region Class object
        FillControls _FillControls = new FillControls();
        EntityClass _EntityClass = new EntityClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        #endregion
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing session user or an empty role sends the request to the login page, and
            // passing true ends the response so nothing is bound.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
            }
            else
            {
                // The loader is shown on every request, but it is hidden only inside BindRepeater.
                PageLoaderHelper.ShowPageLoader(this);
                if (!IsPostBack)
                {
                    // A missing clientid converts to 0 and a non-numeric one throws; the value is
                    // kept in ViewState so postbacks reuse it.
                    int clientId = Convert.ToInt32(Request.QueryString["clientid"]);
                    ViewState["CurrentClientID"] = clientId;

                    string clientName = GetClientNameByID(clientId);
                    // The first item's EntityID is the client id, which
                    // BreadcrumbRepeater_ItemCommand compares against to recognise the client
                    // link.
                    List<BreadcrumbItem> breadcrumbTrail = new List<BreadcrumbItem>
                    {
                        new BreadcrumbItem { EntityID = clientId, EntityName = "Client > " + clientName }
                    };
                    ViewState["BreadcrumbTrail"] = breadcrumbTrail;
                    Session["BreadcrumbTrail"] = breadcrumbTrail;
                    BindBreadcrumb();
                    // A null parent asks for the client's top-level entities.
                    BindRepeater(clientId, null);
                }
            }
        }
        private void BindRepeater(int clientId, int? parentId)
        {
            DataSet resultSet = _EntityClass.GetEntities(clientId, parentId);
            // Only the first table of the returned set is bound.
            _FillControls.FillRepeater(Repeater1, resultSet.Tables[0]);
            PageLoaderHelper.HidePageLoader(this);
        }
        protected void EntityRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Select")
            {
                int selectedEntityId = Convert.ToInt32(e.CommandArgument);
                int currentClientId = (int)ViewState["CurrentClientID"];

                // The trail is extended before BindBreadcrumb runs, so the new item appears in the
                // same response.
                AddToBreadcrumbTrail(selectedEntityId);
                BindBreadcrumb();
                BindRepeater(currentClientId, selectedEntityId);
            }
        }
        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {

            string selectedId = hfSelectedID.Value;

            // An empty hidden value means no entity was chosen, so nothing is deleted or rebound.
            if (!string.IsNullOrEmpty(selectedId))
            {

               _EntityClass.SoftDeleteEntityAndChildren(Convert.ToInt32(selectedId), SessionState._User.UserName);

                int clientId = Convert.ToInt32(Request.QueryString["clientid"]);
                List<BreadcrumbItem> breadcrumbTrail = (List<BreadcrumbItem>)ViewState["BreadcrumbTrail"];
                // More than one item means the user is inside an entity, so the last item is the
                // current parent; for example, a trail of client 5, 12 and 30 rebinds the children
                // of 30, while a trail holding only client 5 passes null for the top level.
                BindRepeater(clientId, breadcrumbTrail.Count > 1 ? breadcrumbTrail[breadcrumbTrail.Count - 1].EntityID : (int?)null);
            }
        }
        private void BindBreadcrumb()
        {
            // Reads whatever trail the caller last stored, so callers update ViewState before
            // calling this.
            List<BreadcrumbItem> breadcrumbTrail = (List<BreadcrumbItem>)ViewState["BreadcrumbTrail"];
            BreadcrumbRepeater.DataSource = breadcrumbTrail;
            BreadcrumbRepeater.DataBind();
        }
        private void AddToBreadcrumbTrail(int entityId)
        {
            List<BreadcrumbItem> breadcrumbTrail = (List<BreadcrumbItem>)ViewState["BreadcrumbTrail"];
            // An unknown id still adds an item, with an empty name.
            string entityName = GetEntityNameById(entityId);
            breadcrumbTrail.Add(new BreadcrumbItem { EntityID = entityId, EntityName = entityName });
            ViewState["BreadcrumbTrail"] = breadcrumbTrail;
            Session["BreadcrumbTrail"] = breadcrumbTrail;
        }
        protected void BreadcrumbRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Navigate")
            {
                int entityId = Convert.ToInt32(e.CommandArgument);
                int currentClientId = (int)ViewState["CurrentClientID"];

                // If the entityId is the same as currentClientId, then we are on the client breadcrumb link
                if (entityId == currentClientId)
                {
                    // Clicked on client breadcrumb link
                    Response.Redirect(string.Format("Entity.aspx?clientid={0}", currentClientId));
                }
                else
                {
                    // Clicked on entity breadcrumb link
                    UpdateBreadcrumbTrail(entityId);
                    BindBreadcrumb();
                    // The list is rebound with the clicked entity as parent, matching the last
                    // item of the truncated trail.
                    BindRepeater(currentClientId, entityId);
                }
            }
        }
        private string GetClientNameByID(int ClientID)
        {

            string result = "";
            DataSet resultSet = _EntityClass.GetClientNameByID(ClientID);

            // A null set or an empty first table yields an empty string instead of throwing.
            if (resultSet != null && resultSet.Tables[0].Rows.Count > 0)
            {
                result = resultSet.Tables[0].Rows[0]["EntityName"].ToString();
                return result;
            }
            else
            {
                return result;
            }
        }
        private string GetEntityNameById(int entityId)
        {

            string result = "";
            DataSet resultSet = _EntityClass.GetEntityNameByID(entityId);

            if (resultSet != null && resultSet.Tables[0].Rows.Count > 0)
            {
                result = resultSet.Tables[0].Rows[0]["EntityName"].ToString();
                return result;
            }
            else
            {
                return result;
            }
        }
        private void UpdateBreadcrumbTrail(int entityId)
        {
            List<BreadcrumbItem> breadcrumbTrail = (List<BreadcrumbItem>)ViewState["BreadcrumbTrail"];
            // FindIndex returns the first match; for a trail of 5, 12, 30 and 41, clicking 30
            // gives index 2 and keeps 5, 12 and 30. An id that is not in the trail leaves it
            // unchanged.
            int index = breadcrumbTrail.FindIndex(item => item.EntityID == entityId);

            if (index != -1)
            {
                breadcrumbTrail = breadcrumbTrail.GetRange(0, index + 1);
                ViewState["BreadcrumbTrail"] = breadcrumbTrail;
                Session["BreadcrumbTrail"] = breadcrumbTrail;
            }
        }
    }
    /// <summary>
    /// Marked serializable so lists of it can be stored in ViewState and Session.
    /// </summary>
    [Serializable]
    public class BreadcrumbItem
    {
        public int EntityID { get; set; }
        public string EntityName { get; set; }
    }
}
