/*
 * Registers an HTTP module whose log-request handler does nothing, and holds a connection string
 * that is shared by all code.
 */
using System;
using System.Web;

namespace GlobalVars
{
    public class GlobalVariables : IHttpModule
    {
        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            context.LogRequest += new EventHandler(OnLogRequest);
        }

        public void OnLogRequest(Object source, EventArgs e)
        {
        }
            public static class Globals
            {
            /// <summary>
            /// Read from DbConfig once, when Globals is first used, and then reused for the life of
            /// the application.
            /// </summary>
            public static string conn = ElreDor.Classes.DbConfig.GetConnectionString();
       
        }
    }
}
