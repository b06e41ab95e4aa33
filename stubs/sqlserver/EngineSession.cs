// SQL Server stand-in (not SQL Server): one client session of the T-SQL engine. Interprets batches and
// stored procedures (control flow, variables, transactions, errors) and runs each query or data
// statement on PostgreSQL through its own connection, with the variables as parameters.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Interprets T-SQL for one client session and runs each query or data statement on PostgreSQL.
/// ExecuteSql, ExecuteBatch and ExecuteProcedure either parse the text or look up the procedure,
/// then bind the parameters into a Frame of variables and walk the statements. Translate turns each
/// statement into PostgreSQL SQL, which runs on the session's own connection with the variables
/// sent as positional parameters. A Frame holds one scope's state: variables, temporary tables, the
/// current error, cursors and savepoints. Nested EXEC and sp_executesql each get a fresh Frame, and
/// EndFrame drops its tables. While a PostgreSQL transaction is open, Run wraps each statement in a
/// savepoint, and MapPg turns PostgreSQL errors into SQL Server error numbers; tranCount imitates
/// nesting over one PostgreSQL transaction.
/// </summary>
sealed class Var
{
    public ColumnType Type = new();
    public object? Value;
    public string? PgTable; // a table variable's temporary table
    public List<(string Name, ColumnType Type)>? Columns; // a table variable's columns
    /// <summary>A client's parameter of a text command: its declared type may not fit its use.</summary>
    public bool Loose;
}

sealed class Frame
{
    public readonly Dictionary<string, Var> Vars = new();
    public readonly List<string> Temps = new();
    public string Proc = "";
    public bool NoCount;
    public TSqlError? Error;
    public int Return;
    public bool DropTemps;
    public object? ScopeIdentity;
    public Dictionary<string, Cursor>? Cursors;
    public int? LastFetch;
    public readonly HashSet<string> Savepoints = new();
    public readonly List<string> Borrowed = new();
}

sealed class Cursor
{
    public SelectStatement Query = null!;
    public List<object?[]>? Rows;
    public int Pos;
}

enum Flow { Normal, Break, Continue, Return }

sealed partial class Session : ISession
{
    readonly Engine engine;
    readonly DbState db;
    readonly Catalog cat;
    readonly NpgsqlConnection conn;
    List<Result> results = new();
    int tranCount;
    bool pgTx;
    bool sessionNoCount;
    long rowCount;
    object? identity;
    bool loading;
    static int tableVarSeq;

    public Session(Engine engine, DbState db, bool loading = false)
    {
        this.engine = engine; this.db = db; cat = db.Catalog; this.loading = loading;
        conn = db.DataSource.OpenConnection();
    }

    public void Dispose()
    {
        try { conn.Dispose(); } catch { }
    }

    public bool InTransaction => tranCount > 0;

    // ---------------------------------------------------------------- ISession

    public List<Result> ExecuteBatch(string sql) => ExecuteSql(sql, Array.Empty<Parameter>(), true);

    public List<Result> ExecuteSql(string sql, IReadOnlyList<Parameter> parameters) => ExecuteSql(sql, parameters, false);

    List<Result> ExecuteSql(string sql, IReadOnlyList<Parameter> parameters, bool plainBatch)
    {
        results = new List<Result>();
        var f = new Frame { NoCount = sessionNoCount, DropTemps = !plainBatch };
        try
        {
            foreach (var p in parameters) BindParam(f, p.Name, p.Type, p.Value, p);
            var script = db.ParseCached(sql + "\u0000" + string.Join(",", parameters.Select(p => p.Name.Trim().ToLowerInvariant() + ":" + p.Type.Kind)), sql);
            foreach (var batch in script.Batches)
            {
                var flow = ExecList(batch.Statements, f, sql);
                if (flow == Flow.Return) break;
            }
            if (plainBatch) sessionNoCount = f.NoCount;
        }
        catch (TSqlError e) { results.Add(ToError(e, f)); }
        catch (Exception e) { results.Add(new ErrorResult { Number = 50000, Message = "stand-in: " + e.Message }); }
        finally { EndFrame(f); }
        LogErrors(sql);
        return results;
    }

    public List<Result> ExecuteProcedure(string name, IReadOnlyList<Parameter> parameters)
    {
        results = new List<Result>();
        var key = Catalog.Key(Catalog.BaseName(name));
        var semi = key.IndexOf(';');
        if (semi >= 0) key = key.Substring(0, semi);
        // The second argument, the parameter declarations, is skipped, and the remaining values
        // keep the types the client sent. SQL Server instead converts each value to the type that
        // declaration string gives it.
        if (key == "sp_executesql" && parameters.Count > 0)
            return ExecuteSql(EngineTypes.ToText(parameters[0].Value ?? ""), parameters.Skip(2).ToList(), false);
        if (!cat.Procs.TryGetValue(key, out var proc))
        {
            results.Add(new ErrorResult { Number = 2812, Message = $"Could not find stored procedure '{name}'.", Severity = 16, State = 62 });
            return results;
        }
        var f = new Frame { Proc = proc.Name, NoCount = sessionNoCount, DropTemps = true };
        try
        {
            var args = new List<(string? Name, object? Value, ColumnType Type, Parameter? P)>();
            foreach (var p in parameters) args.Add((string.IsNullOrWhiteSpace(p.Name) ? null : p.Name, p.Value, p.Type, p));
            var rc = RunProc(proc, f, args, out var outs);
            foreach (var p in parameters)
            {
                if (!p.IsOutput) continue;
                var pn = Catalog.Key(p.Name);
                if (!pn.StartsWith("@")) pn = "@" + pn;
                object? v = outs.TryGetValue(pn, out var ov) ? ov.Value : p.Value;
                var t = outs.TryGetValue(pn, out var ov2) ? ov2.Type : p.Type;
                results.Add(new OutputParam { Name = p.Name, Type = p.Type.Kind == SqlKind.Table ? t : p.Type, Value = v == null ? null : EngineTypes.Convert(v, p.Type.Kind == SqlKind.Table ? t : p.Type) });
            }
            results.Add(new ReturnStatus { Value = rc });
        }
        catch (TSqlError e) { results.Add(ToError(e, f)); }
        catch (Exception e) { results.Add(new ErrorResult { Number = 50000, Message = "stand-in: " + e.Message, Procedure = proc.Name }); }
        LogErrors("EXEC " + proc.Name);
        return results;
    }

    public void BeginTransaction() => BeginTran();

    public void Commit()
    {
        if (tranCount == 0) return;
        tranCount = 1;
        CommitTran();
    }

    public void Rollback()
    {
        if (tranCount == 0 && !pgTx) return;
        RollbackTran();
    }

    public void Reset()
    {
        try
        {
            if (pgTx) Pg("ROLLBACK");
        }
        catch { }
        pgTx = false; tranCount = 0; sessionNoCount = false;
        try { Pg("DISCARD TEMP"); } catch { }
    }

    // ---------------------------------------------------------------- errors

    /// <summary>Errors sent to a client go to the log too (not while loading db/: that reports its own).</summary>
    void LogErrors(string what)
    {
        if (loading) return;
        foreach (var e in results.OfType<ErrorResult>())
        {
            var w = System.Text.RegularExpressions.Regex.Replace(what, @"\s+", " ").Trim();
            Console.Error.WriteLine($"standin: error {e.Number} {(e.Procedure.Length > 0 ? "in " + e.Procedure + " " : "")}line {e.Line}: {e.Message} -- {(w.Length > 300 ? w.Substring(0, 300) + "..." : w)}");
        }
    }

    ErrorResult ToError(TSqlError e, Frame f) => new()
    {
        Number = e.Number,
        Message = e.Message,
        Severity = e.Severity,
        State = e.State,
        Procedure = e.Procedure ?? f.Proc,
        Line = e.Line,
    };

