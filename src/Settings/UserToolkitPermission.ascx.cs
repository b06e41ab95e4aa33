/*
 * Page_Load is empty, so this control adds no server-side behaviour of its own.
 */
using System;

namespace ElreDor.Settings
{
    public partial class UserToolkitPermission : System.Web.UI.UserControl
    {
        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {

        
        }

        #endregion
    }
}
