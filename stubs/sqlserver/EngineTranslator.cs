// SQL Server stand-in (not SQL Server): translates T-SQL queries, expressions and data statements
// (ScriptDom syntax trees) into PostgreSQL text. Variables become positional parameters $n; table
// variables become placeholders that the session replaces with its temporary tables.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>A translated statement, cached per syntax node.</summary>
sealed class PgStatement
{
    public string Sql = "";
    public List<string> Vars = new();
    public bool HasTableVars;
    /// <summary>Aliases written by the query at its top level (result column names to keep as they are).</summary>
    public HashSet<string> Aliases = new();
    /// <summary>Columns of SELECT *: their names as the tables declare them (lower-case → declared).</summary>
    public Dictionary<string, string>? StarNames;
    /// <summary>For SELECT @a = x, @b = y: the variables assigned, in order of the select list.</summary>
    public List<string>? Assign;
    /// <summary>For INSERT into a table with an IDENTITY column: the identity value is returned as the last column.</summary>
    public bool ReturnsIdentity;
    /// <summary>The statement returns rows to the client (SELECT, or DML with OUTPUT).</summary>
    public bool ReturnsRows;
    /// <summary>SELECT ... INTO / CREATE TABLE of a temp table: its name (lower-case, with '#').</summary>
    public string? CreatesTemp;
    public string Verb = "SELECT";
    public string? TargetTable;
}

sealed class TranslateError : Exception { public TranslateError(string m) : base(m) { } }

sealed partial class Gen
{
    readonly Catalog cat;
    readonly Func<string, ColumnType?> varType;
    public readonly List<string> Vars = new();
    public bool HasTableVars;
    public HashSet<string> Aliases = new();
    public Dictionary<string, string>? StarNames;
    /// <summary>Renders a variable differently (function bodies: PL/pgSQL names; inlined functions: arguments).</summary>
    public Func<string, string?>? VarSql;
    /// <summary>Given column references read variables instead (SELECT @s = @s + col row by row: the row's values).</summary>
    public Dictionary<ColumnReferenceExpression, string>? ColumnSql;
    /// <summary>A table variable's columns (name lower-case, with '@'), for type guesses.</summary>
    public Func<string, List<(string Name, ColumnType Type)>?>? TableVarColumns;
    int depth; // 0 = the statement's outermost select list
    readonly Dictionary<string, string> aliasTables = new(); // alias or table name (lower) → table name
    readonly Dictionary<string, Dictionary<string, ColumnType?>> derivedCols = new(); // CTE or derived table (lower) → its columns' types
    Dictionary<string, string>? qualifyCols; // unqualified column (lower) → qualifier, for UPDATE/DELETE ... FROM
    HashSet<string>? outputAliases; // for OUTPUT INSERTED./DELETED. in DML
    Dictionary<string, string>? selectAliases; // top-level ORDER BY may name a select alias

    public Gen(Catalog cat, Func<string, ColumnType?> varType) { this.cat = cat; this.varType = varType; }

    public static string Q(string ident) => "\"" + ident.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    static string QExact(string ident) => "\"" + ident.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    public static string TableVarToken(string name) => "\u0001" + name.ToLowerInvariant() + "\u0001";

    public string Var(string name)
    {
        var k = name.ToLowerInvariant();
        if (VarSql != null) { var s = VarSql(k); if (s != null) return s; }
        int i = Vars.IndexOf(k);
        if (i < 0) { Vars.Add(k); i = Vars.Count - 1; }
        return "$" + (i + 1);
    }

    // ---------------------------------------------------------------- statements

    public PgStatement Statement(TSqlStatement st)
    {
        var r = new PgStatement();
        switch (st)
        {
            case SelectStatement s:
                r.Sql = Select(s, r);
                break;
            case InsertStatement i:
                r.Sql = Insert(i.InsertSpecification, i.WithCtesAndXmlNamespaces, r);
                r.Verb = "INSERT";
                break;
            case UpdateStatement u:
                r.Sql = Update(u.UpdateSpecification, u.WithCtesAndXmlNamespaces, r);
                r.Verb = "UPDATE";
                break;
            case DeleteStatement d:
                r.Sql = Delete(d.DeleteSpecification, d.WithCtesAndXmlNamespaces, r);
                r.Verb = "DELETE";
                break;
            case MergeStatement m:
                r.Sql = Merge(m.MergeSpecification, m.WithCtesAndXmlNamespaces, r);
                r.Verb = "MERGE";
                break;
            default:
                throw new TranslateError("statement not supported: " + st.GetType().Name);
        }
        r.Vars = Vars;
        r.HasTableVars = HasTableVars;
        r.Aliases = Aliases;
        r.StarNames = StarNames;
        return r;
    }