    TSqlError MapPg(PostgresException e, PgStatement? p)
    {
        var verb = p?.Verb ?? "INSERT";
        var table = p?.TargetTable ?? e.TableName ?? "";
        if (cat.Tables.TryGetValue(table.ToLowerInvariant(), out var ti)) table = ti.Name;
        else if (e.TableName != null && cat.Tables.TryGetValue(e.TableName, out var ti2)) table = ti2.Name;
        var dbn = cat.Database;
        switch (e.SqlState)
        {
            case "23514":
                {
                    var (_, col, _) = ConstraintInfo(e.ConstraintName);
                    var colPart = col != null ? $", column '{col}'" : "";
                    return new TSqlError(547, $"The {verb} statement conflicted with the CHECK constraint \"{e.ConstraintName}\". The conflict occurred in database \"{dbn}\", table \"dbo.{table}\"{colPart}.");
                }
            case "23505":
                {
                    var key = "";
                    var m = System.Text.RegularExpressions.Regex.Match(e.Detail ?? "", @"=\((.*)\) already exists");
                    if (m.Success) key = $" The duplicate key value is ({m.Groups[1].Value}).";
                    var cn = e.ConstraintName ?? "";
                    var (kind, _, _) = ConstraintInfo(cn);
                    if (kind == "p")
                        return new TSqlError(2627, $"Violation of PRIMARY KEY constraint '{cn}'. Cannot insert duplicate key in object 'dbo.{table}'.{key}", 14);
                    if (kind == null)
                        return new TSqlError(2601, $"Cannot insert duplicate key row in object 'dbo.{table}' with unique index '{cn}'.{key}", 14);
                    return new TSqlError(2627, $"Violation of UNIQUE KEY constraint '{cn}'. Cannot insert duplicate key in object 'dbo.{table}'.{key}", 14);
                }
            case "23503":
                {
                    var cn = e.ConstraintName ?? "";
                    if (verb == "DELETE" || (e.Detail ?? "").Contains("is still referenced"))
                    {
                        var other = e.TableName ?? "";
                        if (cat.Tables.TryGetValue(other, out var ot)) other = ot.Name;
                        return new TSqlError(547, $"The {verb} statement conflicted with the REFERENCE constraint \"{cn}\". The conflict occurred in database \"{dbn}\", table \"dbo.{other}\".");
                    }
                    var (_, col, refTable) = ConstraintInfo(cn);
                    var colPart = col != null ? $", column '{col}'" : "";
                    return new TSqlError(547, $"The {verb} statement conflicted with the FOREIGN KEY constraint \"{cn}\". The conflict occurred in database \"{dbn}\", table \"dbo.{refTable}\"{colPart}.");
                }
            case "23502":
                {
                    var col = e.ColumnName ?? "";
                    if (cat.CaseMap.TryGetValue(col, out var cs)) col = cs;
                    var v = verb == "UPDATE" ? "UPDATE" : "INSERT";
                    return new TSqlError(515, $"Cannot insert the value NULL into column '{col}', table '{dbn}.dbo.{table}'; column does not allow nulls. {v} fails.");
                }
            case "22012": return new TSqlError(8134, "Divide by zero error encountered.");
            case "22P02":
            case "22007":
            case "22008":
                return new TSqlError(245, "Conversion failed: " + e.MessageText);
            case "22001": return new TSqlError(8152, "String or binary data would be truncated.");
            case "42P01":
                {
                    var m = System.Text.RegularExpressions.Regex.Match(e.MessageText, "relation \"(.*)\" does not exist");
                    var n = m.Success ? m.Groups[1].Value : e.MessageText;
                    return new TSqlError(208, $"Invalid object name '{n}'.");
                }
            case "42703":
                {
                    var m = System.Text.RegularExpressions.Regex.Match(e.MessageText, "column \"?(.+?)\"?( of relation .*)? does not exist");
                    var n = m.Success ? m.Groups[1].Value : e.MessageText;
                    if (n.Contains('.')) n = n.Substring(n.LastIndexOf('.') + 1);
                    return new TSqlError(207, $"Invalid column name '{n}'.");
                }
        }
        return new TSqlError(50000, "stand-in (PostgreSQL " + e.SqlState + "): " + e.MessageText + (p != null ? " [" + p.Sql + "]" : ""));
    }

