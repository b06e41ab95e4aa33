// SQL Server stand-in (not SQL Server): what the T-SQL engine remembers of one database: the declared
// T-SQL types of table columns, identity columns, procedures (kept as T-SQL text), table types and
// scalar functions. Persisted in PostgreSQL tables __standin_objects and __standin_columns.
using System.Collections.Concurrent;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

sealed class TableInfo
{
    public string Name = "";
    public string Kind = "U";
    public List<(string Name, ColumnType Type, bool Identity)> Columns = new();
    public string? Identity => Columns.FirstOrDefault(c => c.Identity).Name;
}

sealed class ProcParam
{
    public string Name = ""; // lower-case, with '@'
    public ColumnType Type = new();
    public ScalarExpression? Default;
    public bool IsOutput;
    public string? TableType;
}

sealed class ProcDef
{
    public string Name = "";
    public string Text = "";
    public List<ProcParam> Params = new();
    public StatementList Body = new();
}

sealed class FuncDef
{
    public string Name = "";
    public List<ProcParam> Params = new();
    public ColumnType? Returns;
    /// <summary>For an inline table-valued function: its query, expanded where it is used.</summary>
    public SelectStatement? Inline;
}

sealed class Catalog
{
    public readonly string Database;
    public readonly ConcurrentDictionary<string, TableInfo> Tables = new();
    public readonly ConcurrentDictionary<string, ProcDef> Procs = new();
    public readonly ConcurrentDictionary<string, FuncDef> Funcs = new();
    public readonly ConcurrentDictionary<string, List<(string Name, ColumnType Type)>> TableTypes = new();
    /// <summary>lower-case name → spelling as declared (columns and aliases), to give result columns their case.</summary>
    public readonly ConcurrentDictionary<string, string> CaseMap = new();
    /// <summary>lower-case column name → declared types seen for it in any table.</summary>
    public readonly ConcurrentDictionary<string, ColumnType> ColumnKinds = new();

    public Catalog(string database) { Database = database; }

    public static string Key(string s) => s.Trim().ToLowerInvariant();

    public static string BaseName(string name)
    {
        var s = name.Trim();
        // strip brackets and schema parts: [dbo].[X] → X
        var parts = SplitName(s);
        return parts[^1];
    }

    public static List<string> SplitName(string s)
    {
        var parts = new List<string>();
        var cur = new System.Text.StringBuilder();
        bool br = false, q = false;
        foreach (var ch in s)
        {
            if (br) { if (ch == ']') br = false; else cur.Append(ch); continue; }
            if (q) { if (ch == '"') q = false; else cur.Append(ch); continue; }
            if (ch == '[') br = true;
            else if (ch == '"') q = true;
            else if (ch == '.') { parts.Add(cur.ToString()); cur.Clear(); }
            else cur.Append(ch);
        }
        parts.Add(cur.ToString());
        return parts;
    }

    public void AddTable(TableInfo t)
    {
        Tables[Key(t.Name)] = t;
        CaseMap.TryAdd(Key(t.Name), t.Name);
        foreach (var c in t.Columns)
        {
            CaseMap.TryAdd(Key(c.Name), c.Name);
            if (c.Type.Kind != SqlKind.Table) ColumnKinds.TryAdd(Key(c.Name), c.Type);
        }
    }

    public ColumnType? ColumnType(string? table, string column)
    {
        var ck = Key(column);
        if (table != null && Tables.TryGetValue(Key(table), out var t))
        {
            foreach (var c in t.Columns) if (Key(c.Name) == ck) return c.Type;
        }
        return ColumnKinds.TryGetValue(ck, out var ty) ? ty : null;
    }

