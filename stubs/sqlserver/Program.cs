// SQL Server stand-in (not SQL Server): the program. Listens on 127.0.0.1:1433 (STANDIN_PORT), speaks TDS
// (Tds*.cs) and hands the requests to the engine (Engine*.cs), which runs them on PostgreSQL (ELREDOR_PG),
// creating the databases from the T-SQL files of db/ (ELREDOR_DB_DIR) when they are empty.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

public static class Program
{
    public static int Main()
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PORT"), out var p) ? p : 1433;
        string pg = Env("ELREDOR_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
        string dbDir = Env("ELREDOR_DB_DIR") ?? FindDbDir();

        IEngine engine = EngineFactory.Create(pg, dbDir);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            var thread = new Thread(() => new TdsConnection(client, engine).Run()) { IsBackground = true };
            thread.Start();
        }
    }

    static string? Env(string name)
    {
        string? value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>The db folder at the repository root: the first folder above the program (or the current
    /// directory) that holds both db/ and stubs/.</summary>
    static string FindDbDir()
    {
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "db")) && Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    return Path.Combine(dir.FullName, "db");
            }
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "db");
    }
}