    /// <summary>A constraint's kind (p, u, c, f; null for a unique index), its single column (declared case) and the referenced table.</summary>
    (string? Kind, string? Column, string? RefTable) ConstraintInfo(string? name)
    {
        if (name == null) return (null, null, null);
        try
        {
            using var cmd = new NpgsqlCommand(@"SELECT c.contype::text,
  (SELECT a.attname::text FROM pg_attribute a WHERE a.attrelid = CASE WHEN c.contype = 'f' THEN c.confrelid ELSE c.conrelid END
     AND a.attnum = CASE WHEN c.contype = 'f' THEN c.confkey[1] ELSE c.conkey[1] END AND cardinality(c.conkey) = 1),
  c.confrelid::regclass::text
FROM pg_constraint c WHERE c.conname = $1 LIMIT 1", conn);
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Text, Value = name });
            using var r = cmd.ExecuteReader();
            if (!r.Read()) return (null, null, null);
            var kind = r.GetString(0);
            string? col = r.IsDBNull(1) ? null : r.GetString(1);
            if (col != null && cat.CaseMap.TryGetValue(col, out var cs)) col = cs;
            string? rt = r.IsDBNull(2) ? null : r.GetString(2).Trim('"');
            if (rt != null && cat.Tables.TryGetValue(rt, out var ti)) rt = ti.Name;
            return (kind, col, rt);
        }
        catch (Exception) { return (null, null, null); }
    }

    // ---------------------------------------------------------------- frames and variables

    void EndFrame(Frame f)
    {
        var drops = new List<string>();
        foreach (var v in f.Vars.Values) if (v.PgTable != null) drops.Add(v.PgTable);
        if (f.DropTemps) drops.AddRange(f.Temps);
        if (drops.Count == 0) return;
        try { Pg("DROP TABLE IF EXISTS " + string.Join(", ", drops.Select(Gen.Q))); }
        catch { }
    }

    void BindParam(Frame f, string name, ColumnType t, object? value, Parameter? p)
    {
        var n = Catalog.Key(name);
        if (!n.StartsWith("@")) n = "@" + n;
        if (p?.TableRows != null || t.Kind == SqlKind.Table)
        {
            var tv = CreateTableVar(f, n, p?.TableTypeName, p?.TableColumns);
            if (p?.TableRows != null) FillTable(tv.PgTable!, p.TableColumns ?? new List<Column>(), p.TableRows, p.TableTypeName);
            return;
        }
        f.Vars[n] = new Var { Type = t, Value = EngineTypes.Convert(value, t), Loose = true };
    }

    Var CreateTableVar(Frame f, string name, string? typeName, List<Column>? cols)
    {
        string ddl;
        var pgName = "tv_" + Interlocked.Increment(ref tableVarSeq) + "_" + name.TrimStart('@').ToLowerInvariant();
        List<(string Name, ColumnType Type)>? tcols = null;
        if (typeName != null && cat.TableTypes.TryGetValue(Catalog.Key(Catalog.BaseName(typeName)), out tcols))
            ddl = string.Join(", ", tcols.Select(c => Gen.Q(c.Name) + " " + EngineTypes.PgType(c.Type)));
        else if (cols != null)
            ddl = string.Join(", ", cols.Select(c => Gen.Q(c.Name) + " " + EngineTypes.PgType(c.Type)));
        else throw new TSqlError(2715, $"Column, parameter, or variable {name}: Cannot find data type {typeName}.");
        Pg("CREATE TEMP TABLE " + Gen.Q(pgName) + " (" + ddl + ")");
        var v = new Var { Type = EngineTypes.Make(SqlKind.Table), PgTable = pgName, Columns = tcols ?? cols?.Select(c => (c.Name, c.Type)).ToList() };
        f.Vars[name] = v;
        return v;
    }

    void FillTable(string pgTable, List<Column> cols, List<object?[]> rows, string? typeName)
    {
        if (rows.Count == 0) return;
        List<(string Name, ColumnType Type)> target;
        if (typeName != null && cat.TableTypes.TryGetValue(Catalog.Key(Catalog.BaseName(typeName)), out var tcols)) target = tcols;
        else target = cols.Select(c => (c.Name, c.Type)).ToList();
        int n = Math.Min(target.Count, rows[0].Length);
        using var writer = conn.BeginBinaryImport("COPY " + Gen.Q(pgTable) + " (" + string.Join(", ", target.Take(n).Select(c => Gen.Q(c.Name))) + ") FROM STDIN (FORMAT BINARY)");
        foreach (var r in rows)
        {
            writer.StartRow();
            for (int i = 0; i < n; i++)
            {
                var v = EngineTypes.Convert(r[i], target[i].Type);
                if (v == null) writer.WriteNull();
                else writer.Write(EngineTypes.ToPg(v, target[i].Type), EngineTypes.DbType(target[i].Type));
            }
        }
        writer.Complete();
    }

    ColumnType? VarType(Frame f, string name)
    {
        if (f.Vars.TryGetValue(name, out var v)) return v.Type;
        return name switch
        {
            "@@rowcount" or "@@error" or "@@trancount" or "@@fetch_status" => EngineTypes.Make(SqlKind.Int),
            "@@identity" or "@@scope_identity" => EngineTypes.Make(SqlKind.Decimal, 0, 38, 0),
            "@@error_message" or "@@error_procedure" => EngineTypes.Make(SqlKind.NVarChar, 4000),
            "@@error_number" or "@@error_severity" or "@@error_state" or "@@error_line" => EngineTypes.Make(SqlKind.Int),
            _ => null,
        };
    }

    (object? Value, ColumnType Type) GetVar(Frame f, string name)
    {
        if (f.Vars.TryGetValue(name, out var v)) return (v.Value, v.Type);
        var t = VarType(f, name) ?? throw new TSqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
        // @@error is always 0 here. In SQL Server it is the number of the error raised by the
        // previous statement, and 0 only after a success.
        object? val = name switch
        {
            "@@rowcount" => (int)rowCount,
            "@@error" => 0,
            "@@trancount" => tranCount,
            "@@fetch_status" => f.Cursors?.Values.Select(c => (object)(c.Rows != null && c.Pos <= c.Rows.Count ? 0 : -1)).FirstOrDefault() ?? -1,
            "@@identity" => identity,
            "@@scope_identity" => f.ScopeIdentity,
            "@@error_message" => f.Error?.Message,
            "@@error_number" => f.Error?.Number,
            "@@error_severity" => f.Error == null ? null : (int)f.Error.Severity,
            "@@error_state" => f.Error == null ? null : (int)f.Error.State,
            "@@error_line" => f.Error?.Line,
            "@@error_procedure" => f.Error?.Procedure,
            _ => null,
        };
        if (name == "@@fetch_status" && f.LastFetch != null) val = f.LastFetch;
        return (val, t);
    }

    void SetVar(Frame f, string name, object? value)
    {
        name = name.ToLowerInvariant();
        if (!f.Vars.TryGetValue(name, out var v)) throw new TSqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
        v.Value = EngineTypes.Convert(value, v.Type);
    }

    // ---------------------------------------------------------------- PostgreSQL

    void Pg(string sql)
    {
        using var cmd = new NpgsqlCommand(sql, conn);
        cmd.ExecuteNonQuery();
    }

    PgStatement Translate(TSqlStatement st, Frame f)
    {
        return db.Translations.GetOrAdd(st, s =>
        {
            try { return new Gen(cat, n => VarType(f, n)) { TableVarColumns = n => f.Vars.TryGetValue(n, out var v) ? v.Columns : null }.Statement((TSqlStatement)s); }
            catch (TranslateError e) { throw new TSqlError(50000, "stand-in: cannot translate: " + e.Message + " in: " + Text(s)); }
        });
    }

    static string Text(TSqlFragment s)
    {
        var toks = s.ScriptTokenStream;
        if (toks == null) return s.GetType().Name;
        var sb = new System.Text.StringBuilder();
        for (int i = s.FirstTokenIndex; i <= s.LastTokenIndex && i < toks.Count; i++) sb.Append(toks[i].Text);
        var t = sb.ToString();
        return t.Length > 400 ? t.Substring(0, 400) + "..." : t;
    }

    NpgsqlCommand Command(PgStatement p, Frame f, bool looseStrings)
    {
        var sql = p.Sql;
        if (p.HasTableVars) sql = ReplaceTableVars(sql, f);
        Dictionary<int, string>? inline = null; // a client's NULL: untyped when sent as a string, else typed as sent
        var ps = new List<NpgsqlParameter>();
        for (int i = 0; i < p.Vars.Count; i++)
        {
            var name = p.Vars[i];
            var (value, type) = GetVar(f, name);
            if (type.Kind == SqlKind.Table) throw new TSqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
            bool loose = f.Vars.TryGetValue(name, out var v) && v.Loose;
            // a client's NULL (sent as nvarchar whatever the column) is written as a plain NULL;
            // strings go untyped on a retry, so PostgreSQL converts them as SQL Server would
            if (value == null && loose) (inline ??= new Dictionary<int, string>())[i + 1] = EngineTypes.IsString(type.Kind) ? "NULL" : "NULL::" + EngineTypes.PgType(type);
            if (value != null && EngineTypes.IsString(type.Kind) && looseStrings)
                ps.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = EngineTypes.ToText(value) });
            else
                ps.Add(new NpgsqlParameter { NpgsqlDbType = EngineTypes.DbType(type), Value = EngineTypes.ToPg(value, type) });
        }
        if (inline != null)
        {
            var map = new int[ps.Count + 1];
            var kept = new List<NpgsqlParameter>();
            for (int i = 1; i <= ps.Count; i++)
                if (!inline.ContainsKey(i)) { kept.Add(ps[i - 1]); map[i] = kept.Count; }
            sql = System.Text.RegularExpressions.Regex.Replace(sql, @"\$(\d+)(?!\d)", m =>
            {
                int n = int.Parse(m.Groups[1].Value);
                return n < map.Length ? (map[n] == 0 ? inline[n] : "$" + map[n]) : m.Value;
            });
            ps = kept;
        }
        var cmd = new NpgsqlCommand(sql, conn);
        foreach (var x in ps) cmd.Parameters.Add(x);
        return cmd;
    }

    static string ReplaceTableVars(string sql, Frame f)
    {
        var sb = new System.Text.StringBuilder();
        int i = 0;
        while (i < sql.Length)
        {
            int a = sql.IndexOf('\u0001', i);
            if (a < 0) { sb.Append(sql, i, sql.Length - i); break; }
            int b = sql.IndexOf('\u0001', a + 1);
            sb.Append(sql, i, a - i);
            var name = sql.Substring(a + 1, b - a - 1);
            if (!f.Vars.TryGetValue(name, out var v) || v.PgTable == null)
                throw new TSqlError(1087, $"Must declare the table variable \"{name}\".", 15);
            sb.Append(Gen.Q(v.PgTable));
            i = b + 1;
        }
        return sb.ToString();
    }

    /// <summary>Runs a statement; inside a transaction a savepoint keeps an error from dooming it.</summary>
    T Run<T>(PgStatement p, Frame f, Func<NpgsqlCommand, T> body)
    {
        bool sp = pgTx;
        bool loose = false;
        while (true)
        {
            try
            {
                if (sp) Pg("SAVEPOINT __standin_sp");
                using var cmd = Command(p, f, loose);
                var r = body(cmd);
                return r;
            }
            catch (PostgresException e)
            {
                if (sp) { try { Pg("ROLLBACK TO SAVEPOINT __standin_sp"); } catch { } }
                if (!loose && e.SqlState is "42883" or "42804" or "42P08" or "42725"
                    && p.Vars.Any(n => GetVar(f, n) is { Value: not null } x && EngineTypes.IsString(x.Type.Kind)))
                {
                    loose = true;
                    continue;
                }
                throw MapPg(e, p);
            }
            catch (NpgsqlException e) when (e.InnerException is not PostgresException)
            {
                throw new TSqlError(50000, "stand-in: " + e.Message);
            }
        }
    }

    ResultSet ReadResult(NpgsqlDataReader r, PgStatement p, bool skipIdentity, out object? lastIdentity)
    {
        lastIdentity = null;
        var rs = new ResultSet();
        int n = r.FieldCount;
        int identCol = -1;
        var kinds = new ColumnType[n];
        var keep = new List<int>();
        for (int i = 0; i < n; i++)
        {
            var name = r.GetName(i);
            if (name == "__identity") { identCol = i; if (skipIdentity) continue; }
            keep.Add(i);
            string outName;
            if (name == "__nn") outName = "";
            else if (p.Aliases.Contains(name)) outName = name;
            else if (p.StarNames != null && p.StarNames.TryGetValue(name, out var sn)) outName = sn;
            else outName = cat.CaseMap.TryGetValue(name, out var cs) ? cs : name;
            var t = PgColumnType(r.GetDataTypeName(i), name);
            kinds[i] = t;
            rs.Columns.Add(new Column { Name = outName, Type = t });
        }
        while (r.Read())
        {
            var row = new object?[keep.Count];
            for (int j = 0; j < keep.Count; j++)
            {
                int i = keep[j];
                row[j] = r.IsDBNull(i) ? null : FromPg(r.GetValue(i), kinds[i]);
            }
            if (identCol >= 0 && !r.IsDBNull(identCol)) lastIdentity = r.GetValue(identCol);
            rs.Rows.Add(row);
        }
        // decimals: a scale that fits every value
        for (int j = 0; j < keep.Count; j++)
        {
            var c = rs.Columns[j];
            if (c.Type.Kind is SqlKind.Decimal && c.Type.Precision == 0)
            {
                int scale = 0;
                foreach (var row in rs.Rows) if (row[j] is decimal d) scale = Math.Max(scale, d.Scale);
                c.Type.Precision = 38; c.Type.Scale = (byte)Math.Min(scale, 20);
            }
            else if (EngineTypes.IsString(c.Type.Kind) && c.Type.Length == 0)
            {
                int len = 1;
                foreach (var row in rs.Rows) if (row[j] is string s) len = Math.Max(len, s.Length);
                c.Type.Length = len > 4000 ? -1 : 4000;
            }
            else if (EngineTypes.IsBinary(c.Type.Kind) && c.Type.Length == 0)
            {
                int len = 1;
                foreach (var row in rs.Rows) if (row[j] is byte[] b) len = Math.Max(len, b.Length);
                c.Type.Length = len > 8000 ? -1 : 8000;
            }
        }
        return rs;
    }

    ColumnType PgColumnType(string pg, string name)
    {
        var paren = pg.IndexOf('(');
        var bas = paren >= 0 ? pg.Substring(0, paren) : pg;
        if (pg.StartsWith("timestamp")) bas = pg.Contains("with time zone") ? "timestamp with time zone" : "timestamp without time zone";
        else if (pg.StartsWith("time")) bas = pg.Contains("with time zone") ? "timetz" : "time without time zone";
        else if (pg.StartsWith("character")) bas = "text";
        switch (bas)
        {
            case "boolean": return EngineTypes.Make(SqlKind.Bit);
            case "smallint":
                return cat.ColumnKinds.TryGetValue(name.ToLowerInvariant(), out var ck) && ck.Kind == SqlKind.TinyInt ? EngineTypes.Make(SqlKind.TinyInt) : EngineTypes.Make(SqlKind.SmallInt);
            case "integer": case "oid": return EngineTypes.Make(SqlKind.Int);
            case "bigint": return EngineTypes.Make(SqlKind.BigInt);
            case "numeric":
                {
                    if (paren >= 0)
                    {
                        var parts = pg.Substring(paren + 1).TrimEnd(')').Split(',');
                        if (parts.Length == 2 && byte.TryParse(parts[0], out var pr) && byte.TryParse(parts[1], out var sc))
                        {
                            if (cat.ColumnKinds.TryGetValue(name.ToLowerInvariant(), out var mk) && mk.Kind == SqlKind.Money) return EngineTypes.Make(SqlKind.Money, 0, 19, 4);
                            return EngineTypes.Make(SqlKind.Decimal, 0, pr, sc);
                        }
                    }
                    return EngineTypes.Make(SqlKind.Decimal);
                }
            case "double precision": return EngineTypes.Make(SqlKind.Float);
            case "real": return EngineTypes.Make(SqlKind.Real);
            case "timestamp without time zone":
                return cat.ColumnKinds.TryGetValue(name.ToLowerInvariant(), out var dk) && dk.Kind == SqlKind.DateTime2 ? EngineTypes.Make(SqlKind.DateTime2, 0, 0, 7) : EngineTypes.Make(SqlKind.DateTime);
            case "timestamp with time zone": return EngineTypes.Make(SqlKind.DateTimeOffset, 0, 0, 7);
            case "date": return EngineTypes.Make(SqlKind.Date);
            case "time without time zone": case "interval": return EngineTypes.Make(SqlKind.Time, 0, 0, 7);
            case "uuid": return EngineTypes.Make(SqlKind.UniqueIdentifier);
            case "bytea": return EngineTypes.Make(SqlKind.VarBinary);
        }
        return EngineTypes.Make(SqlKind.NVarChar);
    }

    static object? FromPg(object v, ColumnType t)
    {
        switch (v)
        {
            case short s when t.Kind == SqlKind.TinyInt: return (byte)s;
            case DateTime d when t.Kind == SqlKind.DateTimeOffset: return new DateTimeOffset(d.ToUniversalTime(), TimeSpan.Zero);
            case DateTime d: return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            case DateOnly d: return d.ToDateTime(TimeOnly.MinValue);
            case TimeOnly to: return to.ToTimeSpan();
            case TimeSpan ts: return ts;
            case string s: return s;
            case uint u: return (int)u;
            case Array a when v is not byte[]: return a.ToString();
        }
        if (t.Kind == SqlKind.NVarChar && v is not string) return Convert.ToString(v, CultureInfo.InvariantCulture);
        return v;
    }

    // ---------------------------------------------------------------- statements

    Flow ExecList(IList<TSqlStatement> list, Frame f, string? source)
    {
        foreach (var s in list)
        {
            var r = Exec(s, f, source);
            if (r != Flow.Normal) return r;
        }
        return Flow.Normal;
    }

    void Count(Frame f, long n)
    {
        rowCount = n;
        if (!f.NoCount) results.Add(new RowCount { Count = n });
    }

    Flow Exec(TSqlStatement s, Frame f, string? source)
    {
        try
        {
            return ExecInner(s, f, source);
        }
        catch (TSqlError e) when (e.Number is 208 or 207 && WrittenName(s, e.Message) is { } msg)
        {
            throw new TSqlError(e.Number, msg, e.Severity, e.State) { Procedure = e.Procedure, Line = e.Line <= 1 && s.StartLine > 0 && e.Procedure == null ? s.StartLine : e.Line };
        }
        catch (TSqlError e)
        {
            if (e.Line <= 1 && s.StartLine > 0 && e.Procedure == null) e.Line = s.StartLine;
            throw;
        }
    }

    /// <summary>"Invalid object/column name": the name as the statement writes it (PostgreSQL reports it lower-case).</summary>
    static string? WrittenName(TSqlStatement s, string message)
    {
        var m = System.Text.RegularExpressions.Regex.Match(message, "^Invalid (object|column) name '(.*)'\\.$");
        var toks = s.ScriptTokenStream;
        if (!m.Success || toks == null) return null;
        for (int i = s.FirstTokenIndex; i <= s.LastTokenIndex && i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.TokenType is not (TSqlTokenType.Identifier or TSqlTokenType.QuotedIdentifier)) continue;
            if (!string.Equals(t.Text.Trim('[', ']', '"'), m.Groups[2].Value, StringComparison.OrdinalIgnoreCase)) continue;
            var name = t.Text.Trim('[', ']', '"');
            if (m.Groups[1].Value == "object" && i >= 2 && toks[i - 1].TokenType == TSqlTokenType.Dot && toks[i - 2].TokenType is TSqlTokenType.Identifier or TSqlTokenType.QuotedIdentifier)
                name = toks[i - 2].Text.Trim('[', ']', '"') + "." + name;
            var msg = $"Invalid {m.Groups[1].Value} name '{name}'.";
            return msg == message ? null : msg;
        }
        return null;
    }

    Flow ExecInner(TSqlStatement s, Frame f, string? source)
    {
        switch (s)
        {
            case BeginEndBlockStatement b:
                return ExecList(b.StatementList.Statements, f, source);
            case DeclareVariableStatement d:
                foreach (var el in d.Declarations)
                {
                    var name = el.VariableName.Value.ToLowerInvariant();
                    var t = EngineTypes.FromDataType(el.DataType);
                    if (t.Kind == SqlKind.Table)
                    {
                        CreateTableVar(f, name, ((UserDataTypeReference)el.DataType).Name.BaseIdentifier.Value, null);
                        continue;
                    }
                    var v = new Var { Type = t };
                    f.Vars[name] = v;
                    if (el.Value != null) v.Value = EngineTypes.Convert(Eval(el.Value, f), t);
                }
                return Flow.Normal;
            case DeclareTableVariableStatement dt:
                {
                    var name = dt.Body.VariableName.Value.ToLowerInvariant();
                    var pgName = "tv_" + Interlocked.Increment(ref tableVarSeq) + "_" + name.TrimStart('@');
                    var ddl = TableDdl(pgName, dt.Body.Definition, true, out _);
                    Pg(ddl);
                    f.Vars[name] = new Var { Type = EngineTypes.Make(SqlKind.Table), PgTable = pgName,
                        Columns = dt.Body.Definition.ColumnDefinitions.Select(c => (c.ColumnIdentifier.Value, EngineTypes.FromDataType(c.DataType))).ToList() };
                    return Flow.Normal;
                }
            case SetVariableStatement sv:
                {
                    var name = sv.Variable.Name.ToLowerInvariant();
                    if (sv.Expression == null) throw new TSqlError(50000, "stand-in: SET variable form not supported");
                    object? val;
                    if (sv.AssignmentKind == AssignmentKind.Equals) val = Eval(sv.Expression, f);
                    else
                    {
                        var op = sv.AssignmentKind switch
                        {
                            AssignmentKind.AddEquals => BinaryExpressionType.Add,
                            AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                            AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply,
                            AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
                            _ => BinaryExpressionType.Modulo,
                        };
                        var be = new BinaryExpression { BinaryExpressionType = op, FirstExpression = sv.Variable, SecondExpression = sv.Expression };
                        val = Eval(be, f, sv);
                    }
                    SetVar(f, name, val);
                    return Flow.Normal;
                }
            case SelectStatement sel:
                ExecSelect(sel, f);
                return Flow.Normal;
            case InsertStatement ins when ins.InsertSpecification.InsertSource is ExecuteInsertSource ex:
                ExecInsertExec(ins, ex, f);
                return Flow.Normal;
            case InsertStatement or UpdateStatement or DeleteStatement or MergeStatement:
                ExecDml((DataModificationStatement)s, f);
                return Flow.Normal;
            case IfStatement i:
                if (EvalBool(i.Predicate, f) == true) return Exec(i.ThenStatement, f, source);
                if (i.ElseStatement != null) return Exec(i.ElseStatement, f, source);
                return Flow.Normal;
            case WhileStatement w:
                {
                    int guard = 0;
                    while (EvalBool(w.Predicate, f) == true)
                    {
                        // A loop is stopped with error 50000 after a million iterations. SQL
                        // Server sets no such limit on WHILE.
                        if (++guard > 1_000_000) throw new TSqlError(50000, "stand-in: WHILE loop ran too long");
                        var r = Exec(w.Statement, f, source);
                        if (r == Flow.Break) break;
                        if (r == Flow.Return) return r;
                    }
                    return Flow.Normal;
                }
            case BreakStatement: return Flow.Break;
            case ContinueStatement: return Flow.Continue;
            case ReturnStatement ret:
                if (ret.Expression != null) f.Return = Convert.ToInt32(EngineTypes.Convert(Eval(ret.Expression, f), EngineTypes.Make(SqlKind.Int)) ?? 0);
                return Flow.Return;
            case TryCatchStatement tc:
                {
                    try
                    {
                        return ExecList(tc.TryStatements.Statements, f, source);
                    }
                    catch (TSqlError e)
                    {
                        var save = f.Error;
                        f.Error = e;
                        try { return ExecList(tc.CatchStatements.Statements, f, source); }
                        finally { f.Error = save; }
                    }
                }
            case ThrowStatement th:
                {
                    if (th.ErrorNumber == null)
                    {
                        if (f.Error != null) throw new TSqlError(f.Error.Number, f.Error.Message, f.Error.Severity, f.Error.State) { Procedure = f.Error.Procedure, Line = f.Error.Line };
                        throw new TSqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.", 15);
                    }
                    var num = Convert.ToInt32(EngineTypes.Convert(Eval(th.ErrorNumber, f), EngineTypes.Make(SqlKind.Int)));
                    var msg = EngineTypes.ToText(Eval(th.Message, f) ?? "");
                    var st = Convert.ToByte(EngineTypes.Convert(Eval(th.State, f), EngineTypes.Make(SqlKind.TinyInt)) ?? 1);
                    throw new TSqlError(num, msg, 16, st) { Procedure = f.Proc, Line = th.StartLine };
                }
            case RaiseErrorStatement re:
                {
                    var first = Eval(re.FirstParameter, f);
                    var sev = Convert.ToInt32(EngineTypes.Convert(Eval(re.SecondParameter, f), EngineTypes.Make(SqlKind.Int)) ?? 16);
                    var state = Convert.ToInt32(EngineTypes.Convert(Eval(re.ThirdParameter, f), EngineTypes.Make(SqlKind.Int)) ?? 1);
                    var args = re.OptionalParameters.Select(p => Eval(p, f)).ToList();
                    int number = 50000;
                    string msg;
                    // A numeric first argument yields just "Error n" as the text. SQL Server
                    // instead takes the message for that number from sys.messages and formats it
                    // with the arguments.
                    if (first is int or long or short) { number = Convert.ToInt32(first); msg = $"Error {number}"; }
                    else msg = FormatRaise(EngineTypes.ToText(first ?? ""), args);
                    // A severity of 10 or less returns with nothing sent. SQL Server returns such
                    // a RAISERROR to the client as an informational message.
                    if (sev <= 10) return Flow.Normal;
                    throw new TSqlError(number, msg, (byte)Math.Min(sev, 25), (byte)Math.Clamp(state, 0, 255)) { Procedure = f.Proc, Line = re.StartLine };
                }
            case BeginTransactionStatement:
                BeginTran();
                return Flow.Normal;
            case CommitTransactionStatement:
                CommitTran();
                return Flow.Normal;
            case RollbackTransactionStatement rb:
                if (rb.Name != null && pgTx && tranCount > 0)
                {
                    var spn = rb.Name.Identifier?.Value;
                    if (spn != null && f.Savepoints.Contains(spn.ToLowerInvariant())) { Pg("ROLLBACK TO SAVEPOINT " + Gen.Q("sp_" + spn)); return Flow.Normal; }
                }
                RollbackTran();
                return Flow.Normal;
            case SaveTransactionStatement sav:
                {
                    var spn = sav.Name.Identifier?.Value ?? "sp";
                    if (pgTx) Pg("SAVEPOINT " + Gen.Q("sp_" + spn));
                    f.Savepoints.Add(spn.ToLowerInvariant());
                    return Flow.Normal;
                }
            case ExecuteStatement ex:
                ExecExecute(ex.ExecuteSpecification, f, null);
                return Flow.Normal;
            case PredicateSetStatement ps:
                // Only NOCOUNT is honored. Any other option set by this kind of statement, such as
                // ANSI_NULLS or XACT_ABORT, is ignored here, while SQL Server applies it.
                if ((ps.Options & SetOptions.NoCount) != 0) f.NoCount = ps.IsOn;
                return Flow.Normal;
            case SetIdentityInsertStatement ii:
                if (!ii.IsOn) FixIdentity(ii.Table.BaseIdentifier.Value);
                return Flow.Normal;
            // These statements are accepted and do nothing. SQL Server would change the isolation
            // level, cap rows with SET ROWCOUNT, limit text with SET TEXTSIZE, switch database
            // with USE, send PRINT text to the client and pause with WAITFOR.
            case SetTransactionIsolationLevelStatement:
            case SetRowCountStatement:
            case SetCommandStatement:
            case SetOnOffStatement:
            case SetErrorLevelStatement:
            case UseStatement:
            case PrintStatement:
            case SetTextSizeStatement:
            case WaitForStatement:
                return Flow.Normal;
            case DeclareCursorStatement dc:
                {
                    f.Cursors ??= new Dictionary<string, Cursor>();
                    f.Cursors[dc.Name.Value.ToLowerInvariant()] = new Cursor { Query = dc.CursorDefinition.Select };
                    return Flow.Normal;
                }
            case OpenCursorStatement oc:
                {
                    var c = FindCursor(f, oc.Cursor.Name.Value);
                    var p = Translate(c.Query, f);
                    c.Rows = Run(p, f, cmd =>
                    {
                        using var r = cmd.ExecuteReader();
                        return ReadResult(r, p, true, out _).Rows;
                    });
                    c.Pos = 0;
                    return Flow.Normal;
                }
            case FetchCursorStatement fc:
                {
                    var c = FindCursor(f, fc.Cursor.Name.Value);
                    if (c.Rows == null || c.Pos >= c.Rows.Count) { f.LastFetch = -1; c.Pos = (c.Rows?.Count ?? 0) + 1; return Flow.Normal; }
                    var row = c.Rows[c.Pos++];
                    for (int i = 0; i < fc.IntoVariables.Count && i < row.Length; i++) SetVar(f, fc.IntoVariables[i].Name, row[i]);
                    f.LastFetch = 0;
                    return Flow.Normal;
                }
            case CloseCursorStatement cc:
                FindCursor(f, cc.Cursor.Name.Value).Rows = null;
                return Flow.Normal;
            case DeallocateCursorStatement dc2:
                f.Cursors?.Remove(dc2.Cursor.Name.Value.ToLowerInvariant());
                return Flow.Normal;
        }
        return ExecDdl(s, f, source);
    }

    Cursor FindCursor(Frame f, string name)
    {
        if (f.Cursors != null && f.Cursors.TryGetValue(name.ToLowerInvariant(), out var c)) return c;
        throw new TSqlError(16916, $"A cursor with the name '{name}' does not exist.");
    }

    static string FormatRaise(string fmt, List<object?> args)
    {
        var sb = new System.Text.StringBuilder();
        int ai = 0;
        for (int i = 0; i < fmt.Length; i++)
        {
            char c = fmt[i];
            if (c == '%' && i + 1 < fmt.Length)
            {
                if (fmt[i + 1] == '%') { sb.Append('%'); i++; continue; }
                int j = i + 1;
                while (j < fmt.Length && "-+ #0123456789.*lhI".IndexOf(fmt[j]) >= 0) j++;
                if (j < fmt.Length && "sdiuoxX".IndexOf(fmt[j]) >= 0)
                {
                    sb.Append(ai < args.Count ? (args[ai] == null ? "(null)" : EngineTypes.ToText(args[ai]!)) : "");
                    ai++; i = j; continue;
                }
            }
            sb.Append(c);
        }
        return sb.ToString();
    }

    void BeginTran()
    {
        if (!pgTx) { Pg("BEGIN"); pgTx = true; }
        tranCount++;
    }

    void CommitTran()
    {
        if (tranCount == 0) throw new TSqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount--;
        if (tranCount == 0 && pgTx) { pgTx = false; Pg("COMMIT"); }
    }

    void RollbackTran()
    {
        if (tranCount == 0 && !pgTx) throw new TSqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        if (pgTx) { pgTx = false; Pg("ROLLBACK"); }
    }

    void ExecSelect(SelectStatement sel, Frame f)
    {
        var p = Translate(sel, f);
        if (p.Assign != null && sel.QueryExpression is QuerySpecification aqs && SelfAssigned(aqs, p.Assign) is { } refs)
        {
            AssignRows(aqs, refs, p.Assign, f);
            return;
        }
        if (p.Assign != null)
        {
            var row = Run(p, f, cmd =>
            {
                using var r = cmd.ExecuteReader();
                object?[]? last = null;
                long n = 0;
                while (r.Read())
                {
                    n++;
                    last = new object?[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; i++) last[i] = r.IsDBNull(i) ? null : FromPg(r.GetValue(i), PgColumnType(r.GetDataTypeName(i), r.GetName(i)));
                }
                rowCount = n;
                return last;
            });
            if (row != null)
                for (int i = 0; i < p.Assign.Count && i < row.Length; i++) SetVar(f, p.Assign[i], row[i]);
            return;
        }
        if (p.CreatesTemp != null || p.TargetTable != null)
        {
            var n = Run(p, f, cmd => cmd.ExecuteNonQuery());
            if (p.CreatesTemp != null) f.Temps.Add(p.CreatesTemp);
            else RecordCreatedTable(p.TargetTable!);
            Count(f, n);
            return;
        }
        var rs = Run(p, f, cmd =>
        {
            using var r = cmd.ExecuteReader();
            return ReadResult(r, p, false, out _);
        });
        results.Add(rs);
        rowCount = rs.Rows.Count; // the front sends the SELECT's own DONE with its count
    }

    /// <summary>SELECT @s = @s + col FROM ...: the column references of the assignments when a variable
    /// assigned reads itself (row by row, as SQL Server does); null when one row's values do.</summary>
    static List<ColumnReferenceExpression>? SelfAssigned(QuerySpecification qs, List<string> assign)
    {
        if (qs.FromClause == null || qs.GroupByClause != null) return null;
        var v = new AssignVisitor();
        foreach (var e in qs.SelectElements) ((SelectSetVariable)e).Expression.Accept(v);
        if (v.Other || !v.Vars.Any(assign.Contains)) return null;
        return v.Columns;
    }

    sealed class AssignVisitor : TSqlFragmentVisitor
    {
        public readonly List<ColumnReferenceExpression> Columns = new();
        public readonly List<string> Vars = new();
        public bool Other; // an aggregate or a subquery: not row by row
        public override void Visit(ColumnReferenceExpression node) { if (node.ColumnType == Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Regular) Columns.Add(node); }
        public override void Visit(VariableReference node) => Vars.Add(node.Name.ToLowerInvariant());
        public override void Visit(ScalarSubquery node) => Other = true;
        public override void Visit(FunctionCall node)
        {
            if (node.OverClause == null && node.FunctionName.Value.ToLowerInvariant() is "count" or "count_big" or "sum" or "avg" or "min" or "max" or "string_agg") Other = true;
        }
    }

    void AssignRows(QuerySpecification qs, List<ColumnReferenceExpression> refs, List<string> assign, Frame f)
    {
        // the rows' values of the columns that the assignments name, in the query's order
        var src = db.Expressions.GetOrAdd(qs, _ =>
        {
            try
            {
                var q = new QuerySpecification { FromClause = qs.FromClause, WhereClause = qs.WhereClause, OrderByClause = qs.OrderByClause, TopRowFilter = qs.TopRowFilter, UniqueRowFilter = qs.UniqueRowFilter };
                for (int i = 0; i < refs.Count; i++)
                    q.SelectElements.Add(new SelectScalarExpression { Expression = refs[i], ColumnName = new IdentifierOrValueExpression { Identifier = new Identifier { Value = "__c" + i } } });
                if (refs.Count == 0) q.SelectElements.Add(new SelectScalarExpression { Expression = new IntegerLiteral { Value = "1" } });
                var g = new Gen(cat, n => VarType(f, n));
                var sql = g.Query(q);
                return new PgStatement { Sql = sql, Vars = g.Vars, HasTableVars = g.HasTableVars, Aliases = g.Aliases };
            }
            catch (TranslateError te) { throw new TSqlError(50000, "stand-in: cannot translate: " + te.Message + " in: " + Text(qs)); }
        });
        var rs = Run(src, f, cmd =>
        {
            using var r = cmd.ExecuteReader();
            return ReadResult(r, src, false, out _);
        });
        var names = refs.Select((_, i) => "@__c" + i).ToList();
        for (int i = 0; i < refs.Count; i++) f.Vars[names[i]] = new Var { Type = rs.Columns[i].Type };
        try
        {
            var sets = qs.SelectElements.Cast<SelectSetVariable>().Select(sv => db.Expressions.GetOrAdd(sv, _ =>
            {
                try
                {
                    var g = new Gen(cat, n => VarType(f, n)) { ColumnSql = new() };
                    for (int i = 0; i < refs.Count; i++) g.ColumnSql[refs[i]] = names[i];
                    return new PgStatement { Sql = "SELECT " + g.Expr(sv.Expression), Vars = g.Vars, HasTableVars = g.HasTableVars };
                }
                catch (TranslateError te) { throw new TSqlError(50000, "stand-in: cannot translate: " + te.Message + " in: " + Text(sv)); }
            })).ToList();
            foreach (var row in rs.Rows)
            {
                for (int i = 0; i < refs.Count; i++) f.Vars[names[i]].Value = row[i];
                for (int k = 0; k < sets.Count; k++)
                {
                    var value = Run(sets[k], f, cmd =>
                    {
                        using var r = cmd.ExecuteReader();
                        return r.Read() && !r.IsDBNull(0) ? FromPg(r.GetValue(0), PgColumnType(r.GetDataTypeName(0), "")) : null;
                    });
                    SetVar(f, assign[k], value);
                }
            }
        }
        finally { foreach (var n in names) f.Vars.Remove(n); }
        rowCount = rs.Rows.Count;
    }

    void ExecDml(DataModificationStatement s, Frame f)
    {
        var p = Translate(s, f);
        if (p.ReturnsRows || p.ReturnsIdentity)
        {
            object? ident = null;
            var (rs, n) = Run(p, f, cmd =>
            {
                using var r = cmd.ExecuteReader();
                var res = ReadResult(r, p, true, out ident);
                r.Close();
                return (res, (long)r.RecordsAffected);
            });
            if (ident != null)
            {
                f.ScopeIdentity = Convert.ToDecimal(ident);
                identity = f.ScopeIdentity;
            }
            if (p.ReturnsRows) results.Add(rs);
            Count(f, n < 0 ? rs.Rows.Count : n);
            return;
        }
        var count = Run(p, f, cmd => cmd.ExecuteNonQuery());
        Count(f, count);
    }

    void ExecInsertExec(InsertStatement ins, ExecuteInsertSource ex, Frame f)
    {
        var saved = results;
        results = new List<Result>();
        List<Result> produced;
        try { ExecExecute(ex.Execute, f, null); produced = results; }
        finally { results = saved; }
        var target = ins.InsertSpecification.Target;
        string table;
        if (target is NamedTableReference nt) table = Gen.Q(nt.SchemaObject.BaseIdentifier.Value);
        else if (target is VariableTableReference vt)
        {
            if (!f.Vars.TryGetValue(vt.Variable.Name.ToLowerInvariant(), out var v) || v.PgTable == null) throw new TSqlError(1087, $"Must declare the table variable \"{vt.Variable.Name}\".", 15);
            table = Gen.Q(v.PgTable);
        }
        else throw new TSqlError(50000, "stand-in: INSERT EXEC target not supported");
        var cols = ins.InsertSpecification.Columns.Select(c => Gen.Q(c.MultiPartIdentifier.Identifiers[^1].Value)).ToList();
        long total = 0;
        foreach (var rs in produced.OfType<ResultSet>())
        {
            foreach (var row in rs.Rows)
            {
                var sql = "INSERT INTO " + table + (cols.Count > 0 ? " (" + string.Join(", ", cols) + ")" : "") + " VALUES (" + string.Join(", ", row.Select((_, i) => "$" + (i + 1))) + ")";
                using var cmd = new NpgsqlCommand(sql, conn);
                for (int i = 0; i < row.Length; i++)
                {
                    var t = rs.Columns[i].Type;
                    cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = EngineTypes.DbType(t), Value = EngineTypes.ToPg(row[i], t) });
                }
                try { total += cmd.ExecuteNonQuery(); }
                catch (PostgresException e) { throw MapPg(e, null); }
            }
        }
        foreach (var e in produced.OfType<ErrorResult>()) throw new TSqlError(e.Number, e.Message, e.Severity, e.State);
        Count(f, total);
    }

    void FixIdentity(string table)
    {
        if (!cat.Tables.TryGetValue(table.ToLowerInvariant(), out var ti) || ti.Identity == null) return;
        var t = Gen.Q(table); var c = Gen.Q(ti.Identity);
        Pg($"SELECT setval(pg_get_serial_sequence('{t.Replace("'", "''")}', '{ti.Identity.ToLowerInvariant()}'), coalesce((SELECT max({c}) FROM {t}), 0) + 1, false)");
    }

    public void FixAllIdentities()
    {
        foreach (var t in cat.Tables.Values)
            if (t.Identity != null && t.Kind == "U" && !t.Name.StartsWith("#"))
                try { FixIdentity(t.Name); } catch (Exception e) { Console.Error.WriteLine("standin: identity of " + t.Name + ": " + e.Message); }
    }

    // ---------------------------------------------------------------- EXEC

    void ExecExecute(ExecuteSpecification spec, Frame f, object? _)
    {
        switch (spec.ExecutableEntity)
        {
            case ExecutableProcedureReference pr:
                {
                    string name;
                    if (pr.ProcedureReference.ProcedureVariable != null)
                        name = EngineTypes.ToText(GetVar(f, pr.ProcedureReference.ProcedureVariable.Name.ToLowerInvariant()).Value ?? "");
                    else name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
                    var key = name.ToLowerInvariant();
                    if (key == "sp_executesql") { ExecSpExecuteSql(pr.Parameters, f); return; }
                    // These system procedures are accepted and do nothing. An sp_rename leaves the
                    // object under its old name, and no trigger order, extended property or view
                    // refresh is applied, unlike in SQL Server.
                    if (key is "sp_settriggerorder" or "sp_addextendedproperty" or "sp_rename" or "sp_refreshview") return;
                    if (!cat.Procs.TryGetValue(Catalog.Key(Catalog.BaseName(name)), out var proc))
                        throw new TSqlError(2812, $"Could not find stored procedure '{name}'.", 16, 62);
                    var args = new List<(string? Name, object? Value, ColumnType Type, Parameter? P)>();
                    var outMap = new List<(string Param, string Var)>();
                    foreach (var a in pr.Parameters)
                    {
                        var pn = a.Variable?.Name;
                        object? val = null;
                        ColumnType t;
                        if (a.ParameterValue is DefaultLiteral) continue;
                        if (a.ParameterValue is VariableReference vr && f.Vars.TryGetValue(vr.Name.ToLowerInvariant(), out var vv) && vv.PgTable != null)
                        {
                            args.Add((pn, vv, EngineTypes.Make(SqlKind.Table), null));
                            continue;
                        }
                        val = Eval(a.ParameterValue, f);
                        t = a.ParameterValue is VariableReference vr2 && f.Vars.TryGetValue(vr2.Name.ToLowerInvariant(), out var v2) ? v2.Type : EngineTypes.OfValue(val);
                        args.Add((pn, val, t, null));
                        if (a.IsOutput && a.ParameterValue is VariableReference ov)
                        {
                            int idx = args.Count - 1;
                            var param = pn != null ? pn.ToLowerInvariant() : (idx < proc.Params.Count ? proc.Params[idx].Name : "");
                            outMap.Add((param, ov.Name.ToLowerInvariant()));
                        }
                    }
                    var nf = new Frame { Proc = proc.Name, NoCount = f.NoCount, DropTemps = true };
                    int rc;
                    try { rc = RunProc(proc, nf, args, out var outs); foreach (var (param, v) in outMap) if (outs.TryGetValue(param, out var o)) SetVar(f, v, o.Value); }
                    finally { }
                    if (spec.Variable != null) SetVar(f, spec.Variable.Name, rc);
                    return;
                }
            case ExecutableStringList sl:
                {
                    var text = string.Concat(sl.Strings.Select(x => EngineTypes.ToText(Eval(x, f) ?? "")));
                    var nf = new Frame { NoCount = f.NoCount, DropTemps = true };
                    try
                    {
                        var script = db.ParseCached(text, text);
                        foreach (var b in script.Batches) if (ExecList(b.Statements, nf, text) == Flow.Return) break;
                    }
                    finally { EndFrame(nf); }
                    return;
                }
        }
        throw new TSqlError(50000, "stand-in: EXEC form not supported");
    }

    void ExecSpExecuteSql(IList<ExecuteParameter> ps, Frame f)
    {
        // A call with no arguments returns silently. SQL Server instead reports that the
        // @statement parameter was not supplied.
        if (ps.Count == 0) return;
        var sql = EngineTypes.ToText(Eval(ps[0].ParameterValue, f) ?? "");
        var nf = new Frame { NoCount = f.NoCount, DropTemps = true };
        var outMap = new List<(string, string)>();
        try
        {
            var decls = new List<(string Name, ColumnType Type)>();
            if (ps.Count > 1)
            {
                var dtext = EngineTypes.ToText(Eval(ps[1].ParameterValue, f) ?? "");
                if (dtext.Trim().Length > 0)
                {
                    var frag = Catalog.Parse("DECLARE " + System.Text.RegularExpressions.Regex.Replace(dtext, @"\b(OUTPUT|OUT)\b", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase), out var errs);
                    if (errs.Count > 0) throw new TSqlError(102, "Incorrect syntax in sp_executesql parameter list.", 15);
                    var d = (DeclareVariableStatement)((TSqlScript)frag).Batches[0].Statements[0];
                    foreach (var el in d.Declarations) decls.Add((el.VariableName.Value.ToLowerInvariant(), EngineTypes.FromDataType(el.DataType)));
                }
            }
            for (int i = 2; i < ps.Count; i++)
            {
                var a = ps[i];
                var idx = i - 2;
                var pn = a.Variable?.Name?.ToLowerInvariant() ?? (idx < decls.Count ? decls[idx].Name : "@p" + idx);
                var decl = decls.FirstOrDefault(x => x.Name == pn);
                var t = decl.Type ?? EngineTypes.Make(SqlKind.NVarChar, -1);
                nf.Vars[pn] = new Var { Type = t, Value = EngineTypes.Convert(Eval(a.ParameterValue, f), t) };
                if (a.IsOutput && a.ParameterValue is VariableReference vr) outMap.Add((pn, vr.Name.ToLowerInvariant()));
            }
            foreach (var (n, t) in decls) if (!nf.Vars.ContainsKey(n)) nf.Vars[n] = new Var { Type = t };
            var script = db.ParseCached(sql + "\u0000" + string.Join(",", decls.Select(x => x.Name + ":" + x.Type.Kind)), sql);
            foreach (var b in script.Batches) if (ExecList(b.Statements, nf, sql) == Flow.Return) break;
            foreach (var (pn, vn) in outMap) SetVar(f, vn, nf.Vars[pn].Value);
        }
        finally { EndFrame(nf); }
    }

    int RunProc(ProcDef proc, Frame f, List<(string? Name, object? Value, ColumnType Type, Parameter? P)> args, out Dictionary<string, (object? Value, ColumnType Type)> outs)
    {
        outs = new Dictionary<string, (object?, ColumnType)>();
        var given = new Dictionary<string, (object? Value, ColumnType Type, Parameter? P)>();
        int pos = 0;
        foreach (var a in args)
        {
            if (a.Name == null)
            {
                if (pos < proc.Params.Count) given[proc.Params[pos].Name] = (a.Value, a.Type, a.P);
                pos++;
                continue;
            }
            var n = Catalog.Key(a.Name);
            if (!n.StartsWith("@")) n = "@" + n;
            if (!proc.Params.Any(p => p.Name == n))
                throw new TSqlError(8145, $"{a.Name.Trim()} is not a parameter for procedure {proc.Name}.", 16);
            given[n] = (a.Value, a.Type, a.P);
        }
        try
        {
            foreach (var p in proc.Params)
            {
                if (given.TryGetValue(p.Name, out var g))
                {
                    if (p.TableType != null)
                    {
                        if (g.Value is Var tv) { f.Vars[p.Name] = new Var { Type = tv.Type, PgTable = tv.PgTable, Columns = tv.Columns }; f.Borrowed.Add(p.Name); }
                        else
                        {
                            var v = CreateTableVar(f, p.Name, p.TableType, null);
                            if (g.P?.TableRows != null) FillTable(v.PgTable!, g.P.TableColumns ?? new List<Column>(), g.P.TableRows, p.TableType);
                        }
                        continue;
                    }
                    f.Vars[p.Name] = new Var { Type = p.Type, Value = EngineTypes.Convert(g.Value is Var ? null : g.Value, p.Type) };
                }
                else if (p.TableType != null) CreateTableVar(f, p.Name, p.TableType, null);
                else if (p.Default != null) f.Vars[p.Name] = new Var { Type = p.Type, Value = EngineTypes.Convert(Eval(p.Default, f), p.Type) };
                else if (p.IsOutput) f.Vars[p.Name] = new Var { Type = p.Type };
                else throw new TSqlError(201, $"Procedure or function '{proc.Name}' expects parameter '{p.Name}', which was not supplied.", 16, 4) { Procedure = proc.Name };
            }
            try
            {
                ExecList(proc.Body.Statements, f, proc.Text);
            }
            catch (TSqlError e)
            {
                e.Procedure ??= proc.Name;
                throw;
            }
            foreach (var p in proc.Params) if (f.Vars.TryGetValue(p.Name, out var v)) outs[p.Name] = (v.Value, v.Type);
            return f.Return;
        }
        finally
        {
            foreach (var b in f.Borrowed) f.Vars.Remove(b);
            EndFrame(f);
        }
    }
}
