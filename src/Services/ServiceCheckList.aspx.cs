/*
 * Code-behind for the ServiceCheckList page. Its load handler runs on every request but does
 * nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
namespace ElreDor.Services
{
    public partial class ServiceCheckList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