    string Ctes(WithCtesAndXmlNamespaces? w)
    {
        if (w == null || w.CommonTableExpressions.Count == 0) return "";
        var sb = new StringBuilder("WITH ");
        bool rec = false;
        var parts = new List<string>();
        foreach (var c in w.CommonTableExpressions)
        {
            var name = c.ExpressionName.Value;
            if (RefersTo(c.QueryExpression, name)) rec = true;
            aliasTables[name.ToLowerInvariant()] = name;
            var cols = c.Columns.Count > 0 ? "(" + string.Join(", ", c.Columns.Select(x => Q(x.Value))) + ")" : "";
            depth++;
            parts.Add(Q(name) + cols + " AS (" + Query(c.QueryExpression) + ")");
            depth--;
            DerivedColumns(name, c.QueryExpression, c.Columns);
        }
        if (rec) sb.Append("RECURSIVE ");
        sb.Append(string.Join(", ", parts));
        sb.Append(' ');
        return sb.ToString();
    }

    /// <summary>The types of a CTE's or derived table's columns, guessed from its (first) select list.</summary>
    void DerivedColumns(string name, QueryExpression q, IList<Identifier> names)
    {
        while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
        while (q is QueryParenthesisExpression qp) q = qp.QueryExpression;
        if (q is not QuerySpecification qs) return;
        var cols = new Dictionary<string, ColumnType?>();
        int i = 0;
        foreach (var e in qs.SelectElements)
        {
            if (e is not SelectScalarExpression se) return; // * : unknown
            var n = i < names.Count ? names[i].Value : se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers[^1].Value : null);
            i++;
            if (n != null) cols.TryAdd(n.ToLowerInvariant(), Guess(se.Expression));
        }
        derivedCols[name.ToLowerInvariant()] = cols;
    }

    static bool RefersTo(TSqlFragment f, string name)
    {
        var v = new NamedRefVisitor(name);
        f.Accept(v);
        return v.Found;
    }

    sealed class NamedRefVisitor : TSqlFragmentVisitor
    {
        readonly string name; public bool Found;
        public NamedRefVisitor(string n) { name = n; }
        public override void Visit(NamedTableReference node)
        {
            if (string.Equals(node.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase)) Found = true;
        }
    }

    string Select(SelectStatement s, PgStatement r)
    {
        var ctes = Ctes(s.WithCtesAndXmlNamespaces);
        var q = s.QueryExpression;
        // SELECT @v = ...
        if (q is QuerySpecification qs && qs.SelectElements.Count > 0 && qs.SelectElements.All(e => e is SelectSetVariable))
        {
            r.Assign = new List<string>();
            foreach (SelectSetVariable sv in qs.SelectElements)
            {
                r.Assign.Add(sv.Variable.Name.ToLowerInvariant());
                // Compound assignment such as SELECT @v += x throws here, unlike SQL Server, which
                // accepts the compound operators when a SELECT assigns variables.
                if (sv.AssignmentKind != AssignmentKind.Equals) throw new TranslateError("compound assignment in SELECT");
            }
            return ctes + Query(q);
        }
        if (s.Into != null)
        {
            var name = s.Into.BaseIdentifier.Value;
            var sql = Query(q);
            if (name.StartsWith("#"))
            {
                r.CreatesTemp = name.ToLowerInvariant();
                return "CREATE TEMP TABLE " + Q(name) + " AS " + ctes + sql;
            }
            r.TargetTable = name;
            return "CREATE TABLE " + Q(name) + " AS " + ctes + sql;
        }
        r.ReturnsRows = true;
        return ctes + Query(q);
    }

    /// <summary>A view's query: its column names are kept lower-case like every other name.</summary>
    public string ViewQuery(SelectStatement s)
    {
        depth = 1;
        var sql = Ctes(s.WithCtesAndXmlNamespaces) + Query(s.QueryExpression);
        if (Vars.Count > 0) throw new TranslateError("variables in a view");
        return sql;
    }

    // ---------------------------------------------------------------- queries

    public string Query(QueryExpression q)
    {
        switch (q)
        {
            case QuerySpecification qs:
                return Spec(qs);
            case QueryParenthesisExpression p:
                {
                    var inner = "(" + Query(p.QueryExpression) + ")";
                    return inner + OrderOffset(q.OrderByClause, q.OffsetClause, null);
                }
            case BinaryQueryExpression b:
                {
                    bool top = depth == 0;
                    var first = Query(b.FirstQueryExpression);
                    int save = depth; depth++;
                    var second = Query(b.SecondQueryExpression);
                    depth = save;
                    var op = b.BinaryQueryExpressionType switch
                    {
                        BinaryQueryExpressionType.Union => "UNION",
                        BinaryQueryExpressionType.Except => "EXCEPT",
                        _ => "INTERSECT",
                    };
                    if (b.All) op += " ALL";
                    // parenthesize operands that carry their own ORDER BY / LIMIT
                    if (b.FirstQueryExpression is QuerySpecification f1 && (f1.TopRowFilter != null || f1.OrderByClause != null)) first = "(" + first + ")";
                    if (b.SecondQueryExpression is QuerySpecification f2 && (f2.TopRowFilter != null || f2.OrderByClause != null)) second = "(" + second + ")";
                    var sql = first + " " + op + " " + second;
                    var saveSel = selectAliases;
                    if (top)
                    {
                        // ORDER BY of a UNION names the first query's output columns
                        QueryExpression lq = b;
                        while (lq is BinaryQueryExpression lb) lq = lb.FirstQueryExpression;
                        while (lq is QueryParenthesisExpression qp) lq = qp.QueryExpression;
                        if (lq is QuerySpecification ls)
                        {
                            selectAliases = new Dictionary<string, string>();
                            foreach (var e in ls.SelectElements.OfType<SelectScalarExpression>())
                            {
                                var al = e.ColumnName?.Value ?? (e.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers[^1].Value : null);
                                if (al != null) selectAliases.TryAdd(al.ToLowerInvariant(), al);
                            }
                        }
                    }
                    var tail = OrderOffset(b.OrderByClause, b.OffsetClause, null);
                    selectAliases = saveSel;
                    return sql + tail;
                }
        }
        throw new TranslateError("query not supported: " + q.GetType().Name);
    }

    string Spec(QuerySpecification qs)
    {
        bool top = depth == 0;
        depth++;
        try
        {
            var sb = new StringBuilder("SELECT ");
            if (qs.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
            // FROM first so that aliases are known for type guesses
            string? from = null;
            if (qs.FromClause != null) from = string.Join(", ", qs.FromClause.TableReferences.Select(TableRef));
            var items = new List<string>();
            var aliasMap = new Dictionary<string, string>();
            var targets = insertTargets;
            insertTargets = null;
            foreach (var e in qs.SelectElements)
            {
                switch (e)
                {
                    case SelectScalarExpression se:
                        {
                            var x = targets != null && items.Count < targets.Count ? Assigned(targets[items.Count].Table, targets[items.Count].Column, se.Expression) : Expr(se.Expression);
                            string? alias = se.ColumnName?.Value;
                            if (alias == null && se.Expression is ColumnReferenceExpression cr && cr.ColumnType == Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Regular)
                                alias = cr.MultiPartIdentifier.Identifiers[^1].Value;
                            if (alias != null)
                            {
                                cat.CaseMap.TryAdd(alias.ToLowerInvariant(), alias);
                                if (top) { items.Add(x + " AS " + QExact(alias)); Aliases.Add(alias); aliasMap[alias.ToLowerInvariant()] = alias; }
                                else items.Add(x + " AS " + Q(alias));
                            }
                            else if (top) items.Add(x + " AS \"__nn\"");
                            else items.Add(x);
                            break;
                        }
                    case SelectStarExpression star:
                        items.Add(star.Qualifier == null ? "*" : QualifierSql(star.Qualifier.Identifiers) + ".*");
                        if (top)
                        {
                            StarNames ??= new Dictionary<string, string>();
                            var tables = star.Qualifier == null ? aliasTables.Values.ToList()
                                : aliasTables.TryGetValue(star.Qualifier.Identifiers[^1].Value.ToLowerInvariant(), out var qt) ? new List<string> { qt } : new List<string>();
                            foreach (var t in tables)
                                if (cat.Tables.TryGetValue(t.ToLowerInvariant(), out var sti))
                                    foreach (var c in sti.Columns) StarNames.TryAdd(c.Name.ToLowerInvariant(), c.Name);
                        }
                        break;
                    case SelectSetVariable sv:
                        items.Add(Expr(sv.Expression) + " AS \"__a" + items.Count + "\"");
                        break;
                }
            }
            sb.Append(string.Join(", ", items));
            if (from != null) sb.Append(" FROM ").Append(from);
            if (qs.WhereClause?.SearchCondition != null) sb.Append(" WHERE ").Append(Bool(qs.WhereClause.SearchCondition));
            if (qs.GroupByClause != null)
            {
                var g = new List<string>();
                foreach (var gs in qs.GroupByClause.GroupingSpecifications)
                {
                    // Only plain expressions are accepted in GROUP BY, so ROLLUP, CUBE and
                    // GROUPING SETS throw in this stub; SQL Server supports all three.
                    if (gs is ExpressionGroupingSpecification eg) g.Add(Expr(eg.Expression));
                    else throw new TranslateError("grouping not supported: " + gs.GetType().Name);
                }
                sb.Append(" GROUP BY ").Append(string.Join(", ", g));
            }
            if (qs.HavingClause != null) sb.Append(" HAVING ").Append(Bool(qs.HavingClause.SearchCondition));
            var saveSel = selectAliases;
            if (top) selectAliases = aliasMap;
            sb.Append(OrderOffset(qs.OrderByClause, qs.OffsetClause, qs.TopRowFilter));
            selectAliases = saveSel;
            return sb.ToString();
        }
        finally { depth--; }
    }

    /// <summary>SQL Server sorts NULLs as the lowest values.</summary>
    static string Dir(ExpressionWithSortOrder o) => o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " NULLS FIRST";

    string OrderOffset(OrderByClause? ob, OffsetClause? off, TopRowFilter? top)
    {
        var sb = new StringBuilder();
        if (ob != null && ob.OrderByElements.Count > 0)
        {
            sb.Append(" ORDER BY ");
            sb.Append(string.Join(", ", ob.OrderByElements.Select(o =>
            {
                string x;
                if (selectAliases != null && o.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier?.Count == 1
                    && selectAliases.TryGetValue(cr.MultiPartIdentifier.Identifiers[0].Value.ToLowerInvariant(), out var al))
                    x = QExact(al);
                else x = Expr(o.Expression);
                return x + Dir(o);
            })));
        }
        // TOP n PERCENT adds no LIMIT, so every row comes back, whereas SQL Server returns that
        // percentage of the rows. TOP ... WITH TIES is not checked and acts as a plain TOP, while
        // SQL Server also returns rows that tie with the last one.
        if (top != null && !top.Percent)
            sb.Append(" LIMIT ").Append(Expr(top.Expression));
        if (off != null)
        {
            sb.Append(" OFFSET ").Append(Expr(off.OffsetExpression));
            if (off.FetchExpression != null) sb.Append(" LIMIT ").Append(Expr(off.FetchExpression));
        }
        return sb.ToString();
    }

    // ---------------------------------------------------------------- table references

    string TableName(SchemaObjectName n, out string defaultAlias)
    {
        var bas = n.BaseIdentifier.Value;
        var schema = n.SchemaIdentifier?.Value?.ToLowerInvariant();
        defaultAlias = bas;
        if (schema == "sys")
        {
            switch (bas.ToLowerInvariant())
            {
                case "tables": return "__sys_tables";
                case "objects": return "__sys_objects";
                case "procedures": return "__sys_procedures";
                case "views": return "__sys_views";
                case "columns": return "__sys_columns";
                // sys.all_objects reads the same table as sys.objects here, while in SQL Server
                // all_objects also lists system objects.
                case "all_objects": return "__sys_objects";
            }
        }
        if (schema == "information_schema")
        {
            switch (bas.ToLowerInvariant())
            {
                case "columns": return "__is_columns";
                case "tables": return "__is_tables";
                case "routines": return "__is_routines";
            }
        }
        // Apart from the sys and information_schema names above, the schema is dropped, so dbo.t
        // and s.t both become "t". SQL Server treats them as two different objects.
        aliasTables[bas.ToLowerInvariant()] = bas;
        return Q(bas);
    }

    string TableRef(TableReference t)
    {
        switch (t)
        {
            case NamedTableReference n:
                {
                    var name = TableName(n.SchemaObject, out var def);
                    if (n.Alias != null)
                    {
                        aliasTables[n.Alias.Value.ToLowerInvariant()] = n.SchemaObject.BaseIdentifier.Value;
                        return name + " AS " + Q(n.Alias.Value);
                    }
                    if (name.StartsWith("__")) return name + " AS " + Q(def);
                    return name;
                }
            case VariableTableReference v:
                {
                    HasTableVars = true;
                    var tok = TableVarToken(v.Variable.Name);
                    var tva = v.Alias?.Value ?? v.Variable.Name;
                    aliasTables[tva.ToLowerInvariant()] = tva;
                    if (TableVarColumns?.Invoke(v.Variable.Name.ToLowerInvariant()) is { } tvc)
                    {
                        var dcs = new Dictionary<string, ColumnType?>();
                        foreach (var c in tvc) dcs.TryAdd(c.Name.ToLowerInvariant(), c.Type);
                        derivedCols[tva.ToLowerInvariant()] = dcs;
                    }
                    return tok + (v.Alias != null ? " AS " + Q(v.Alias.Value) : " AS " + Q(v.Variable.Name));
                }
            case QualifiedJoin j:
                {
                    var kind = j.QualifiedJoinType switch
                    {
                        QualifiedJoinType.Inner => "INNER JOIN",
                        QualifiedJoinType.LeftOuter => "LEFT JOIN",
                        QualifiedJoinType.RightOuter => "RIGHT JOIN",
                        _ => "FULL JOIN",
                    };
                    return TableRef(j.FirstTableReference) + " " + kind + " " + TableRef(j.SecondTableReference) + " ON " + Bool(j.SearchCondition);
                }
            case UnqualifiedJoin u:
                {
                    var a = TableRef(u.FirstTableReference);
                    var b = TableRef(u.SecondTableReference);
                    return u.UnqualifiedJoinType switch
                    {
                        UnqualifiedJoinType.CrossJoin => a + " CROSS JOIN " + b,
                        UnqualifiedJoinType.CrossApply => a + " CROSS JOIN LATERAL " + b,
                        UnqualifiedJoinType.OuterApply => a + " LEFT JOIN LATERAL " + b + " ON true",
                        _ => throw new TranslateError("join not supported"),
                    };
                }
            case JoinParenthesisTableReference jp:
                return "(" + TableRef(jp.Join) + ")";
            case QueryDerivedTable d:
                {
                    depth++;
                    var sql = "(" + Query(d.QueryExpression) + ")";
                    depth--;
                    var alias = d.Alias?.Value ?? "__dt";
                    aliasTables[alias.ToLowerInvariant()] = alias;
                    DerivedColumns(alias, d.QueryExpression, d.Columns);
                    var cols = d.Columns.Count > 0 ? "(" + string.Join(", ", d.Columns.Select(c => Q(c.Value))) + ")" : "";
                    return sql + " AS " + Q(alias) + cols;
                }
            case InlineDerivedTable idt:
                {
                    var rows = idt.RowValues.Select(rv => "(" + string.Join(", ", rv.ColumnValues.Select(Expr)) + ")");
                    var alias = idt.Alias?.Value ?? "__v";
                    var cols = idt.Columns.Count > 0 ? "(" + string.Join(", ", idt.Columns.Select(c => Q(c.Value))) + ")" : "";
                    return "(VALUES " + string.Join(", ", rows) + ") AS " + Q(alias) + cols;
                }
            case SchemaObjectFunctionTableReference f:
                return TableFunction(f.SchemaObject.BaseIdentifier.Value, f.Parameters, f.Alias?.Value, f.Columns);
            case GlobalFunctionTableReference g:
                return TableFunction(g.Name.Value, g.Parameters, g.Alias?.Value, null);
            case PivotedTableReference p:
                return Pivot(p);
        }
        throw new TranslateError("table reference not supported: " + t.GetType().Name);
    }

    string TableFunction(string name, IList<ScalarExpression> args, string? alias, IList<Identifier>? columns)
    {
        var ln = name.ToLowerInvariant();
        if (ln == "string_split")
        {
            var a = alias ?? "string_split";
            aliasTables[a.ToLowerInvariant()] = "string_split";
            // The ordinal column is added whenever a third argument is present, whatever its
            // value. SQL Server returns it only when enable_ordinal is 1. Any separator length is
            // accepted here, while SQL Server allows a single character only.
            var ord = args.Count > 2 ? ", x.n::int AS ordinal" : "";
            return "(SELECT x.v::citext AS value" + ord + " FROM unnest(string_to_array(CAST(" + Expr(args[0]) + " AS text), CAST(" + Expr(args[1]) + " AS text))) WITH ORDINALITY AS x(v, n)) AS " + Q(a);
        }
        if (cat.Funcs.TryGetValue(ln, out var fd) && fd.Inline != null)
        {
            // expand an inline table-valued function as a derived table
            var map = new Dictionary<string, string>();
            for (int i = 0; i < fd.Params.Count; i++)
                map[fd.Params[i].Name] = i < args.Count && args[i] is not DefaultLiteral ? "(" + Expr(args[i]) + ")" : (fd.Params[i].Default != null ? Expr(fd.Params[i].Default!) : "NULL");
            var save = VarSql;
            VarSql = k => map.TryGetValue(k, out var s) ? s : save?.Invoke(k);
            depth++;
            var sql = Ctes(fd.Inline.WithCtesAndXmlNamespaces) + Query(fd.Inline.QueryExpression);
            depth--;
            VarSql = save;
            var a = alias ?? name;
            return "(" + sql + ") AS " + Q(a);
        }
        // Only string_split and inline table-valued functions from the catalog are expanded.
        // Multi-statement table-valued functions and other rowset functions throw here, while SQL
        // Server runs them.
        throw new TranslateError("table function not supported: " + name);
    }

    /// <summary>
    /// PIVOT always throws in this stub, though SQL Server supports it. The lines above only sketch
    /// a translation that is not carried out.
    /// </summary>
    string Pivot(PivotedTableReference p)
    {
        // SELECT * FROM src PIVOT (AGG(val) FOR col IN ([a],[b])) AS p
        // → (SELECT <other cols>, AGG(val) FILTER (WHERE col = 'a') AS "a", ... FROM src GROUP BY <other cols>) AS p
        throw new TranslateError("PIVOT not supported");
    }

    // ---------------------------------------------------------------- data statements

    string Target(TableReference t, out string? tableName)
    {
        tableName = null;
        switch (t)
        {
            case NamedTableReference n:
                tableName = n.SchemaObject.BaseIdentifier.Value;
                aliasTables[tableName.ToLowerInvariant()] = tableName;
                return Q(tableName);
            case VariableTableReference v:
                HasTableVars = true;
                return TableVarToken(v.Variable.Name);
        }
        throw new TranslateError("target not supported: " + t.GetType().Name);
    }

    string OutputList(OutputClause? oc, PgStatement r, bool withIdentity, string? identity)
    {
        var items = new List<string>();
        if (oc != null)
        {
            outputAliases = new HashSet<string> { "inserted", "deleted" };
            depth = 0;
            foreach (var e in oc.SelectColumns)
            {
                if (e is SelectScalarExpression se)
                {
                    var x = Expr(se.Expression);
                    string? alias = se.ColumnName?.Value;
                    if (alias == null && se.Expression is ColumnReferenceExpression cr) alias = cr.MultiPartIdentifier.Identifiers[^1].Value;
                    if (alias != null) { items.Add(x + " AS " + QExact(alias)); Aliases.Add(alias); }
                    else items.Add(x + " AS \"__nn\"");
                }
                else if (e is SelectStarExpression) items.Add("*");
            }
            outputAliases = null;
            r.ReturnsRows = true;
        }
        if (withIdentity && identity != null)
        {
            items.Add(Q(identity) + " AS \"__identity\"");
            r.ReturnsIdentity = true;
        }
        return items.Count == 0 ? "" : " RETURNING " + string.Join(", ", items);
    }

    string Insert(InsertSpecification s, WithCtesAndXmlNamespaces? w, PgStatement r)
    {
        // OUTPUT ... INTO throws here for INSERT, UPDATE and DELETE alike, whereas SQL Server can
        // write the OUTPUT rows into a table or table variable.
        if (s.OutputIntoClause != null) throw new TranslateError("OUTPUT INTO not supported");
        var target = Target(s.Target, out var tn);
        r.TargetTable = tn;
        var sb = new StringBuilder();
        sb.Append(Ctes(w));
        sb.Append("INSERT INTO ").Append(target);
        if (s.Columns.Count > 0)
            sb.Append(" (").Append(string.Join(", ", s.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers[^1].Value)))).Append(')');
        depth = 1;
        switch (s.InsertSource)
        {
            case ValuesInsertSource v when v.IsDefaultValues:
                sb.Append(" DEFAULT VALUES");
                break;
            case ValuesInsertSource v:
                {
                    // without a column list the values go to the columns in order, the identity column left out
                    var names = s.Columns.Count > 0 ? s.Columns.Select(c => c.MultiPartIdentifier.Identifiers[^1].Value).ToList()
                        : tn != null && cat.Tables.TryGetValue(tn.ToLowerInvariant(), out var vti) ? vti.Columns.Where(c => !c.Identity).Select(c => c.Name).ToList() : new List<string>();
                    sb.Append(" VALUES ").Append(string.Join(", ", v.RowValues.Select(rv => "(" + string.Join(", ", rv.ColumnValues.Select((cv, i) =>
                        i < names.Count ? Assigned(tn, names[i], cv) : InsertValue(cv))) + ")")));
                    break;
                }
            case SelectInsertSource sel:
                if (s.Columns.Count > 0 && tn != null) insertTargets = s.Columns.Select(c => ((string?)tn, c.MultiPartIdentifier.Identifiers[^1].Value)).ToList();
                sb.Append(' ').Append(Query(sel.Select));
                insertTargets = null;
                break;
            default:
                throw new TranslateError("insert source not supported: " + s.InsertSource.GetType().Name);
        }
        string? ident = null;
        if (tn != null && cat.Tables.TryGetValue(tn.ToLowerInvariant(), out var ti)) ident = ti.Identity;
        sb.Append(OutputList(s.OutputClause, r, true, ident));
        return sb.ToString();
    }

    string InsertValue(ScalarExpression e) => e is DefaultLiteral ? "DEFAULT" : Expr(e);

    /// <summary>A value stored into a column takes the column's type (SQL Server converts implicitly).</summary>
    string Assigned(string? table, string column, ScalarExpression e)
    {
        if (e is DefaultLiteral) return "DEFAULT";
        var x = Expr(e);
        if (table == null) return x;
        var t = cat.Tables.TryGetValue(table.ToLowerInvariant(), out var ti)
            ? ti.Columns.FirstOrDefault(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)).Type : null;
        if (t == null || e is ColumnReferenceExpression) return x;
        if (t.Kind == SqlKind.Bit && e is IntegerLiteral il) return il.Value.Trim() == "0" ? "false" : "true";
        if (e is NullLiteral) return "NULL";
        if (EngineTypes.IsString(t.Kind)) return x;
        var src = Guess(e);
        if (src != null && src.Kind == t.Kind) return x;
        if (t.Kind == SqlKind.Bit && src != null && IsNumeric(src.Kind)) return "CAST(" + x + " AS boolean)";
        // a string converts as SQL Server converts it: '' is 0 or 1900-01-01
        if (t.Kind is SqlKind.Int or SqlKind.BigInt or SqlKind.SmallInt or SqlKind.TinyInt && (src == null || EngineTypes.IsString(src.Kind)))
            return "CAST(" + (t.Kind == SqlKind.BigInt ? "tsql_tobigint" : "tsql_toint") + "(CAST(" + x + " AS text)) AS " + EngineTypes.PgType(t) + ")";
        if (t.Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.SmallDateTime or SqlKind.Date && src != null && EngineTypes.IsString(src.Kind))
            return "CAST(tsql_parsedate(CAST(" + x + " AS text), 0) AS " + EngineTypes.PgType(t) + ")";
        if (src != null && EngineTypes.IsString(src.Kind) || src == null && (e is CaseExpression || e is CoalesceExpression || e is FunctionCall || e is VariableReference || e is IIfCall))
            return "CAST(CAST(" + x + " AS text) AS " + EngineTypes.PgType(t) + ")";
        return x;
    }

    /// <summary>For INSERT ... SELECT: the target columns' types, applied to the select list.</summary>
    List<(string? Table, string Column)>? insertTargets;

    string? setTable;

    string SetClauses(IList<SetClause> sets)
    {
        var list = new List<string>();
        foreach (var sc in sets)
        {
            if (sc is AssignmentSetClause a)
            {
                // Assigning a variable in an UPDATE SET list (SET @v = col or SET @v = col = x)
                // throws here; SQL Server allows both forms.
                if (a.Variable != null) throw new TranslateError("SET @var = in UPDATE not supported");
                var col = Q(a.Column.MultiPartIdentifier.Identifiers[^1].Value);
                var val = a.AssignmentKind == AssignmentKind.Equals ? Assigned(setTable, a.Column.MultiPartIdentifier.Identifiers[^1].Value, a.NewValue) : Expr(a.NewValue);
                // Only =, +=, -=, *= and /= are mapped. %=, &=, |= and ^= fall to the throw,
                // though SQL Server accepts them in UPDATE SET.
                val = a.AssignmentKind switch
                {
                    AssignmentKind.Equals => val,
                    AssignmentKind.AddEquals => col + " + " + val,
                    AssignmentKind.SubtractEquals => col + " - " + val,
                    AssignmentKind.MultiplyEquals => col + " * " + val,
                    AssignmentKind.DivideEquals => col + " / " + val,
                    _ => throw new TranslateError("assignment not supported"),
                };
                list.Add(col + " = " + val);
            }
            else throw new TranslateError("set clause not supported: " + sc.GetType().Name);
        }
        return string.Join(", ", list);
    }

    /// <summary>For UPDATE/DELETE with FROM: finds the FROM entry that the target names.</summary>
    (string? Alias, string? Table) FindTarget(TableReference target, FromClause from)
    {
        if (target is not NamedTableReference nt) return (null, null);
        var name = nt.SchemaObject.BaseIdentifier.Value;
        string? alias = null, table = null;
        void Walk(TableReference t)
        {
            switch (t)
            {
                case NamedTableReference n:
                    if (n.Alias != null && string.Equals(n.Alias.Value, name, StringComparison.OrdinalIgnoreCase) && nt.SchemaObject.SchemaIdentifier == null)
                    { alias = n.Alias.Value; table = n.SchemaObject.BaseIdentifier.Value; }
                    else if (alias == null && n.Alias == null && string.Equals(n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase))
                    { alias = n.SchemaObject.BaseIdentifier.Value; table = alias; }
                    else if (alias == null && string.Equals(n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase))
                    { alias = n.Alias!.Value; table = name; }
                    break;
                case QualifiedJoin j: Walk(j.FirstTableReference); Walk(j.SecondTableReference); break;
                case UnqualifiedJoin u: Walk(u.FirstTableReference); Walk(u.SecondTableReference); break;
                case JoinParenthesisTableReference p: Walk(p.Join); break;
            }
        }
        foreach (var t in from.TableReferences) Walk(t);
        return (alias, table);
    }

    string Update(UpdateSpecification s, WithCtesAndXmlNamespaces? w, PgStatement r)
    {
        if (s.OutputIntoClause != null) throw new TranslateError("OUTPUT INTO not supported");
        var ctes = Ctes(w);
        depth = 1;
        if (s.FromClause == null || s.FromClause.TableReferences.Count == 0)
        {
            var target = Target(s.Target, out var tn);
            r.TargetTable = tn;
            setTable = tn;
            var sb = new StringBuilder(ctes + "UPDATE " + target + " SET " + SetClauses(s.SetClauses));
            if (s.WhereClause?.SearchCondition != null) sb.Append(" WHERE ").Append(Bool(s.WhereClause.SearchCondition));
            // UPDATE TOP (n) throws here, while SQL Server updates up to n rows. The check runs
            // only when the UPDATE has no FROM clause, so UPDATE TOP with FROM is translated
            // without any limit.
            if (s.TopRowFilter != null) throw new TranslateError("UPDATE TOP not supported");
            sb.Append(OutputList(s.OutputClause, r, false, null));
            return sb.ToString();
        }
        else
        {
            var (alias, table) = FindTarget(s.Target, s.FromClause);
            string targetSql;
            if (table != null) { targetSql = Q(table); r.TargetTable = table; }
            else targetSql = Target(s.Target, out r.TargetTable);
            if (alias == null) throw new TranslateError("UPDATE target not found in FROM");
            QualifyFor(table ?? alias, alias);
            var from = string.Join(", ", s.FromClause.TableReferences.Select(TableRef));
            setTable = table;
            var sets = SetClauses(s.SetClauses);
            var sb = new StringBuilder(ctes + "UPDATE " + targetSql + " AS \"__t\" SET " + sets + " FROM " + from + " WHERE \"__t\".ctid = " + Q(alias) + ".ctid");
            if (s.WhereClause?.SearchCondition != null) sb.Append(" AND (").Append(Bool(s.WhereClause.SearchCondition)).Append(')');
            qualifyCols = null;
            sb.Append(OutputList(s.OutputClause, r, false, null));
            return sb.ToString();
        }
    }

    void QualifyFor(string table, string alias)
    {
        if (!cat.Tables.TryGetValue(table.ToLowerInvariant(), out var ti)) { qualifyCols = null; return; }
        qualifyCols = new Dictionary<string, string>();
        foreach (var c in ti.Columns) qualifyCols[c.Name.ToLowerInvariant()] = alias;
    }

    string Delete(DeleteSpecification s, WithCtesAndXmlNamespaces? w, PgStatement r)
    {
        if (s.OutputIntoClause != null) throw new TranslateError("OUTPUT INTO not supported");
        var ctes = Ctes(w);
        depth = 1;
        // DELETE TOP (n) throws in this stub, while SQL Server deletes up to n rows.
        if (s.TopRowFilter != null) throw new TranslateError("DELETE TOP not supported");
        if (s.FromClause == null || s.FromClause.TableReferences.Count == 0)
        {
            var target = Target(s.Target, out var tn);
            r.TargetTable = tn;
            var sb = new StringBuilder(ctes + "DELETE FROM " + target);
            if (s.WhereClause?.SearchCondition != null) sb.Append(" WHERE ").Append(Bool(s.WhereClause.SearchCondition));
            sb.Append(OutputList(s.OutputClause, r, false, null));
            return sb.ToString();
        }
        else
        {
            var (alias, table) = FindTarget(s.Target, s.FromClause);
            string targetSql;
            if (table != null) { targetSql = Q(table); r.TargetTable = table; }
            else targetSql = Target(s.Target, out r.TargetTable);
            if (alias == null)
            {
                // DELETE FROM t FROM t (single table named twice)
                throw new TranslateError("DELETE target not found in FROM");
            }
            QualifyFor(table ?? alias, alias);
            var from = string.Join(", ", s.FromClause.TableReferences.Select(TableRef));
            var sb = new StringBuilder(ctes + "DELETE FROM " + targetSql + " AS \"__t\" USING " + from + " WHERE \"__t\".ctid = " + Q(alias) + ".ctid");
            if (s.WhereClause?.SearchCondition != null) sb.Append(" AND (").Append(Bool(s.WhereClause.SearchCondition)).Append(')');
            qualifyCols = null;
            sb.Append(OutputList(s.OutputClause, r, false, null));
            return sb.ToString();
        }
    }

    string Merge(MergeSpecification s, WithCtesAndXmlNamespaces? w, PgStatement r)
    {
        // MERGE with OUTPUT throws here; SQL Server allows OUTPUT, including $action, on MERGE.
        if (s.OutputClause != null || s.OutputIntoClause != null) throw new TranslateError("MERGE OUTPUT not supported");
        var ctes = Ctes(w);
        depth = 1;
        var target = Target(s.Target, out var tn);
        r.TargetTable = tn;
        var sb = new StringBuilder(ctes + "MERGE INTO " + target);
        if (s.TableAlias != null) { sb.Append(" AS ").Append(Q(s.TableAlias.Value)); aliasTables[s.TableAlias.Value.ToLowerInvariant()] = tn ?? ""; }
        sb.Append(" USING ").Append(TableRef(s.TableReference));
        sb.Append(" ON ").Append(Bool(s.SearchCondition));
        foreach (var a in s.ActionClauses)
        {
            switch (a.Condition)
            {
                case MergeCondition.Matched: sb.Append(" WHEN MATCHED"); break;
                case MergeCondition.NotMatched:
                case MergeCondition.NotMatchedByTarget: sb.Append(" WHEN NOT MATCHED"); break;
                // WHEN NOT MATCHED BY SOURCE throws in this stub, whereas SQL Server supports it
                // for updating or deleting target rows that have no source match.
                default: throw new TranslateError("WHEN NOT MATCHED BY SOURCE not supported");
            }
            if (a.SearchCondition != null) sb.Append(" AND ").Append(Bool(a.SearchCondition));
            sb.Append(" THEN ");
            switch (a.Action)
            {
                case UpdateMergeAction u: setTable = tn; sb.Append("UPDATE SET ").Append(SetClauses(u.SetClauses)); break;
                case DeleteMergeAction: sb.Append("DELETE"); break;
                case InsertMergeAction i:
                    sb.Append("INSERT");
                    if (i.Columns.Count > 0) sb.Append(" (").Append(string.Join(", ", i.Columns.Select(c => Q(c.MultiPartIdentifier.Identifiers[^1].Value)))).Append(')');
                    if (i.Source is ValuesInsertSource v && !v.IsDefaultValues)
                        sb.Append(" VALUES ").Append(string.Join(", ", v.RowValues.Select(rv => "(" + string.Join(", ", rv.ColumnValues.Select((cv, k) =>
                            k < i.Columns.Count ? Assigned(tn, i.Columns[k].MultiPartIdentifier.Identifiers[^1].Value, cv) : InsertValue(cv))) + ")")));
                    else sb.Append(" DEFAULT VALUES");
                    break;
            }
        }
        return sb.ToString();
    }
}
