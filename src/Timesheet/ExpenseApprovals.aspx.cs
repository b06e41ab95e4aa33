/*
 * Page class for expense approvals; its load handler is empty, so the page runs no server-side
 * logic here.
 */
using ElreDor.Classes;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public partial class ExpenseApprovals : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
