// SQL Server stand-in (not SQL Server): creates the T-SQL engine. Each logical database ("ElreDor",
// "Toolkit") is a PostgreSQL database; when it holds no tables yet, the T-SQL files of db/ (or db/toolkit/)
// are run in name order, batches separated by GO lines. Drop the PostgreSQL database to load it again.
using System.Collections.Concurrent;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// Builds an engine that maps each logical database to a PostgreSQL database, creating it through
/// the postgres admin database when absent, running the support script on every start and loading
/// the T-SQL files only when no user table exists; sessions then run batches against that
/// database's cached parses and catalog.
/// </summary>
public static class EngineFactory
{
    public static IEngine Create(string pgConnectionString, string dbDir) => new Engine(pgConnectionString, dbDir);
}

/// <summary>One logical database: its PostgreSQL connections, catalog and caches.</summary>
sealed class DbState
{
    public readonly NpgsqlDataSource DataSource;
    public readonly Catalog Catalog;
    public readonly ConcurrentDictionary<TSqlFragment, PgStatement> Translations = new(ReferenceEqualityComparer.Instance);
    public readonly ConcurrentDictionary<TSqlFragment, PgStatement> Expressions = new(ReferenceEqualityComparer.Instance);
    readonly ConcurrentDictionary<string, TSqlScript> scripts = new();

    public DbState(NpgsqlDataSource ds, string name) { DataSource = ds; Catalog = new Catalog(name); }

    /// <summary>Parses a batch (cached by key); a syntax error becomes the error SQL Server would report.</summary>
    public TSqlScript ParseCached(string key, string sql)
    {
        if (scripts.TryGetValue(key, out var s)) return s;
        var frag = Catalog.Parse(sql, out var errs);
        if (errs.Count > 0)
        {
            var e = errs[0];
            // Every parse error is reported as error 102 with severity 15, whereas SQL Server uses
            // other numbers for some syntax errors, such as 156 near a keyword.
            throw new TSqlError(102, e.Message.StartsWith("Incorrect syntax") ? e.Message : $"Incorrect syntax near line {e.Line}: {e.Message}", 15) { Line = e.Line };
        }
        s = (TSqlScript)frag;
        if (scripts.Count > 20000) scripts.Clear();
        scripts[key] = s;
        return s;
    }
}

sealed class Engine : IEngine
{
    readonly Dictionary<string, DbState> dbs = new(StringComparer.OrdinalIgnoreCase);

    public Engine(string pgConnectionString, string dbDir)
    {
        Setup("ElreDor", "elredor", pgConnectionString, dbDir);
        Setup("Toolkit", "toolkit", pgConnectionString, Path.Combine(dbDir, "toolkit"));
    }

    void Setup(string logical, string pgName, string cs, string dir)
    {
        var b = new NpgsqlConnectionStringBuilder(cs);
        var admin = new NpgsqlConnectionStringBuilder(cs) { Database = "postgres", Pooling = false };
        using (var c = new NpgsqlConnection(admin.ConnectionString))
        {
            c.Open();
            using var chk = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = $1", c);
            chk.Parameters.Add(new NpgsqlParameter { Value = pgName });
            if (chk.ExecuteScalar() == null)
            {
                using var cr = new NpgsqlCommand("CREATE DATABASE " + pgName + " ENCODING 'UTF8' TEMPLATE template0", c);
                cr.ExecuteNonQuery();
            }
        }
        b.Database = pgName;
        b.IncludeErrorDetail = true;
        if (string.IsNullOrEmpty(b.Timezone))
        {
            var tz = TimeZoneInfo.Local.Id;
            b.Timezone = string.IsNullOrEmpty(tz) || tz == "Local" ? "UTC" : tz;
        }
        using (var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(b.ConnectionString) { Pooling = false }.ConnectionString))
        {
            c.Open();
            using var cmd = new NpgsqlCommand(EngineSupport.Script, c);
            cmd.ExecuteNonQuery();
        }
        var ds = NpgsqlDataSource.Create(b.ConnectionString);
        var state = new DbState(ds, logical);
        bool empty;
        using (var c = ds.OpenConnection())
        {
            using (var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_class WHERE relnamespace = 'public'::regnamespace AND relkind = 'r' AND relname NOT LIKE '\\_\\_standin%'", c))
                empty = Convert.ToInt64(cmd.ExecuteScalar()) == 0;
            state.Catalog.Load(c);
        }
        dbs[logical] = state;
        if (empty && Directory.Exists(dir)) Load(state, dir);
    }

    void Load(DbState state, string dir)
    {
        var files = Directory.GetFiles(dir, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToList();
        using var s = new Session(this, state, loading: true);
        int errors = 0;
        foreach (var file in files)
        {
            var text = File.ReadAllText(file);
            foreach (var (batch, line) in SplitBatches(text))
            {
                if (batch.Trim().Length == 0) continue;
                var res = s.ExecuteBatch(batch);
                foreach (var e in res.OfType<ErrorResult>())
                {
                    errors++;
                    Console.Error.WriteLine($"standin: {Path.GetFileName(file)} batch at line {line}: {e.Message}");
                }
            }
        }
        s.FixAllIdentities();
        Console.Error.WriteLine($"standin: loaded {files.Count} file(s) into {state.Catalog.Database} with {errors} error(s)");
    }

    public static IEnumerable<(string Batch, int Line)> SplitBatches(string text)
    {
        var sb = new System.Text.StringBuilder();
        int start = 1, n = 0;
        foreach (var raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            n++;
            if (System.Text.RegularExpressions.Regex.IsMatch(raw, @"^\s*GO\s*(--.*)?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                yield return (sb.ToString(), start);
                sb.Clear();
                start = n + 1;
                continue;
            }
            sb.Append(raw).Append('\n');
        }
        if (sb.Length > 0) yield return (sb.ToString(), start);
    }

    public ISession Open(string database)
    {
        // An unknown or null database name falls back to ElreDor, whereas SQL Server refuses to
        // open a database it does not have.
        if (!dbs.TryGetValue(database ?? "", out var state)) state = dbs["ElreDor"];
        return new Session(this, state);
    }
}
