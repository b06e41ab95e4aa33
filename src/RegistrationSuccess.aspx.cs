/*
 * Serves the page shown after a registration. Page_Load has no logic, so each request only renders
 * the page markup. Each page instance builds its own helper objects, and the connection string is
 * read once per application domain by a static initializer.
 */
using ElreDor.Classes;
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;


namespace ElreDor
{
    public class RegistrationSuccess : System.Web.UI.Page
    {

        private readonly Classes.FillControls _FillControls = new Classes.FillControls();
        private readonly Classes.UserClass _UserClass = new Classes.UserClass();
        private readonly Classes.ErrorLog _ErrorLog = new Classes.ErrorLog();
        private readonly Classes.Common _CommonClass = new Classes.Common();

        private static string connectionString = DbConfig.GetConnectionString();

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
             
    }
}
