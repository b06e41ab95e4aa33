// SQL Server stand-in (not SQL Server): T-SQL definitions (tables, table types, procedures, functions,
// views, indexes) turned into PostgreSQL objects and recorded in the engine's catalog.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

sealed partial class Session
{
    static readonly Random rnd = new();
    static string Hex(int n) { lock (rnd) { var b = new byte[n / 2]; rnd.NextBytes(b); return Convert.ToHexString(b); } }
    static string Cut(string s, int n) => s.Length <= n ? s : s.Substring(0, n);

    Gen DdlGen() => new Gen(cat, _ => null) { VarSql = k => throw new TranslateError("variable in a definition: " + k) };

    string SourceText(TSqlFragment s, string? source)
    {
        if (source != null && s.StartOffset >= 0 && s.StartOffset + s.FragmentLength <= source.Length)
            return source.Substring(s.StartOffset, s.FragmentLength);
        var sb = new StringBuilder();
        for (int i = s.FirstTokenIndex; i <= s.LastTokenIndex; i++) sb.Append(s.ScriptTokenStream[i].Text);
        return sb.ToString();
    }

    void SaveObject(string name, string kind, string body)
    {
        using var cmd = new NpgsqlCommand("INSERT INTO __standin_objects (name, kind, body) VALUES ($1, $2, $3) ON CONFLICT (name) DO UPDATE SET kind = excluded.kind, body = excluded.body", conn);
        cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = name });
        cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = kind });
        cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = body });
        cmd.ExecuteNonQuery();
    }

    void SaveColumns(TableInfo t)
    {
        using (var del = new NpgsqlCommand("DELETE FROM __standin_columns WHERE table_name = $1::citext", conn))
        {
            del.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = t.Name });
            del.ExecuteNonQuery();
        }
        int i = 0;
        foreach (var c in t.Columns)
        {
            using var cmd = new NpgsqlCommand("INSERT INTO __standin_columns (table_name, column_name, ordinal, type_name, is_identity, kind) VALUES ($1, $2, $3, $4, $5, $6)", conn);
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Citext, Value = t.Name });
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Citext, Value = c.Name });
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Integer, Value = ++i });
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = EngineTypes.TSqlName(c.Type) });
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Boolean, Value = c.Identity });
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = t.Kind });
            cmd.ExecuteNonQuery();
        }
    }

    void DropColumns(string table)
    {
        using var del = new NpgsqlCommand("DELETE FROM __standin_columns WHERE table_name = $1::citext", conn);
        del.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = table });
        del.ExecuteNonQuery();
        cat.Tables.TryRemove(table.ToLowerInvariant(), out _);
    }

    /// <summary>A table made by SELECT ... INTO: its columns' types come from PostgreSQL.</summary>
    void RecordCreatedTable(string name)
    {
        var t = new TableInfo { Name = name };
        using (var cmd = new NpgsqlCommand("SELECT attname, format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = to_regclass($1) AND attnum > 0 AND NOT attisdropped ORDER BY attnum", conn))
        {
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = Gen.Q(name) });
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var n = r.GetString(0);
                t.Columns.Add((cat.CaseMap.TryGetValue(n, out var cs) ? cs : n, PgColumnType(r.GetString(1), n), false));
            }
        }
        cat.AddTable(t);
        if (!name.StartsWith("#")) SaveColumns(t);
    }

    void Ddl(string sql)
    {
        try { Pg(sql); }
        catch (PostgresException e)
        {
            if (e.SqlState == "42P07" || e.SqlState == "42710")
            {
                var m = System.Text.RegularExpressions.Regex.Match(e.MessageText, "\"(.*)\"");
                throw new TSqlError(2714, $"There is already an object named '{(m.Success ? m.Groups[1].Value : "")}' in the database.");
            }
            throw MapPg(e, null);
        }
    }

    string TableDdl(string name, TableDefinition def, bool temp, out TableInfo info)
    {
        info = new TableInfo { Name = name };
        var g = DdlGen();
        var items = new List<string>();
        var cons = new List<string>();
        var tab9 = Cut(name.TrimStart('#'), 9);
        foreach (var c in def.ColumnDefinitions)
        {
            var cn = c.ColumnIdentifier.Value;
            var sb = new StringBuilder(Gen.Q(cn));
            ColumnType t;
            if (c.DataType == null && c.ComputedColumnExpression != null)
            {
                t = g.Guess(c.ComputedColumnExpression) ?? EngineTypes.Make(SqlKind.NVarChar, -1);
                sb.Append(' ').Append(EngineTypes.PgType(t)).Append(" GENERATED ALWAYS AS (").Append(g.Expr(c.ComputedColumnExpression)).Append(") STORED");
                items.Add(sb.ToString());
                info.Columns.Add((cn, t, false));
                continue;
            }
            t = c.DataType == null ? EngineTypes.Make(SqlKind.NVarChar, -1) : EngineTypes.FromDataType(c.DataType);
            if (t.Kind == SqlKind.Table) t = EngineTypes.Make(SqlKind.NVarChar, -1);
            sb.Append(' ').Append(EngineTypes.PgType(t));
            bool ident = false;
            if (c.IdentityOptions != null)
            {
                ident = true;
                var seed = c.IdentityOptions.IdentitySeed != null ? g.Expr(c.IdentityOptions.IdentitySeed) : "1";
                var inc = c.IdentityOptions.IdentityIncrement != null ? g.Expr(c.IdentityOptions.IdentityIncrement) : "1";
                sb.Append($" GENERATED BY DEFAULT AS IDENTITY (START WITH {seed} INCREMENT BY {inc})");
            }
            if (c.DefaultConstraint != null)
                sb.Append(" DEFAULT ").Append(DefaultExpr(g, c.DefaultConstraint.Expression, t));
            foreach (var k in c.Constraints)
            {
                switch (k)
                {
                    case NullableConstraintDefinition n:
                        sb.Append(n.Nullable ? " NULL" : " NOT NULL");
                        break;
                    case UniqueConstraintDefinition u:
                        {
                            var kn = k.ConstraintIdentifier?.Value ?? (u.IsPrimaryKey ? "PK__" : "UQ__") + Cut(name.TrimStart('#'), 8) + "__" + Hex(16);
                            // The constraint becomes a PostgreSQL UNIQUE or PRIMARY KEY, so a
                            // UNIQUE column here accepts any number of NULL rows, unlike SQL
                            // Server, where a unique constraint lets only one NULL in.
                            cons.Add("CONSTRAINT " + QN(kn) + (u.IsPrimaryKey ? " PRIMARY KEY (" : " UNIQUE (") + Gen.Q(cn) + ")");
                            break;
                        }
                    case CheckConstraintDefinition ck:
                        {
                            var kn = k.ConstraintIdentifier?.Value ?? "CK__" + tab9 + "__" + Cut(cn, 5) + "__" + Hex(8);
                            cons.Add("CONSTRAINT " + QN(kn) + " CHECK (" + g.Bool(ck.CheckCondition) + ")");
                            break;
                        }
                    case ForeignKeyConstraintDefinition fk:
                        {
                            var kn = k.ConstraintIdentifier?.Value ?? "FK__" + tab9 + "__" + Cut(cn, 5) + "__" + Hex(8);
                            cons.Add(ForeignKey(kn, new[] { cn }, fk));
                            break;
                        }
                    case DefaultConstraintDefinition dc:
                        sb.Append(" DEFAULT ").Append(DefaultExpr(g, dc.Expression, t));
                        break;
                }
            }
            items.Add(sb.ToString());
            info.Columns.Add((cn, t, ident));
        }
        foreach (var k in def.TableConstraints)
        {
            switch (k)
            {
                case UniqueConstraintDefinition u:
                    {
                        var kn = k.ConstraintIdentifier?.Value ?? (u.IsPrimaryKey ? "PK__" : "UQ__") + Cut(name.TrimStart('#'), 8) + "__" + Hex(16);
                        cons.Add("CONSTRAINT " + QN(kn) + (u.IsPrimaryKey ? " PRIMARY KEY (" : " UNIQUE (") + string.Join(", ", u.Columns.Select(c => Gen.Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value))) + ")");
                        break;
                    }
                case CheckConstraintDefinition ck:
                    {
                        var kn = k.ConstraintIdentifier?.Value ?? "CK__" + tab9 + "__" + Hex(8);
                        cons.Add("CONSTRAINT " + QN(kn) + " CHECK (" + g.Bool(ck.CheckCondition) + ")");
                        break;
                    }
                case ForeignKeyConstraintDefinition fk:
                    {
                        var kn = k.ConstraintIdentifier?.Value ?? "FK__" + tab9 + "__" + Hex(8);
                        cons.Add(ForeignKey(kn, fk.Columns.Select(c => c.Value).ToArray(), fk));
                        break;
                    }
            }
        }
        items.AddRange(cons);
        return "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Gen.Q(name) + " (" + string.Join(", ", items) + ")";
    }

    static string QN(string constraintName) => "\"" + constraintName.Replace("\"", "\"\"") + "\"";

    static string DefaultExpr(Gen g, ScalarExpression e, ColumnType t)
    {
        var inner = e;
        while (inner is ParenthesisExpression p) inner = p.Expression;
        if (t.Kind == SqlKind.Bit && inner is IntegerLiteral il) return il.Value.Trim() == "0" ? "false" : "true";
        return "(" + g.Expr(e) + ")";
    }

    string ForeignKey(string kn, string[] cols, ForeignKeyConstraintDefinition fk)
    {
        var sb = new StringBuilder("CONSTRAINT " + QN(kn) + " FOREIGN KEY (" + string.Join(", ", cols.Select(Gen.Q)) + ") REFERENCES " + Gen.Q(fk.ReferenceTableName.BaseIdentifier.Value));
        if (fk.ReferencedTableColumns.Count > 0) sb.Append(" (" + string.Join(", ", fk.ReferencedTableColumns.Select(c => Gen.Q(c.Value))) + ")");
        string Act(DeleteUpdateAction a) => a switch
        {
            DeleteUpdateAction.Cascade => "CASCADE",
            DeleteUpdateAction.SetNull => "SET NULL",
            DeleteUpdateAction.SetDefault => "SET DEFAULT",
            _ => "NO ACTION",
        };
        sb.Append(" ON DELETE " + Act(fk.DeleteAction) + " ON UPDATE " + Act(fk.UpdateAction));
        return sb.ToString();
    }

    Flow ExecDdl(TSqlStatement s, Frame f, string? source)
    {
        switch (s)
        {
            case CreateTableStatement ct:
                {
                    var name = ct.SchemaObjectName.BaseIdentifier.Value;
                    bool temp = name.StartsWith("#");
                    var ddl = TableDdl(name, ct.Definition, temp, out var info);
                    Ddl(ddl);
                    CreateUniqueIndexes(name, ct.Definition.Indexes);
                    cat.AddTable(info);
                    if (temp) f.Temps.Add(name.ToLowerInvariant());
                    else SaveColumns(info);
                    return Flow.Normal;
                }
            case DropTableStatement dt:
                foreach (var o in dt.Objects)
                {
                    var name = o.BaseIdentifier.Value;
                    if (!dt.IsIfExists)
                    {
                        using var chk = new NpgsqlCommand("SELECT to_regclass($1) IS NOT NULL", conn);
                        chk.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = Gen.Q(name) });
                        if (!(bool)chk.ExecuteScalar()!) throw new TSqlError(3701, $"Cannot drop the table '{name}', because it does not exist or you do not have permission.", 11);
                    }
                    // CASCADE makes PostgreSQL also drop the views and foreign keys that depend on
                    // the table. SQL Server refuses to drop a table that a foreign key references,
                    // and it leaves dependent views in place.
                    Ddl("DROP TABLE IF EXISTS " + Gen.Q(name) + " CASCADE");
                    if (!name.StartsWith("#")) DropColumns(name);
                }
                return Flow.Normal;
            case TruncateTableStatement tt:
                {
                    var p = new PgStatement { Sql = "TRUNCATE TABLE " + Gen.Q(tt.TableName.BaseIdentifier.Value) + " RESTART IDENTITY", Verb = "TRUNCATE" };
                    Run(p, f, cmd => cmd.ExecuteNonQuery());
                    return Flow.Normal;
                }
            case ProcedureStatementBody or CreateTypeTableStatement:
                {
                    var text = SourceText(s, source);
                    var reg = cat.Register(s, text) ?? throw new TSqlError(50000, "stand-in: definition not supported");
                    SaveObject(reg.Name, reg.Kind, text);
                    return Flow.Normal;
                }
            case FunctionStatementBody fn:
                {
                    var text = SourceText(s, source);
                    var reg = cat.Register(s, text)!;
                    // Only inline table-valued functions (SELECT return) are kept without a
                    // PostgreSQL object. Multi-statement table-valued functions fail below, though
                    // SQL Server supports them.
                    if (fn.ReturnType is ScalarFunctionReturnType sr)
                    {
                        var sql = FunctionSql(fn, sr);
                        Ddl(sql);
                    }
                    else if (fn.ReturnType is not SelectFunctionReturnType)
                        throw new TSqlError(50000, "stand-in: multi-statement table-valued functions are not supported (" + reg.Value.Name + ")");
                    SaveObject(reg.Value.Name, reg.Value.Kind, text);
                    return Flow.Normal;
                }
            case ViewStatementBody v:
                {
                    var name = v.SchemaObjectName.BaseIdentifier.Value;
                    var g = DdlGen();
                    var q = g.ViewQuery(v.SelectStatement);
                    var cols = v.Columns.Count > 0 ? " (" + string.Join(", ", v.Columns.Select(c => Gen.Q(c.Value))) + ")" : "";
                    if (v.Columns.Count > 0) foreach (var c in v.Columns) cat.CaseMap.TryAdd(c.Value.ToLowerInvariant(), c.Value);
                    // Dropping first means a plain CREATE VIEW over an existing name replaces that
                    // view. SQL Server rejects it with "There is already an object named".
                    Ddl("DROP VIEW IF EXISTS " + Gen.Q(name) + " CASCADE");
                    Ddl("CREATE VIEW " + Gen.Q(name) + cols + " AS " + q);
                    RecordView(name);
                    return Flow.Normal;
                }
            case CreateIndexStatement ci:
                {
                    // A non-unique CREATE INDEX is accepted but builds nothing, unlike SQL Server,
                    // which creates the index.
                    if (!ci.Unique) return Flow.Normal;
                    var table = ci.OnName.BaseIdentifier.Value;
                    var g = DdlGen();
                    // Like inline UNIQUE constraints, the PostgreSQL unique index treats NULLs as
                    // distinct. SQL Server's unfiltered unique index allows one NULL key only.
                    var sql = "CREATE UNIQUE INDEX " + QN(ci.Name.Value) + " ON " + Gen.Q(table) + " (" + string.Join(", ", ci.Columns.Select(c => Gen.Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value))) + ")";
                    if (ci.FilterPredicate != null) sql += " WHERE " + g.Bool(ci.FilterPredicate);
                    try { Pg(sql); }
                    catch (PostgresException e) when (e.SqlState == "42P07")
                    {
                        Pg(sql.Replace(QN(ci.Name.Value), QN(ci.Name.Value + "_" + table)));
                    }
                    return Flow.Normal;
                }
            case AlterTableAddTableElementStatement at:
                {
                    var name = at.SchemaObjectName.BaseIdentifier.Value;
                    var ddl = TableDdl(name, at.Definition, false, out var info);
                    // CREATE TABLE "x" (items) → ALTER TABLE "x" ADD items
                    var body = ddl.Substring(ddl.IndexOf('(') + 1);
                    body = body.Substring(0, body.Length - 1);
                    var parts = SplitTop(body);
                    foreach (var part in parts)
                    {
                        if (part.TrimStart().StartsWith("CONSTRAINT")) Ddl("ALTER TABLE " + Gen.Q(name) + " ADD " + part);
                        else Ddl("ALTER TABLE " + Gen.Q(name) + " ADD COLUMN " + part);
                    }
                    foreach (var k in at.Definition.TableConstraints.OfType<DefaultConstraintDefinition>())
                        Ddl("ALTER TABLE " + Gen.Q(name) + " ALTER COLUMN " + Gen.Q(k.Column.Value) + " SET DEFAULT " + DefaultExpr(DdlGen(), k.Expression, cat.ColumnType(name, k.Column.Value) ?? EngineTypes.Make(SqlKind.Int)));
                    if (cat.Tables.TryGetValue(name.ToLowerInvariant(), out var ti) && info.Columns.Count > 0)
                    {
                        var merged = new TableInfo { Name = ti.Name, Kind = ti.Kind, Columns = ti.Columns.Concat(info.Columns).ToList() };
                        cat.AddTable(merged);
                        SaveColumns(merged);
                    }
                    return Flow.Normal;
                }
            // These statements succeed with no effect. Triggers are never created or fired,
            // grants, users, roles and schemas are not made, and constraint CHECK/NOCHECK changes
            // are not applied. SQL Server carries all of these out.
            case AlterTableConstraintModificationStatement:
            case AlterTableSetStatement:
            case CreateStatisticsStatement:
            case UpdateStatisticsStatement:
            case CreateSchemaStatement:
            case CreateTriggerStatement:
            case EnableDisableTriggerStatement:
            case GrantStatement:
            case DenyStatement:
            case RevokeStatement:
            case CreateUserStatement:
            case CreateRoleStatement:
            case AlterRoleStatement:
                return Flow.Normal;
            case AlterTableDropTableElementStatement ad:
                {
                    var name = ad.SchemaObjectName.BaseIdentifier.Value;
                    foreach (var el in ad.AlterTableDropTableElements)
                    {
                        if (el.TableElementType == TableElementType.Column)
                        {
                            // IF EXISTS makes dropping a missing column or constraint succeed
                            // silently. SQL Server raises an error when the statement itself has
                            // no IF EXISTS.
                            Ddl("ALTER TABLE " + Gen.Q(name) + " DROP COLUMN IF EXISTS " + Gen.Q(el.Name.Value));
                            if (cat.Tables.TryGetValue(name.ToLowerInvariant(), out var ti))
                            {
                                var merged = new TableInfo { Name = ti.Name, Kind = ti.Kind, Columns = ti.Columns.Where(c => !string.Equals(c.Name, el.Name.Value, StringComparison.OrdinalIgnoreCase)).ToList() };
                                cat.AddTable(merged); SaveColumns(merged);
                            }
                        }
                        else Ddl("ALTER TABLE " + Gen.Q(name) + " DROP CONSTRAINT IF EXISTS " + QN(el.Name.Value));
                    }
                    return Flow.Normal;
                }
            case AlterTableAlterColumnStatement ac:
                {
                    var name = ac.SchemaObjectName.BaseIdentifier.Value;
                    var col = ac.ColumnIdentifier.Value;
                    if (ac.DataType != null)
                    {
                        var t = EngineTypes.FromDataType(ac.DataType);
                        Ddl("ALTER TABLE " + Gen.Q(name) + " ALTER COLUMN " + Gen.Q(col) + " TYPE " + EngineTypes.PgType(t) + " USING " + Gen.Q(col) + "::" + EngineTypes.PgType(t));
                        if (cat.Tables.TryGetValue(name.ToLowerInvariant(), out var ti))
                        {
                            var merged = new TableInfo { Name = ti.Name, Kind = ti.Kind, Columns = ti.Columns.Select(c => string.Equals(c.Name, col, StringComparison.OrdinalIgnoreCase) ? (c.Name, t, c.Identity) : c).ToList() };
                            cat.AddTable(merged); SaveColumns(merged);
                        }
                    }
                    if (ac.Options == null) { }
                    return Flow.Normal;
                }
            case DropProcedureStatement dp:
                // Dropping a procedure, function or type that does not exist succeeds silently
                // here. SQL Server raises "Cannot drop the procedure/function/type ... because it
                // does not exist" unless IF EXISTS is given.
                foreach (var o in dp.Objects) { cat.Procs.TryRemove(Catalog.Key(o.BaseIdentifier.Value), out _); DeleteObject(o.BaseIdentifier.Value); }
                return Flow.Normal;
            case DropFunctionStatement df:
                foreach (var o in df.Objects)
                {
                    cat.Funcs.TryRemove(Catalog.Key(o.BaseIdentifier.Value), out _);
                    DeleteObject(o.BaseIdentifier.Value);
                    Ddl("DROP FUNCTION IF EXISTS " + Gen.Q(o.BaseIdentifier.Value) + " CASCADE");
                }
                return Flow.Normal;
            case DropViewStatement dv:
                foreach (var o in dv.Objects) { Ddl("DROP VIEW IF EXISTS " + Gen.Q(o.BaseIdentifier.Value) + " CASCADE"); DropColumns(o.BaseIdentifier.Value); }
                return Flow.Normal;
            case DropTypeStatement dty:
                cat.TableTypes.TryRemove(Catalog.Key(dty.Name.BaseIdentifier.Value), out _);
                DeleteObject(dty.Name.BaseIdentifier.Value);
                return Flow.Normal;
            // DROP INDEX does nothing, so a unique index made earlier keeps enforcing uniqueness,
            // unlike SQL Server, which removes it.
            case DropIndexStatement:
                return Flow.Normal;
        }
        throw new TSqlError(50000, "stand-in: statement not supported: " + s.GetType().Name + ": " + Text(s));
    }

    void DeleteObject(string name)
    {
        using var cmd = new NpgsqlCommand("DELETE FROM __standin_objects WHERE name = $1::citext", conn);
        cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = name });
        cmd.ExecuteNonQuery();
    }

    static List<string> SplitTop(string s)
    {
        var parts = new List<string>();
        int depth = 0, start = 0; bool q = false, dq = false;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\'' && !dq) q = !q;
            else if (c == '"' && !q) dq = !dq;
            else if (!q && !dq)
            {
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
        }
        if (s.Length > start && s.Substring(start).Trim().Length > 0) parts.Add(s.Substring(start));
        return parts;
    }

    void CreateUniqueIndexes(string table, IList<IndexDefinition> idx)
    {
        // Non-unique inline indexes are skipped, and a unique one that PostgreSQL rejects is
        // discarded without error. SQL Server would create the index, or fail the CREATE TABLE.
        foreach (var i in idx)
        {
            if (!i.Unique) continue;
            var n = i.Name?.Value ?? "UQ_" + table + "_" + Hex(8);
            try { Pg("CREATE UNIQUE INDEX " + QN(n) + " ON " + Gen.Q(table) + " (" + string.Join(", ", i.Columns.Select(c => Gen.Q(c.Column.MultiPartIdentifier.Identifiers[^1].Value))) + ")"); }
            catch (PostgresException) { }
        }
    }

    void RecordView(string name)
    {
        var t = new TableInfo { Name = name, Kind = "V" };
        using (var cmd = new NpgsqlCommand("SELECT attname, format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = to_regclass($1) AND attnum > 0 AND NOT attisdropped ORDER BY attnum", conn))
        {
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = Gen.Q(name) });
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                var n = r.GetString(0);
                var ty = cat.ColumnKinds.TryGetValue(n, out var known) && EngineTypes.PgType(known) == PgBase(r.GetString(1)) ? known : PgColumnType(r.GetString(1), n);
                t.Columns.Add((cat.CaseMap.TryGetValue(n, out var cs) ? cs : n, ty, false));
            }
        }
        var existing = cat.Tables.TryGetValue(name.ToLowerInvariant(), out var ex) ? ex : null;
        foreach (var c in t.Columns) cat.ColumnKinds.TryAdd(c.Name.ToLowerInvariant(), c.Type);
        cat.AddTable(t);
        SaveColumns(t);
    }

    static string PgBase(string formatted) => formatted switch
    {
        "timestamp(3) without time zone" => "timestamp(3)",
        "timestamp without time zone" => "timestamp",
        "time without time zone" => "time",
        "timestamp with time zone" => "timestamptz",
        _ => formatted,
    };

    // ---------------------------------------------------------------- scalar functions → PL/pgSQL

    string FunctionSql(FunctionStatementBody fn, ScalarFunctionReturnType sr)
    {
        var name = fn.Name.BaseIdentifier.Value;
        var ret = EngineTypes.FromDataType(sr.DataType);
        var pars = string.Join(", ", fn.Parameters.Select(p => Gen.Q(p.VariableName.Value) + " " + EngineTypes.PgType(EngineTypes.FromDataType(p.DataType))));
        var types = new Dictionary<string, ColumnType>();
        foreach (var p in fn.Parameters) types[p.VariableName.Value.ToLowerInvariant()] = EngineTypes.FromDataType(p.DataType);
        var decls = new StringBuilder("DECLARE __rec record;\n");
        var body = new StringBuilder();
        void Collect(IEnumerable<TSqlStatement> sts)
        {
            foreach (var st in sts)
            {
                if (st is DeclareVariableStatement d)
                    foreach (var el in d.Declarations)
                        types[el.VariableName.Value.ToLowerInvariant()] = EngineTypes.FromDataType(el.DataType);
                foreach (var child in Children(st)) Collect(new[] { child });
            }
        }
        Collect(fn.StatementList.Statements);
        foreach (var kv in types)
            if (!fn.Parameters.Any(p => p.VariableName.Value.ToLowerInvariant() == kv.Key))
                decls.Append(Gen.Q(kv.Key)).Append(' ').Append(EngineTypes.PgType(kv.Value)).Append(";\n");
        Gen G()
        {
            var g = new Gen(cat, k => types.TryGetValue(k, out var t) ? t : null);
            g.VarSql = k => types.ContainsKey(k) ? Gen.Q(k) : null;
            return g;
        }
        void Emit(TSqlStatement st)
        {
            switch (st)
            {
                case BeginEndBlockStatement b: foreach (var x in b.StatementList.Statements) Emit(x); break;
                case DeclareVariableStatement d:
                    foreach (var el in d.Declarations)
                        if (el.Value != null) body.Append(Gen.Q(el.VariableName.Value)).Append(" := (").Append(G().Expr(el.Value)).Append(");\n");
                    break;
                case SetVariableStatement sv:
                    {
                        var g = G();
                        var v = Gen.Q(sv.Variable.Name);
                        var e = g.Expr(sv.Expression);
                        var op = sv.AssignmentKind switch { AssignmentKind.AddEquals => v + " + ", AssignmentKind.SubtractEquals => v + " - ", _ => "" };
                        body.Append(v).Append(" := ").Append(op).Append('(').Append(e).Append(");\n");
                        break;
                    }
                case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.All(x => x is SelectSetVariable):
                    {
                        var g = G();
                        var q = g.Query(sel.QueryExpression);
                        body.Append("FOR __rec IN ").Append(q).Append(" LOOP\n");
                        int i = 0;
                        foreach (SelectSetVariable x in qs.SelectElements)
                            body.Append(Gen.Q(x.Variable.Name)).Append(" := __rec.\"__a").Append(i++).Append("\";\n");
                        body.Append("END LOOP;\n");
                        break;
                    }
                case IfStatement i:
                    body.Append("IF ").Append(G().Bool(i.Predicate)).Append(" THEN\n");
                    Emit(i.ThenStatement);
                    if (i.ElseStatement != null) { body.Append("ELSE\n"); Emit(i.ElseStatement); }
                    body.Append("END IF;\n");
                    break;
                case WhileStatement w:
                    body.Append("WHILE ").Append(G().Bool(w.Predicate)).Append(" LOOP\n");
                    Emit(w.Statement);
                    body.Append("END LOOP;\n");
                    break;
                case BreakStatement: body.Append("EXIT;\n"); break;
                case ContinueStatement: body.Append("CONTINUE;\n"); break;
                case ReturnStatement r:
                    body.Append("RETURN ").Append(r.Expression != null ? "(" + G().Expr(r.Expression) + ")" : "NULL").Append(";\n");
                    break;
                case PredicateSetStatement:
                    break;
                default:
                    throw new TSqlError(50000, "stand-in: statement not supported in a function: " + st.GetType().Name);
            }
        }
        try
        {
            foreach (var st in fn.StatementList.Statements) Emit(st);
        }
        catch (TranslateError e) { throw new TSqlError(50000, "stand-in: cannot translate function " + name + ": " + e.Message); }
        // The trailing RETURN NULL lets a function whose last statement is not RETURN be created
        // and return NULL. SQL Server refuses such a function when it is created.
        return "CREATE OR REPLACE FUNCTION " + Gen.Q(name) + "(" + pars + ") RETURNS " + EngineTypes.PgType(ret) + " LANGUAGE plpgsql AS $fn$\n" + decls + "BEGIN\n" + body + "RETURN NULL;\nEND $fn$";
    }

    static IEnumerable<TSqlStatement> Children(TSqlStatement st) => st switch
    {
        BeginEndBlockStatement b => b.StatementList.Statements,
        IfStatement i => i.ElseStatement != null ? new[] { i.ThenStatement, i.ElseStatement } : new[] { i.ThenStatement },
        WhileStatement w => new[] { w.Statement },
        _ => Array.Empty<TSqlStatement>(),
    };
}
