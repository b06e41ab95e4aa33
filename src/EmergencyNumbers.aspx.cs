/*
 * Code-behind for a page whose Page_Load handler is empty and adds no server-side logic.
 */
using System;
using System.Web.UI;

namespace ElreDor
{
    public partial class EmergencyNumbers : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