    public void Load(NpgsqlConnection conn)
    {
        using (var cmd = new NpgsqlCommand("SELECT table_name, column_name, type_name, is_identity, kind FROM __standin_columns ORDER BY table_name, ordinal", conn))
        using (var r = cmd.ExecuteReader())
        {
            TableInfo? cur = null;
            var list = new List<TableInfo>();
            while (r.Read())
            {
                var tn = r.GetString(0);
                if (cur == null || cur.Name != tn) { cur = new TableInfo { Name = tn, Kind = r.GetString(4) }; list.Add(cur); }
                cur.Columns.Add((r.GetString(1), EngineTypes.ParseTSqlName(r.GetString(2)), r.GetBoolean(3)));
            }
            r.Close();
            foreach (var t in list) AddTable(t);
        }
        var objs = new List<(string, string, string)>();
        using (var cmd = new NpgsqlCommand("SELECT name, kind, body FROM __standin_objects ORDER BY id", conn))
        using (var r = cmd.ExecuteReader())
            while (r.Read()) objs.Add((r.GetString(0), r.GetString(1), r.GetString(2)));
        foreach (var (name, kind, body) in objs)
        {
            try
            {
                var frag = Parse(body, out var errs);
                if (errs.Count > 0) continue;
                foreach (var batch in ((TSqlScript)frag).Batches)
                    foreach (var st in batch.Statements) Register(st, body);
            }
            catch (Exception e) { Console.Error.WriteLine($"standin: cannot reload {kind} {name}: {e.Message}"); }
        }
    }

    public static TSqlFragment Parse(string text, out IList<ParseError> errors)
    {
        var parser = new TSql160Parser(true);
        return parser.Parse(new StringReader(text), out errors);
    }

    /// <summary>Registers a procedure, table type or function definition in memory. Returns its kind and name.</summary>
    public (string Kind, string Name)? Register(TSqlStatement st, string text)
    {
        switch (st)
        {
            // Any of the three statement kinds replaces an entry of the same name here, whereas
            // SQL Server rejects CREATE PROCEDURE when the procedure exists and ALTER PROCEDURE
            // when it does not. Only the base name is kept, so procedures with the same name in
            // different schemas overwrite each other, unlike SQL Server.
            case ProcedureStatementBody p when p is CreateProcedureStatement or CreateOrAlterProcedureStatement or AlterProcedureStatement:
                {
                    var name = p.ProcedureReference.Name.BaseIdentifier.Value;
                    var def = new ProcDef { Name = name, Text = text, Body = p.StatementList ?? new StatementList() };
                    foreach (var pp in p.Parameters) def.Params.Add(Param(pp));
                    Procs[Key(name)] = def;
                    return ("proc", name);
                }
            case CreateTypeTableStatement tt:
                {
                    var name = tt.Name.BaseIdentifier.Value;
                    var cols = new List<(string, ColumnType)>();
                    foreach (var c in tt.Definition.ColumnDefinitions)
                        cols.Add((c.ColumnIdentifier.Value, c.DataType == null ? EngineTypes.Make(SqlKind.NVarChar, -1) : EngineTypes.FromDataType(c.DataType)));
                    TableTypes[Key(name)] = cols;
                    return ("type", name);
                }
            case FunctionStatementBody f:
                {
                    var name = f.Name.BaseIdentifier.Value;
                    var def = new FuncDef { Name = name };
                    foreach (var pp in f.Parameters) def.Params.Add(Param(pp));
                    // A multi-statement table-valued function matches neither branch, so it keeps
                    // neither a return type nor a query here, although SQL Server supports such
                    // functions.
                    if (f.ReturnType is ScalarFunctionReturnType sr) def.Returns = EngineTypes.FromDataType(sr.DataType);
                    else if (f.ReturnType is SelectFunctionReturnType sel) def.Inline = sel.SelectStatement;
                    // Like procedures, functions are keyed by base name and silently replaced,
                    // where SQL Server rejects CREATE FUNCTION for a name that already exists.
                    Funcs[Key(name)] = def;
                    return ("func", name);
                }
        }
        return null;
    }

    static ProcParam Param(ProcedureParameter pp)
    {
        var t = EngineTypes.FromDataType(pp.DataType);
        return new ProcParam
        {
            Name = Key(pp.VariableName.Value),
            Type = t,
            Default = pp.Value,
            IsOutput = pp.Modifier == ParameterModifier.Output,
            TableType = t.Kind == SqlKind.Table ? ((UserDataTypeReference)pp.DataType).Name.BaseIdentifier.Value : null,
        };
    }
}
