/*
 * Renders the quick-links list. The first load binds the stored links to a repeater, and each item
 * becomes an anchor, an optional icon and a display name. The signed-in user's email is
 * substituted into link templates.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor
{
    public class quicklinks : System.Web.UI.Page
    {
        protected Repeater rptQuickLinks;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Bound only on the first load; postbacks rely on view state.
                rptQuickLinks.DataSource = new QuickLinkStore().GetQuickLinks();
                rptQuickLinks.DataBind();
            }
        }

        protected void rptQuickLinks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;

            // The data items are row views, so each link row must supply the LinkURL,
            // OpenInNewTab, LinkName, IconPath and IconStyle columns read below.
            DataRowView item = (DataRowView)e.Item.DataItem;
            HtmlAnchor anchor = (HtmlAnchor)e.Item.FindControl("lnkQuickLink");
            HtmlImage imageControl = (HtmlImage)e.Item.FindControl("imgIcon");
            HtmlGenericControl logoDiv = (HtmlGenericControl)e.Item.FindControl("divLogo");
            Literal nameLiteral = (Literal)e.Item.FindControl("litLinkName");

            string linkUrl = Convert.ToString(item["LinkURL"])
                .Replace("{UserEmail}", HttpUtility.UrlEncode(SessionState._User?.Email ?? string.Empty));
            // Only absolute http or https URLs are kept; a relative path or any other scheme
            // renders as #.
            anchor.HRef = Uri.TryCreate(linkUrl, UriKind.Absolute, out Uri linkUri)
                && (linkUri.Scheme == Uri.UriSchemeHttps || linkUri.Scheme == Uri.UriSchemeHttp)
                    ? linkUrl
                    : "#";
            anchor.Target = Convert.ToBoolean(item["OpenInNewTab"]) ? "_blank" : "_self";
            if (anchor.Target == "_blank")
            {
                // Keeps the opened tab from reaching this page through window.opener and from
                // receiving the referrer.
                anchor.Attributes["rel"] = "noopener noreferrer";
            }
            // Encode mode HTML-encodes the name, so markup inside LinkName shows as text.
            nameLiteral.Mode = LiteralMode.Encode;
            nameLiteral.Text = Convert.ToString(item["LinkName"]);

            string iconPath = Convert.ToString(item["IconPath"]);
            // An empty or whitespace path hides the image; the alt text is still set below.
            imageControl.Visible = !string.IsNullOrWhiteSpace(iconPath);
            if (imageControl.Visible)
            {
                imageControl.Src = ResolveUrl(iconPath);
            }
            imageControl.Alt = nameLiteral.Text;

            // Unrecognised styles leave the image and logo classes unchanged.
            switch (Convert.ToString(item["IconStyle"]))
            {
                case "WhiteBackground":
                    imageControl.Attributes["class"] = "img-fluid bg-white";
                    break;
                case "CenteredAutoHeight":
                    logoDiv.Attributes["class"] = "cLogo p-15 d-flex justify-content-center align-items-center";
                    logoDiv.Attributes["style"] = "height:130px";
                    imageControl.Attributes["class"] = "img-fluid h-auto";
                    break;
            }
        }
    }
}
