/*
 * Code-behind for the CheckList page. Its load handler and its add-contact click handler run
 * without doing any work.
 */
using ElreDor.Classes;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Services
{
    public partial class CheckList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnAddContact_Click(object sender, EventArgs e)
        {

        }
    }
}
