// SQL Server stand-in (not SQL Server): translation of T-SQL scalar and boolean expressions and built-in
// functions into PostgreSQL.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed partial class Gen
{
    // ---------------------------------------------------------------- boolean expressions

    public string Bool(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
                {
                    var op = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=",
                        BooleanComparisonType.GreaterThan => ">",
                        BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=",
                        BooleanComparisonType.LessThanOrEqualTo => "<=",
                        BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => "<>",
                        BooleanComparisonType.NotLessThan => ">=",
                        BooleanComparisonType.NotGreaterThan => "<=",
                        _ => throw new TranslateError("comparison not supported"),
                    };
                    var (l, r) = Pair(c.FirstExpression, c.SecondExpression);
                    return l + " " + op + " " + r;
                }
            case BooleanBinaryExpression bb:
                return Bool(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(bb.SecondExpression);
            case BooleanNotExpression n:
                return "NOT (" + Bool(n.Expression) + ")";
            case BooleanParenthesisExpression p:
                return "(" + Bool(p.Expression) + ")";
            case BooleanIsNullExpression isn:
                return Expr(isn.Expression) + (isn.IsNot ? " IS NOT NULL" : " IS NULL");
            case InPredicate inp:
                {
                    var x = Expr(inp.Expression);
                    string list;
                    if (inp.Subquery != null) { depth++; list = Query(inp.Subquery.QueryExpression); depth--; }
                    else
                    {
                        var ty = Guess(inp.Expression);
                        list = string.Join(", ", inp.Values.Select(v => ty?.Kind == SqlKind.Bit ? BitLiteral(v) : Expr(v)));
                    }
                    return x + (inp.NotDefined ? " NOT IN (" : " IN (") + list + ")";
                }
            case LikePredicate lk:
                {
                    // LIKE goes to PostgreSQL's LIKE on citext, which has no [ ] character
                    // classes, so a pattern such as '[a-c]%' matches literal brackets here instead
                    // of a range as in SQL Server.
                    var s = "CAST(" + Expr(lk.FirstExpression) + " AS citext)" + (lk.NotDefined ? " NOT LIKE " : " LIKE ") + "CAST(" + Expr(lk.SecondExpression) + " AS citext)";
                    if (lk.EscapeExpression != null) s += " ESCAPE " + Expr(lk.EscapeExpression);
                    return s;
                }
            case ExistsPredicate ex:
                {
                    depth++;
                    var q = Query(ex.Subquery.QueryExpression);
                    depth--;
                    return "EXISTS (" + q + ")";
                }
            case BooleanTernaryExpression t:
                {
                    var not = t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT" : "";
                    return Expr(t.FirstExpression) + not + " BETWEEN " + Expr(t.SecondExpression) + " AND " + Expr(t.ThirdExpression);
                }
            case SubqueryComparisonPredicate sc:
                {
                    var op = sc.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => "=",
                        BooleanComparisonType.GreaterThan => ">",
                        BooleanComparisonType.LessThan => "<",
                        BooleanComparisonType.GreaterThanOrEqualTo => ">=",
                        BooleanComparisonType.LessThanOrEqualTo => "<=",
                        _ => "<>",
                    };
                    depth++;
                    var q = Query(sc.Subquery.QueryExpression);
                    depth--;
                    var kind = sc.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.All ? "ALL" : "ANY";
                    return Expr(sc.Expression) + " " + op + " " + kind + " (" + q + ")";
                }
        }
        throw new TranslateError("condition not supported: " + b.GetType().Name);
    }

    /// <summary>Both sides of a comparison: a BIT side against an integer literal compares as boolean.</summary>
    (string, string) Pair(ScalarExpression a, ScalarExpression b)
    {
        var ta = Guess(a); var tb = Guess(b);
        if (ta != null && tb != null && EngineTypes.IsString(ta.Kind) && EngineTypes.IsString(tb.Kind))
            return ("CAST(" + Expr(a) + " AS citext)", "CAST(" + Expr(b) + " AS citext)");
        return (Expr(a), Expr(b));
    }

    string BitLiteral(ScalarExpression e)
    {
        if (e is IntegerLiteral il) return il.Value.Trim() == "0" ? "false" : "true";
        return Expr(e);
    }

    // ---------------------------------------------------------------- type guesses

    public ColumnType? Guess(ScalarExpression? e)
    {
        switch (e)
        {
            case null: return null;
            case StringLiteral s: return EngineTypes.Make(s.IsNational ? SqlKind.NVarChar : SqlKind.VarChar, -1);
            case IntegerLiteral: return EngineTypes.Make(SqlKind.Int);
            case NumericLiteral: return EngineTypes.Make(SqlKind.Decimal, 0, 38, 10);
            case BinaryLiteral: return EngineTypes.Make(SqlKind.VarBinary, -1);
            case VariableReference v: return varType(v.Name.ToLowerInvariant());
            case ParenthesisExpression p: return Guess(p.Expression);
            case CastCall c: return EngineTypes.FromDataType(c.DataType);
            case ConvertCall c: return EngineTypes.FromDataType(c.DataType);
            case TryCastCall c: return EngineTypes.FromDataType(c.DataType);
            case TryConvertCall c: return EngineTypes.FromDataType(c.DataType);
            case SearchedCaseExpression sc: return Branches(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
            case SimpleCaseExpression sc: return Branches(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
            case IIfCall i: return Branches(new[] { i.ThenExpression, i.ElseExpression });
            case CoalesceExpression c:
                {
                    var t0 = Guess(c.Expressions[0]);
                    return t0 != null && EngineTypes.IsString(t0.Kind) ? t0 : Branches(c.Expressions);
                }
            case NullIfExpression n: return Guess(n.FirstExpression);
            case ColumnReferenceExpression hc when ColumnSql != null && ColumnSql.TryGetValue(hc, out var hv): return varType(hv);
            case ColumnReferenceExpression cr when cr.ColumnType == Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Regular:
                {
                    var ids = cr.MultiPartIdentifier.Identifiers;
                    string? table = null;
                    if (ids.Count >= 2) aliasTables.TryGetValue(ids[^2].Value.ToLowerInvariant(), out table);
                    else
                    {
                        foreach (var t in aliasTables.Values)
                            if (cat.Tables.TryGetValue(t.ToLowerInvariant(), out var ti) && ti.Columns.Any(c => string.Equals(c.Name, ids[0].Value, StringComparison.OrdinalIgnoreCase))
                                || derivedCols.TryGetValue(t.ToLowerInvariant(), out var dc0) && dc0.ContainsKey(ids[0].Value.ToLowerInvariant()))
                            { table = t; break; }
                    }
                    if (table != null && derivedCols.TryGetValue(table.ToLowerInvariant(), out var dc) && dc.TryGetValue(ids[^1].Value.ToLowerInvariant(), out var dt)) return dt;
                    return cat.ColumnType(table, ids[^1].Value);
                }
            case BinaryExpression be:
                {
                    var l = Guess(be.FirstExpression); var r = Guess(be.SecondExpression);
                    bool ls = l != null && EngineTypes.IsString(l.Kind), rs = r != null && EngineTypes.IsString(r.Kind);
                    // a number and a string add as numbers (see Expr)
                    if (ls && r != null && IsNumeric(r.Kind)) return r;
                    if (rs && l != null && IsNumeric(l.Kind)) return l;
                    if (ls) return l;
                    if (rs) return r;
                    return l == null || r == null ? null : Higher(l, r);
                }
            case FunctionCall f:
                {
                    switch (f.FunctionName.Value.ToLowerInvariant())
                    {
                        case "isnull": return f.Parameters.FirstOrDefault() is NullLiteral ? Guess(f.Parameters.Skip(1).FirstOrDefault()) : Guess(f.Parameters.FirstOrDefault());
                        case "count": return EngineTypes.Make(SqlKind.Int);
                        case "len": case "charindex": case "datediff": case "datepart": case "year": case "month": case "day": return EngineTypes.Make(SqlKind.Int);
                        case "sum": case "min": case "max": return Guess(f.Parameters.FirstOrDefault());
                        case "getdate": case "getutcdate": case "sysdatetime": case "dateadd": return EngineTypes.Make(SqlKind.DateTime);
                        case "hashbytes": return EngineTypes.Make(SqlKind.VarBinary, -1);
                        case "ltrim": case "rtrim": case "trim": case "upper": case "lower": case "left": case "right": case "substring": case "replace": case "concat": case "stuff": case "format": case "datename":
                            return EngineTypes.Make(SqlKind.NVarChar, -1);
                    }
                    if (cat.Funcs.TryGetValue(f.FunctionName.Value.ToLowerInvariant(), out var fd)) return fd.Returns;
                    return null;
                }
        }
        return null;
    }

    // ---------------------------------------------------------------- scalar expressions

    public string Expr(ScalarExpression e)
    {
        switch (e)
        {
            case IntegerLiteral i:
                // An integer literal outside the int range becomes bigint here, whereas SQL Server
                // types such a literal as decimal (numeric).
                return long.TryParse(i.Value, out var lv) && (lv > int.MaxValue || lv < int.MinValue) ? i.Value + "::bigint" : i.Value;
            case NumericLiteral n: return n.Value;
            case RealLiteral rl: return rl.Value + "::double precision";
            case MoneyLiteral m: return m.Value.TrimStart('$');
            case StringLiteral s: return Lit(s.Value);
            case NullLiteral: return "NULL";
            case DefaultLiteral: return "DEFAULT";
            case BinaryLiteral bl:
                {
                    var hex = bl.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? bl.Value.Substring(2) : bl.Value;
                    return "'\\x" + hex + "'::bytea";
                }
            case VariableReference v: return Var(v.Name);
            case GlobalVariableExpression g:
                {
                    var n = g.Name.ToLowerInvariant();
                    // @@VERSION, @@SERVERNAME and @@DATEFIRST are fixed values here, whereas SQL
                    // Server reports the real server and its @@DATEFIRST follows SET DATEFIRST.
                    return n switch
                    {
                        "@@rowcount" or "@@identity" or "@@error" or "@@trancount" or "@@fetch_status" => Var(n),
                        "@@spid" => "pg_backend_pid()",
                        "@@version" => "'Microsoft SQL Server stand-in on PostgreSQL'",
                        "@@servername" => "'localhost'",
                        "@@datefirst" => "7",
                        _ => throw new TranslateError("global variable not supported: " + g.Name),
                    };
                }
            case ParenthesisExpression p: return "(" + Expr(p.Expression) + ")";
            case ColumnReferenceExpression c: return Column(c);
            case UnaryExpression u:
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => "-" + Expr(u.Expression),
                    UnaryExpressionType.Positive => Expr(u.Expression),
                    _ => "~" + Expr(u.Expression),
                };
            case BinaryExpression b:
                {
                    var l = Expr(b.FirstExpression); var r = Expr(b.SecondExpression);
                    var op = b.BinaryExpressionType switch
                    {
                        BinaryExpressionType.Add => "+",
                        BinaryExpressionType.Subtract => "-",
                        BinaryExpressionType.Multiply => "*",
                        BinaryExpressionType.Divide => "/",
                        BinaryExpressionType.Modulo => "%",
                        BinaryExpressionType.BitwiseAnd => "&",
                        BinaryExpressionType.BitwiseOr => "|",
                        BinaryExpressionType.BitwiseXor => "#",
                        _ => throw new TranslateError("operator not supported"),
                    };
                    if (op == "+")
                    {
                        // The string side is cast to numeric whatever the number's type, so 1 +
                        // '1.5' gives 2.5 here, while SQL Server converts '1.5' to int and fails.
                        var lt = Guess(b.FirstExpression); var rt = Guess(b.SecondExpression);
                        bool ls = lt != null && EngineTypes.IsString(lt.Kind), rs = rt != null && EngineTypes.IsString(rt.Kind);
                        bool ln = lt != null && IsNumeric(lt.Kind), rn = rt != null && IsNumeric(rt.Kind);
                        // a number and a string add as numbers (the string converts), as SQL Server does
                        if (ln && rs) return l + " + CAST(CAST(" + r + " AS text) AS numeric)";
                        if (rn && ls) return "CAST(CAST(" + l + " AS text) AS numeric) + " + r;
                        if (ls || rs)
                        {
                            // string concatenation: NULL yields NULL; a number on one side is converted
                            return "tsql_strcat(CAST(" + l + " AS text), CAST(" + r + " AS text))";
                        }
                    }
                    return l + " " + op + " " + r;
                }
            case SearchedCaseExpression sc:
                {
                    var ct = Guess(sc);
                    var sb = new StringBuilder("CASE");
                    foreach (var w in sc.WhenClauses) sb.Append(" WHEN ").Append(Bool(w.WhenExpression)).Append(" THEN ").Append(Branch(w.ThenExpression, ct));
                    if (sc.ElseExpression != null) sb.Append(" ELSE ").Append(Branch(sc.ElseExpression, ct));
                    return sb.Append(" END").ToString();
                }
            case SimpleCaseExpression sc:
                {
                    var ct = Guess(sc);
                    var sb = new StringBuilder("CASE ").Append(Expr(sc.InputExpression));
                    foreach (var w in sc.WhenClauses) sb.Append(" WHEN ").Append(Expr(w.WhenExpression)).Append(" THEN ").Append(Branch(w.ThenExpression, ct));
                    if (sc.ElseExpression != null) sb.Append(" ELSE ").Append(Branch(sc.ElseExpression, ct));
                    return sb.Append(" END").ToString();
                }
            case IIfCall iif:
                {
                    var ct = Guess(iif);
                    return "CASE WHEN " + Bool(iif.Predicate) + " THEN " + Branch(iif.ThenExpression, ct) + " ELSE " + Branch(iif.ElseExpression, ct) + " END";
                }
            case CoalesceExpression co:
                return Coalesce(co.Expressions);
            case NullIfExpression ni:
                return "NULLIF(" + Expr(ni.FirstExpression) + ", " + Expr(ni.SecondExpression) + ")";
            case CastCall cc: return Cast(cc.Parameter, cc.DataType, null, false);
            case ConvertCall cv: return Cast(cv.Parameter, cv.DataType, cv.Style, false);
            case TryCastCall tc: return Cast(tc.Parameter, tc.DataType, null, true);
            case TryConvertCall tv: return Cast(tv.Parameter, tv.DataType, tv.Style, true);
            case ParseCall pc: return Cast(pc.StringValue, pc.DataType, null, false);
            case TryParseCall tp: return Cast(tp.StringValue, tp.DataType, null, true);
            case ScalarSubquery sq: return Subquery(sq);
            case LeftFunctionCall lf: return "left(CAST(" + Expr(lf.Parameters[0]) + " AS text), " + Expr(lf.Parameters[1]) + ")::citext";
            case RightFunctionCall rf: return "right(CAST(" + Expr(rf.Parameters[0]) + " AS text), " + Expr(rf.Parameters[1]) + ")::citext";
            case ParameterlessCall pl:
                // Every parameterless call other than CURRENT_TIMESTAMP, such as CURRENT_USER,
                // SESSION_USER or SYSTEM_USER, gives the fixed name 'dbo' here, whereas SQL Server
                // returns the actual user or login.
                return pl.ParameterlessCallType switch
                {
                    ParameterlessCallType.CurrentTimestamp => "clock_timestamp()::timestamp(3)",
                    _ => "'dbo'::citext",
                };
            case FunctionCall f: return Function(f);
            case AtTimeZoneCall: throw new TranslateError("AT TIME ZONE not supported");
        }
        throw new TranslateError("expression not supported: " + e.GetType().Name);
    }

    /// <summary>SQL Server's data type precedence: the type of a CASE, COALESCE or arithmetic result.</summary>
    static int Rank(SqlKind k) => k switch
    {
        SqlKind.DateTimeOffset => 30, SqlKind.DateTime2 => 29, SqlKind.DateTime => 28, SqlKind.SmallDateTime => 27, SqlKind.Date => 26, SqlKind.Time => 25,
        SqlKind.Float => 24, SqlKind.Real => 23, SqlKind.Decimal => 22, SqlKind.Money => 21, SqlKind.BigInt => 20, SqlKind.Int => 19,
        SqlKind.SmallInt => 18, SqlKind.TinyInt => 17, SqlKind.Bit => 16, SqlKind.NText => 15, SqlKind.Text => 14, SqlKind.Image => 13,
        SqlKind.UniqueIdentifier => 12, SqlKind.NVarChar => 11, SqlKind.NChar => 10, SqlKind.VarChar => 9, SqlKind.Char => 8, SqlKind.VarBinary => 7, SqlKind.Binary => 6,
        _ => 0,
    };

    static ColumnType? Higher(ColumnType? a, ColumnType? b) => a == null ? b : b == null ? a : Rank(b.Kind) > Rank(a.Kind) ? b : a;

    ColumnType? Branches(IEnumerable<ScalarExpression?> branches)
    {
        var list = branches.ToList();
        if (CaseIsBit(list)) return EngineTypes.Make(SqlKind.Bit);
        ColumnType? r = null;
        foreach (var b in list)
        {
            if (b == null || b is NullLiteral) continue;
            var t = Guess(b);
            if (t == null) return null; // a branch of unknown type: the literals of the others don't decide
            r = Higher(r, t);
        }
        return r;
    }

    static bool IsNumeric(SqlKind k) => k is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt or SqlKind.Decimal or SqlKind.Money or SqlKind.Float or SqlKind.Real;

    /// <summary>A branch of a CASE of type t: an integer literal of a BIT CASE is a boolean, '' of a date or number CASE converts (1900-01-01, 0).</summary>
    string Branch(ScalarExpression e, ColumnType? t)
    {
        if (t?.Kind == SqlKind.Bit) return BitLiteral(e);
        if (t != null && e is StringLiteral sl && sl.Value.Trim().Length == 0)
        {
            if (t.Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.SmallDateTime or SqlKind.Date) return "'1900-01-01'";
            if (IsNumeric(t.Kind)) return "0";
        }
        return Expr(e);
    }

    bool CaseIsBit(IEnumerable<ScalarExpression?> branches)
    {
        bool anyBit = false;
        foreach (var b in branches)
        {
            if (b == null || b is IntegerLiteral || b is NullLiteral) continue;
            var t = Guess(b);
            if (t?.Kind == SqlKind.Bit) anyBit = true;
            else return false;
        }
        return anyBit;
    }

    string Coalesce(IList<ScalarExpression> args)
    {
        var t0 = Guess(args[0]);
        var parts = new List<string>();
        for (int i = 0; i < args.Count; i++)
        {
            var a = args[i];
            if (i > 0 && t0 != null && t0.Kind == SqlKind.Bit && a is IntegerLiteral) parts.Add(BitLiteral(a));
            else if (i > 0 && t0 != null && !EngineTypes.IsString(t0.Kind) && a is StringLiteral sl)
            {
                // ISNULL(intcol, '') converts '' to the first argument's type
                if (sl.Value.Trim().Length == 0 && t0.Kind is SqlKind.Int or SqlKind.BigInt or SqlKind.SmallInt or SqlKind.TinyInt or SqlKind.Decimal or SqlKind.Money or SqlKind.Float or SqlKind.Real)
                    parts.Add("0");
                else if (sl.Value.Trim().Length == 0 && t0.Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.SmallDateTime or SqlKind.Date)
                    parts.Add("'1900-01-01'");
                else parts.Add(Expr(a));
            }
            else if (i > 0 && t0 != null && EngineTypes.IsString(t0.Kind) && Guess(a) is { } ta && !EngineTypes.IsString(ta.Kind))
                parts.Add("CAST(" + Expr(a) + " AS citext)");
            else parts.Add(Expr(a));
        }
        return "COALESCE(" + string.Join(", ", parts) + ")";
    }

    string Subquery(ScalarSubquery sq)
    {
        var q = sq.QueryExpression;
        if (q.ForClause is XmlForClause && q is QuerySpecification qs)
            return ForXmlPath(qs);
        depth++;
        var s = Query(q);
        depth--;
        return "(" + s + ")";
    }

    /// <summary>(SELECT ',' + x FROM t ORDER BY y FOR XML PATH('')) → string_agg.</summary>
    string ForXmlPath(QuerySpecification qs)
    {
        depth++;
        try
        {
            string? from = qs.FromClause != null ? string.Join(", ", qs.FromClause.TableReferences.Select(TableRef)) : null;
            var parts = new List<string>();
            // without TYPE the text comes back XML-escaped
            bool escape = qs.ForClause is XmlForClause xf && !xf.Options.Any(o => o.OptionKind == XmlForClauseOptions.Type);
            foreach (var e in qs.SelectElements)
            {
                if (e is SelectScalarExpression se && escape) parts.Add("replace(replace(replace(COALESCE(CAST(" + Expr(se.Expression) + " AS text), ''), '&', '&amp;'), '<', '&lt;'), '>', '&gt;')");
                else if (e is SelectScalarExpression se2) parts.Add("COALESCE(CAST(" + Expr(se2.Expression) + " AS text), '')");
                else throw new TranslateError("FOR XML PATH with * not supported");
            }
            var item = string.Join(" || ", parts);
            var order = qs.OrderByClause != null && qs.OrderByClause.OrderByElements.Count > 0
                ? " ORDER BY " + string.Join(", ", qs.OrderByClause.OrderByElements.Select(o => Expr(o.Expression) + Dir(o)))
                : "";
            var sb = new StringBuilder("(SELECT string_agg(" + item + ", ''" + order + ")::citext");
            if (from != null) sb.Append(" FROM ").Append(from);
            if (qs.WhereClause?.SearchCondition != null) sb.Append(" WHERE ").Append(Bool(qs.WhereClause.SearchCondition));
            if (qs.GroupByClause != null) throw new TranslateError("FOR XML PATH with GROUP BY not supported");
            return sb.Append(')').ToString();
        }
        finally { depth--; }
    }

    string Column(ColumnReferenceExpression c)
    {
        if (c.ColumnType == Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Wildcard) return "*";
        if (c.MultiPartIdentifier == null) throw new TranslateError("column not supported: " + c.ColumnType);
        if (ColumnSql != null && ColumnSql.TryGetValue(c, out var hooked)) return Var(hooked);
        var ids = c.MultiPartIdentifier.Identifiers;
        var col = ids[^1].Value;
        if (ids.Count == 1)
        {
            if (qualifyCols != null && qualifyCols.TryGetValue(col.ToLowerInvariant(), out var qa)) return Q(qa) + "." + Q(col);
            return Q(col);
        }
        var qual = ids[^2].Value;
        if (outputAliases != null && outputAliases.Contains(qual.ToLowerInvariant()))
            return Q(col);
        return QualifierSql(ids.Take(ids.Count - 1).ToList()) + "." + Q(col);
    }

    string QualifierSql(IList<Identifier> ids)
    {
        // schema.table or db.schema.table: the table name (or alias) is the last part
        var q = ids[^1].Value;
        if (q.StartsWith("@")) return Q(q);
        return Q(q);
    }

    // ---------------------------------------------------------------- casts

    string Cast(ScalarExpression arg, DataTypeReference dt, ScalarExpression? style, bool tryCast)
    {
        var t = EngineTypes.FromDataType(dt);
        if (EngineTypes.IsString(t.Kind) && dt is SqlDataTypeReference { Parameters.Count: 0 } && t.Length > 0) t.Length = 30; // CAST(x AS varchar) is varchar(30)
        var x = Expr(arg);
        var src = Guess(arg);
        int? st = style is IntegerLiteral il ? int.Parse(il.Value) : null;
        bool srcString = src != null && EngineTypes.IsString(src.Kind);
        bool srcDate = src != null && src.Kind is SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.SmallDateTime or SqlKind.Date or SqlKind.Time or SqlKind.DateTimeOffset;
        if (EngineTypes.IsString(t.Kind))
        {
            string s;
            if (style != null && srcDate)
                s = "tsql_fmtdate(CAST(" + x + " AS timestamp), " + Expr(style) + ")";
            else if (style != null && src != null && EngineTypes.IsBinary(src.Kind))
                s = st == 2 ? "upper(encode(" + x + ", 'hex'))" : "('0x' || upper(encode(" + x + ", 'hex')))";
            else if (style != null && src == null && st is >= 100 and <= 131 or >= 0 and <= 25)
                s = "tsql_fmtdate(CAST(" + x + " AS timestamp), " + Expr(style) + ")";
            else if (src?.Kind == SqlKind.Bit)
                s = "CAST(CAST(" + x + " AS integer) AS text)";
            else if (src?.Kind == SqlKind.UniqueIdentifier)
                s = "upper(CAST(" + x + " AS text))";
            else s = "CAST(" + x + " AS text)";
            if (t.Length > 0) s = "left(" + s + ", " + t.Length + ")";
            return "CAST(" + s + " AS citext)";
        }
        if (tryCast)
        {
            var inner = srcString || src == null ? "CAST(" + x + " AS text)" : null;
            if (inner != null)
            {
                switch (t.Kind)
                {
                    case SqlKind.Int: case SqlKind.SmallInt: case SqlKind.TinyInt: return "tsql_try_int(" + inner + ")";
                    case SqlKind.BigInt: return "tsql_try_bigint(" + inner + ")";
                    case SqlKind.Decimal: case SqlKind.Money: return "CAST(tsql_try_numeric(" + inner + ") AS " + EngineTypes.PgType(t) + ")";
                    case SqlKind.Float: case SqlKind.Real: return "tsql_try_float(" + inner + ")";
                    case SqlKind.Date: return "tsql_try_date(" + inner + ")";
                    case SqlKind.Time: return "tsql_try_time(" + inner + ")";
                    case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.SmallDateTime: return "tsql_try_ts(" + inner + ")";
                    case SqlKind.UniqueIdentifier: return "tsql_try_uuid(" + inner + ")";
                    case SqlKind.Bit: return "tsql_try_bit(" + inner + ")";
                }
            }
        }
        switch (t.Kind)
        {
            case SqlKind.Int:
            case SqlKind.SmallInt:
            case SqlKind.TinyInt:
                {
                    if (src != null && src.Kind is SqlKind.Int or SqlKind.SmallInt or SqlKind.TinyInt or SqlKind.BigInt)
                        return "CAST(" + x + " AS " + EngineTypes.PgType(t) + ")";
                    var arg2 = src == null ? "CAST(" + x + " AS text)" : srcString ? "CAST(" + x + " AS text)" : x;
                    if (arg is IntegerLiteral) arg2 = x;
                    var r = "tsql_toint(" + arg2 + ")";
                    // TINYINT is cast to smallint, so values outside 0 to 255 pass here, where SQL
                    // Server raises an overflow error.
                    return t.Kind == SqlKind.Int ? r : "CAST(" + r + " AS smallint)";
                }
            case SqlKind.BigInt:
                {
                    if (src != null && src.Kind is SqlKind.Int or SqlKind.SmallInt or SqlKind.TinyInt or SqlKind.BigInt) return "CAST(" + x + " AS bigint)";
                    return "tsql_tobigint(" + (src == null || srcString ? "CAST(" + x + " AS text)" : x) + ")";
                }
            case SqlKind.Bit:
                if (src?.Kind == SqlKind.Bit) return x;
                if (arg is IntegerLiteral il2) return il2.Value.Trim() == "0" ? "false" : "true";
                return "tsql_tobit(" + (src == null || srcString ? "CAST(" + x + " AS text)" : x) + ")";
            case SqlKind.Date:
            case SqlKind.DateTime:
            case SqlKind.DateTime2:
            case SqlKind.SmallDateTime:
                if (style != null && (srcString || arg is StringLiteral))
                    return "CAST(tsql_parsedate(CAST(" + x + " AS text), " + Expr(style) + ") AS " + EngineTypes.PgType(t) + ")";
                if (srcString) return "CAST(tsql_parsedate(CAST(" + x + " AS text), 0) AS " + EngineTypes.PgType(t) + ")"; // '' is 1900-01-01
                // An int becomes a count of days after 1900-01-01 for every date target, DATE
                // included, though SQL Server refuses an explicit int to date conversion.
                if (src != null && src.Kind is SqlKind.Int) return "CAST('1900-01-01'::timestamp + " + x + " * interval '1 day' AS " + EngineTypes.PgType(t) + ")";
                return "CAST(" + x + " AS " + EngineTypes.PgType(t) + ")";
            case SqlKind.Decimal:
            case SqlKind.Money:
                if (srcString) return "CAST(trim(CAST(" + x + " AS text)) AS " + EngineTypes.PgType(t) + ")";
                if (src?.Kind == SqlKind.Bit) return "CAST(CAST(" + x + " AS integer) AS " + EngineTypes.PgType(t) + ")";
                return "CAST(" + x + " AS " + EngineTypes.PgType(t) + ")";
            case SqlKind.UniqueIdentifier:
                return "CAST(CAST(" + x + " AS text) AS uuid)";
            case SqlKind.VarBinary:
            case SqlKind.Binary:
                // String to binary always takes the UTF-8 bytes, whereas SQL Server uses the code
                // page bytes for varchar and UTF-16LE for nvarchar, so CAST(N'A' AS varbinary)
                // gives 0x4100 there but 0x41 here.
                if (srcString) return "convert_to(CAST(" + x + " AS text), 'UTF8')";
                return "CAST(" + x + " AS bytea)";
        }
        if (srcString) return "CAST(CAST(" + x + " AS text) AS " + EngineTypes.PgType(t) + ")";
        return "CAST(" + x + " AS " + EngineTypes.PgType(t) + ")";
    }

    // ---------------------------------------------------------------- functions

    static string DatePartName(ScalarExpression e)
    {
        string n = e switch
        {
            ColumnReferenceExpression c => c.MultiPartIdentifier.Identifiers[^1].Value,
            StringLiteral s => s.Value,
            IdentifierLiteral il => il.Value,
            _ => e.ScriptTokenStream != null ? e.ScriptTokenStream[e.FirstTokenIndex].Text : throw new TranslateError("date part not supported: " + e.GetType().Name),
        };
        return n.ToLowerInvariant() switch
        {
            "year" or "yy" or "yyyy" => "year",
            "quarter" or "qq" or "q" => "quarter",
            "month" or "mm" or "m" => "month",
            "dayofyear" or "dy" or "y" => "dayofyear",
            "day" or "dd" or "d" => "day",
            "week" or "wk" or "ww" => "week",
            "iso_week" or "isowk" or "isoww" => "iso_week",
            "weekday" or "dw" or "w" => "weekday",
            "hour" or "hh" => "hour",
            "minute" or "mi" or "n" => "minute",
            "second" or "ss" or "s" => "second",
            "millisecond" or "ms" => "millisecond",
            var o => throw new TranslateError("date part not supported: " + o),
        };
    }

    string Ts(ScalarExpression e) => "CAST(" + Expr(e) + " AS timestamp)";
    string Txt(ScalarExpression e) => "CAST(" + Expr(e) + " AS text)";

    string Function(FunctionCall f)
    {
        var name = f.FunctionName.Value.ToLowerInvariant();
        var a = f.Parameters;
        // (subquery FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)')
        if (f.CallTarget is ExpressionCallTarget ect && (name == "value" || name == "query"))
            return "CAST(" + Expr(ect.Expression) + " AS citext)";
        if (f.CallTarget is MultiPartIdentifierCallTarget mp || cat.Funcs.ContainsKey(name))
        {
            if (cat.Funcs.TryGetValue(name, out var fd) && fd.Inline == null)
            {
                var args = new List<string>();
                for (int i = 0; i < fd.Params.Count; i++)
                {
                    var v = i < a.Count && a[i] is not DefaultLiteral ? Expr(a[i]) : fd.Params[i].Default != null ? Expr(fd.Params[i].Default!) : "NULL";
                    args.Add("CAST(" + v + " AS " + EngineTypes.PgType(fd.Params[i].Type) + ")");
                }
                return Q(fd.Name) + "(" + string.Join(", ", args) + ")";
            }
            if (f.CallTarget is MultiPartIdentifierCallTarget)
                return Q(f.FunctionName.Value) + "(" + string.Join(", ", a.Select(Expr)) + ")";
        }
        string Over(string call)
        {
            if (f.OverClause == null) return call;
            var parts = new List<string>();
            if (f.OverClause.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", f.OverClause.Partitions.Select(Expr)));
            if (f.OverClause.OrderByClause != null)
                parts.Add("ORDER BY " + string.Join(", ", f.OverClause.OrderByClause.OrderByElements.Select(o => Expr(o.Expression) + Dir(o))));
            if (f.OverClause.WindowFrameClause != null)
            {
                var w = f.OverClause.WindowFrameClause;
                string Del(WindowDelimiter d) => d.WindowDelimiterType switch
                {
                    WindowDelimiterType.CurrentRow => "CURRENT ROW",
                    WindowDelimiterType.UnboundedPreceding => "UNBOUNDED PRECEDING",
                    WindowDelimiterType.UnboundedFollowing => "UNBOUNDED FOLLOWING",
                    WindowDelimiterType.ValuePreceding => Expr(d.OffsetValue) + " PRECEDING",
                    _ => Expr(d.OffsetValue) + " FOLLOWING",
                };
                var kind = w.WindowFrameType == WindowFrameType.Rows ? "ROWS" : "RANGE";
                parts.Add(kind + (w.Bottom != null ? " BETWEEN " + Del(w.Top) + " AND " + Del(w.Bottom) : " " + Del(w.Top)));
            }
            return call + " OVER (" + string.Join(" ", parts) + ")";
        }
        string Distinct() => f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        switch (name)
        {
            case "count":
                return "CAST(" + Over("count(" + Distinct() + (a.Count == 0 ? "*" : Expr(a[0])) + ")") + " AS integer)";
            case "count_big":
                return Over("count(" + Distinct() + (a.Count == 0 ? "*" : Expr(a[0])) + ")");
            case "sum":
                {
                    var t = Guess(a[0]);
                    var call = Over("sum(" + Distinct() + (t?.Kind == SqlKind.Bit ? "CAST(" + Expr(a[0]) + " AS integer)" : Expr(a[0])) + ")");
                    if (t != null && t.Kind is SqlKind.Int or SqlKind.SmallInt or SqlKind.TinyInt or SqlKind.Bit) return "CAST(" + call + " AS integer)";
                    return call;
                }
            case "avg":
                {
                    var t = Guess(a[0]);
                    var call = Over("avg(" + Distinct() + Expr(a[0]) + ")");
                    if (t != null && t.Kind is SqlKind.Int or SqlKind.SmallInt or SqlKind.TinyInt) return "CAST(trunc(" + call + ") AS integer)";
                    return call;
                }
            case "min":
            case "max":
                {
                    var t = Guess(a[0]);
                    if (t?.Kind == SqlKind.Bit) return "CAST(" + Over(name + "(CAST(" + Expr(a[0]) + " AS integer))") + " AS boolean)";
                    return Over(name + "(" + Distinct() + Expr(a[0]) + ")");
                }
            case "stdev": return Over("stddev_samp(" + Expr(a[0]) + ")");
            case "row_number": case "rank": case "dense_rank": case "ntile": case "lag": case "lead": case "first_value": case "last_value":
                return Over(name + "(" + string.Join(", ", a.Select(Expr)) + ")");
            case "string_agg":
                {
                    var order = f.WithinGroupClause?.OrderByClause != null
                        ? " ORDER BY " + string.Join(", ", f.WithinGroupClause.OrderByClause.OrderByElements.Select(o => Expr(o.Expression) + Dir(o)))
                        : "";
                    return "CAST(" + Over("string_agg(" + Distinct() + Txt(a[0]) + ", " + Txt(a[1]) + order + ")") + " AS citext)";
                }
            case "isnull": return Coalesce(a);
            case "getdate": case "current_timestamp": return "clock_timestamp()::timestamp(3)";
            case "sysdatetime": return "clock_timestamp()::timestamp";
            case "getutcdate": return "(clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3)";
            case "sysutcdatetime": return "(clock_timestamp() AT TIME ZONE 'UTC')::timestamp";
            case "sysdatetimeoffset": return "clock_timestamp()";
            case "newid": return "gen_random_uuid()";
            case "scope_identity": return Var("@@scope_identity");
            // IDENT_CURRENT ignores its table and always gives 0, unlike SQL Server, which returns
            // the last identity value generated for that table.
            case "ident_current": return "(SELECT max(0) + 0)";
            case "error_message": return Var("@@error_message");
            case "error_number": return Var("@@error_number");
            case "error_severity": return Var("@@error_severity");
            case "error_state": return Var("@@error_state");
            case "error_line": return Var("@@error_line");
            case "error_procedure": return Var("@@error_procedure");
            // XACT_STATE is always 0 here, even inside a transaction, where SQL Server returns 1,
            // or -1 for an uncommittable one.
            case "xact_state": return "0";
            case "db_name": return Lit(cat.Database);
            // All of these return 'dbo', whereas in SQL Server SUSER_SNAME, SUSER_NAME and
            // SYSTEM_USER give the login name and USER_NAME the database user.
            case "user_name": case "suser_sname": case "suser_name": case "system_user": case "current_user": return "'dbo'::citext";
            case "object_id": return "tsql_object_id(" + Txt(a[0]) + ")";
            case "object_name": return "(SELECT name FROM __sys_objects WHERE object_id = " + Expr(a[0]) + ")";
            case "col_length":
                // COL_LENGTH doubles the character length even for varchar and gives 4 for every
                // non-string column, whereas SQL Server returns the defined byte size, such as 10
                // for varchar(10) or 8 for bigint.
                return "(SELECT CASE WHEN character_maximum_length = -1 THEN -1 ELSE coalesce(character_maximum_length * 2, 4) END FROM __is_columns WHERE table_name = regexp_replace(" + Txt(a[0]) + ", '^.*\\.', '')::citext AND column_name = " + Txt(a[1]) + "::citext)";
            case "dateadd":
                {
                    var part = DatePartName(a[0]);
                    var unit = part switch
                    {
                        "year" => "1 year", "quarter" => "3 months", "month" => "1 month", "dayofyear" or "day" or "weekday" => "1 day",
                        "week" => "7 days", "hour" => "1 hour", "minute" => "1 minute", "second" => "1 second", "millisecond" => "1 millisecond",
                        _ => throw new TranslateError("DATEADD part not supported: " + part),
                    };
                    var n = Expr(a[1]);
                    var src = Guess(a[2]);
                    var sum = "(" + Ts(a[2]) + " + (" + n + ") * interval '" + unit + "')";
                    if (src?.Kind == SqlKind.Date && part is "year" or "quarter" or "month" or "day" or "dayofyear" or "weekday" or "week") return "CAST(" + sum + " AS date)";
                    return sum;
                }
            case "datediff":
            case "datediff_big":
                return "tsql_datediff('" + DatePartName(a[0]) + "', " + Ts(a[1]) + ", " + Ts(a[2]) + ")";
            case "datepart":
                return "tsql_datepart('" + DatePartName(a[0]) + "', " + Ts(a[1]) + ")";
            case "datename":
                {
                    var part = DatePartName(a[0]);
                    if (part == "month") return "to_char(" + Ts(a[1]) + ", 'FMMonth')::citext";
                    if (part == "weekday") return "to_char(" + Ts(a[1]) + ", 'FMDay')::citext";
                    return "CAST(tsql_datepart('" + part + "', " + Ts(a[1]) + ") AS text)::citext";
                }
            case "year": return "CAST(date_part('year', " + Ts(a[0]) + ") AS integer)";
            case "month": return "CAST(date_part('month', " + Ts(a[0]) + ") AS integer)";
            case "day": return "CAST(date_part('day', " + Ts(a[0]) + ") AS integer)";
            case "eomonth":
                {
                    var d = Ts(a[0]);
                    if (a.Count > 1) d = "(" + d + " + (" + Expr(a[1]) + ") * interval '1 month')";
                    return "CAST(date_trunc('month', " + d + ") + interval '1 month' - interval '1 day' AS date)";
                }
            case "datefromparts": return "make_date(" + Expr(a[0]) + ", " + Expr(a[1]) + ", " + Expr(a[2]) + ")";
            case "datetimefromparts":
                return "CAST(make_timestamp(" + Expr(a[0]) + ", " + Expr(a[1]) + ", " + Expr(a[2]) + ", " + Expr(a[3]) + ", " + Expr(a[4]) + ", " + Expr(a[5]) + " + " + Expr(a[6]) + " / 1000.0) AS timestamp(3))";
            case "isdate": return "tsql_isdate(" + Txt(a[0]) + ")";
            case "isnumeric": return "tsql_isnumeric(" + Txt(a[0]) + ")";
            case "len": return "length(rtrim(" + Txt(a[0]) + "))";
            case "datalength":
                {
                    var t = Guess(a[0]);
                    if (t != null && EngineTypes.IsBinary(t.Kind)) return "octet_length(" + Expr(a[0]) + ")";
                    if (t != null && t.Kind is SqlKind.VarChar or SqlKind.Char or SqlKind.Text) return "octet_length(" + Txt(a[0]) + ")";
                    // A non-string, non-binary argument counts two bytes per character of its
                    // text, so DATALENGTH(123) gives 6 here instead of 4, and a character outside
                    // the BMP counts 2 rather than SQL Server's 4.
                    return "(length(" + Txt(a[0]) + ") * 2)";
                }
            case "ltrim": return (a.Count > 1 ? "ltrim(" + Txt(a[0]) + ", " + Txt(a[1]) + ")" : "ltrim(" + Txt(a[0]) + ", ' ')") + "::citext";
            case "rtrim": return (a.Count > 1 ? "rtrim(" + Txt(a[0]) + ", " + Txt(a[1]) + ")" : "rtrim(" + Txt(a[0]) + ", ' ')") + "::citext";
            case "trim": return "btrim(" + Txt(a[0]) + ", ' ')::citext";
            case "upper": return "upper(" + Txt(a[0]) + ")::citext";
            case "lower": return "lower(" + Txt(a[0]) + ")::citext";
            // A negative length gives an empty string here through greatest(…, 0), where SQL
            // Server raises an invalid length error.
            case "substring": return "substring(" + Txt(a[0]) + " from " + Expr(a[1]) + " for greatest(" + Expr(a[2]) + ", 0))::citext";
            case "left": return "left(" + Txt(a[0]) + ", " + Expr(a[1]) + ")::citext";
            case "right": return "right(" + Txt(a[0]) + ", " + Expr(a[1]) + ")::citext";
            case "charindex":
                return "tsql_charindex(" + Txt(a[0]) + ", " + Txt(a[1]) + (a.Count > 2 ? ", " + Expr(a[2]) : "") + ")";
            case "patindex":
                // PATINDEX drops % and _ and searches the rest as plain text anywhere in the
                // string, so 'abc%' also matches 'xabc' here and [ ] ranges are never patterns,
                // unlike SQL Server.
                return "coalesce(nullif(position(lower(replace(replace(" + Txt(a[0]) + ", '%', ''), '_', '')) in lower(" + Txt(a[1]) + ")), 0), 0)";
            case "replace":
                return "tsql_replace(" + Txt(a[0]) + ", " + Txt(a[1]) + ", " + Txt(a[2]) + ")";
            case "replicate": return "repeat(" + Txt(a[0]) + ", " + Expr(a[1]) + ")::citext";
            case "space": return "repeat(' ', " + Expr(a[0]) + ")::citext";
            case "reverse": return "reverse(" + Txt(a[0]) + ")::citext";
            case "stuff": return "tsql_stuff(" + Txt(a[0]) + ", " + Expr(a[1]) + ", " + Expr(a[2]) + ", " + Txt(a[3]) + ")";
            case "concat": return "concat(" + string.Join(", ", a.Select(Txt)) + ")::citext";
            case "concat_ws": return "concat_ws(" + string.Join(", ", a.Select(Txt)) + ")::citext";
            // chr takes a Unicode code point, so CHAR(300) gives a character here, where SQL
            // Server's CHAR returns NULL for values above 255.
            case "char": case "nchar": return "chr(" + Expr(a[0]) + ")::citext";
            case "ascii": case "unicode": return "ascii(" + Txt(a[0]) + ")";
            case "quotename": return "('[' || replace(" + Txt(a[0]) + ", ']', ']]') || ']')::citext";
            // When the number needs more than the given length, lpad cuts the text short, whereas
            // SQL Server's STR fills the result with asterisks instead.
            case "str": return "lpad(CAST(round(CAST(" + Expr(a[0]) + " AS numeric), " + (a.Count > 2 ? Expr(a[2]) : "0") + ") AS text), " + (a.Count > 1 ? Expr(a[1]) : "10") + ")::citext";
            case "format": return Format(a);
            case "hashbytes":
                {
                    var t = Guess(a[1]);
                    string bytes;
                    if (t != null && EngineTypes.IsBinary(t.Kind)) bytes = Expr(a[1]);
                    else if (t != null && t.Kind is SqlKind.VarChar or SqlKind.Char or SqlKind.Text) bytes = "convert_to(" + Txt(a[1]) + ", 'UTF8')";
                    else if (a[1] is StringLiteral sl && !sl.IsNational) bytes = "convert_to(" + Txt(a[1]) + ", 'UTF8')";
                    else bytes = "tsql_utf16le(" + Txt(a[1]) + ")";
                    return "tsql_hashbytes(" + Txt(a[0]) + ", " + bytes + ")";
                }
            case "abs": case "sign": case "sqrt": case "exp": case "floor": case "power": case "pi": case "sin": case "cos": case "tan":
                return name + "(" + string.Join(", ", a.Select(Expr)) + ")";
            case "ceiling": return "ceiling(" + Expr(a[0]) + ")";
            // LOG ignores a second (base) argument, which SQL Server honours.
            case "log": return "ln(" + Expr(a[0]) + ")";
            case "log10": return "log(" + Expr(a[0]) + ")";
            case "square": return "power(" + Expr(a[0]) + ", 2)";
            // A seed given to RAND is ignored, so RAND(seed) doesn't repeat a sequence as it does
            // in SQL Server.
            case "rand": return "random()";
            case "round":
                // Any third argument truncates, even 0, whereas SQL Server only truncates when the
                // third argument is non-zero and rounds otherwise.
                if (a.Count > 2) return "trunc(CAST(" + Expr(a[0]) + " AS numeric), " + Expr(a[1]) + ")";
                return "round(CAST(" + Expr(a[0]) + " AS numeric), " + Expr(a[1]) + ")";
            case "choose":
                {
                    var sb = new StringBuilder("CASE " + Expr(a[0]));
                    for (int i = 1; i < a.Count; i++) sb.Append(" WHEN " + i + " THEN " + Expr(a[i]));
                    return sb.Append(" END").ToString();
                }
            case "json_value":
                // For a path to an object or array, #>> gives its JSON text, where SQL Server's
                // JSON_VALUE returns NULL in lax mode; splitting on '.' also leaves array indices
                // such as [0] inside the key.
                return "(CAST(" + Txt(a[0]) + " AS jsonb) #>> string_to_array(regexp_replace(" + Txt(a[1]) + ", '^\\$\\.?', ''), '.'))::citext";
            case "isjson":
                return "CASE WHEN " + Txt(a[0]) + " IS JSON THEN 1 ELSE 0 END";
            case "checksum":
                // hashtext yields PostgreSQL's own hash of the joined text, so CHECKSUM values
                // don't match SQL Server's, and differently split arguments collide, e.g.
                // ('ab','c') and ('a','bc').
                return "hashtext(" + string.Join(" || ", a.Select(Txt)) + ")";
        }
        throw new TranslateError("function not supported: " + f.FunctionName.Value);
    }

    string Format(IList<ScalarExpression> a)
    {
        // FORMAT's optional third (culture) argument is never read here, so separators and the C
        // currency sign stay fixed, while SQL Server formats by that culture.
        if (a[1] is not StringLiteral fmt) throw new TranslateError("FORMAT with a non-literal format");
        var f = fmt.Value;
        var t = Guess(a[0]);
        bool num = t != null && !EngineTypes.IsString(t.Kind) && t.Kind is not (SqlKind.DateTime or SqlKind.DateTime2 or SqlKind.Date or SqlKind.SmallDateTime or SqlKind.Time);
        if (num || System.Text.RegularExpressions.Regex.IsMatch(f, "^[NnCcFfPp]\\d*$") || f.Contains('#') || f.Contains('0') && !f.Contains('y'))
        {
            var m = System.Text.RegularExpressions.Regex.Match(f, "^([NnCcFfPp])(\\d*)$");
            if (m.Success)
            {
                int d = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 2;
                var dec = d > 0 ? "." + new string('0', d) : "";
                var k = char.ToUpperInvariant(m.Groups[1].Value[0]);
                var pat = k is 'N' or 'C' ? "FM999,999,999,999,990" + dec : "FM999999999999990" + dec;
                var s = "to_char(CAST(" + Expr(a[0]) + " AS numeric)" + (k == 'P' ? " * 100" : "") + ", '" + pat + "')";
                if (k == 'C') s = "('$' || " + s + ")";
                if (k == 'P') s = "(" + s + " || '%')";
                return s + "::citext";
            }
            // custom numeric format: 0.00, #,##0.00, 00
            var p = f.Replace("#", "9");
            return "to_char(CAST(" + Expr(a[0]) + " AS numeric), 'FM" + p.Replace("'", "''") + "')::citext";
        }
        // date format: .NET custom tokens → to_char
        var sb = new StringBuilder();
        int i = 0;
        while (i < f.Length)
        {
            char c = f[i]; int n = 1;
            while (i + n < f.Length && f[i + n] == c) n++;
            string tok = new string(c, n);
            // Here 't' maps to AM/PM and 'ff' or 'f' to three-digit milliseconds, whereas SQL
            // Server gives a single A or P for 't' and two or one fraction digits.
            string? rep = tok switch
            {
                "yyyy" => "YYYY", "yy" => "YY", "MMMM" => "FMMonth", "MMM" => "Mon", "MM" => "MM", "M" => "FMMM",
                "dddd" => "FMDay", "ddd" => "Dy", "dd" => "DD", "d" => "FMDD", "HH" => "HH24", "H" => "FMHH24",
                "hh" => "HH12", "h" => "FMHH12", "mm" => "MI", "m" => "FMMI", "ss" => "SS", "s" => "FMSS",
                "tt" => "AM", "t" => "AM", "fff" => "MS", "ff" => "MS", "f" => "MS",
                _ => null,
            };
            if (rep != null) sb.Append(rep);
            else sb.Append('"').Append(tok.Replace("\"", "")).Append('"');
            i += n;
        }
        return "to_char(" + Ts(a[0]) + ", " + Lit(sb.ToString()) + ")::citext";
    }
}
