/*
 * Resolves the database connection string from application configuration once and caches it for
 * every caller. A non-blank local entry wins; otherwise the "Environment" app setting, defaulting
 * to Live, chooses between the UAT and live entries, and a missing or blank entry throws.
 */
using System;
using System.Configuration;

namespace ElreDor.Classes
{
    public static class DbConfig
    {
        /// <summary>
        /// ExecutionAndPublication lets only one thread run the resolver, and Lazy also caches an
        /// exception thrown by it, so a config error is rethrown on every later call.
        /// </summary>
        private static readonly Lazy<string> _connectionString = new Lazy<string>(ResolveConnectionString, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        public static string GetConnectionString()
        {
            return _connectionString.Value;
        }

        private static string ResolveConnectionString()
        {
            var envConn = ConfigurationManager.ConnectionStrings["QuavaRel_local"];
            if (envConn != null && !string.IsNullOrWhiteSpace(envConn.ConnectionString))
                return envConn.ConnectionString;

            string env = ConfigurationManager.AppSettings["Environment"] ?? "Live";
            // Any value other than UAT, in any case, uses the live key; for example "Test" gives
            // the live entry.
            string key = env.Equals("UAT", StringComparison.OrdinalIgnoreCase)
                ? "QuavaRel_UAT"
                : "QuavaRel";

            var conn = ConfigurationManager.ConnectionStrings[key];
            if (conn != null && !string.IsNullOrWhiteSpace(conn.ConnectionString))
                return conn.ConnectionString;

            throw new InvalidOperationException(
                $"Connection string '{key}' not found for environment '{env}'. " +
                $"Add it in IIS Manager under Connection Strings, and set 'Environment' key in appSettings to 'UAT' or 'Live'.");
        }
    }
}
