// SQL Server stand-in (not SQL Server): evaluation of T-SQL expressions and conditions for the interpreter
// (SET, IF, WHILE, RETURN, EXEC arguments): simple ones in C#, the rest as a one-row query on PostgreSQL.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

sealed partial class Session
{
    object? Eval(ScalarExpression? e, Frame f, TSqlFragment? key = null)
    {
        if (e == null) return null;
        if (TryFast(e, f, out var v)) return v;
        var p = db.Expressions.GetOrAdd(key ?? e, _ =>
        {
            try
            {
                var g = new Gen(cat, n => VarType(f, n));
                var sql = "SELECT " + g.Expr(e);
                return new PgStatement { Sql = sql, Vars = g.Vars, HasTableVars = g.HasTableVars };
            }
            catch (TranslateError te) { throw new TSqlError(50000, "stand-in: cannot translate: " + te.Message + " in: " + Text(e)); }
        });
        return Run(p, f, cmd =>
        {
            using var r = cmd.ExecuteReader();
            if (!r.Read() || r.IsDBNull(0)) return null;
            return FromPg(r.GetValue(0), PgColumnType(r.GetDataTypeName(0), ""));
        });
    }

    bool? EvalBool(BooleanExpression b, Frame f)
    {
        if (TryFastBool(b, f, out var r)) return r;
        var p = db.Expressions.GetOrAdd(b, _ =>
        {
            try
            {
                var g = new Gen(cat, n => VarType(f, n));
                var sql = "SELECT (" + g.Bool(b) + ")";
                return new PgStatement { Sql = sql, Vars = g.Vars, HasTableVars = g.HasTableVars };
            }
            catch (TranslateError te) { throw new TSqlError(50000, "stand-in: cannot translate: " + te.Message + " in: " + Text(b)); }
        });
        return Run(p, f, cmd =>
        {
            using var rd = cmd.ExecuteReader();
            if (!rd.Read() || rd.IsDBNull(0)) return (bool?)null;
            return rd.GetBoolean(0);
        });
    }

    bool TryFast(ScalarExpression e, Frame f, out object? v)
    {
        v = null;
        switch (e)
        {
            case IntegerLiteral i:
                if (int.TryParse(i.Value, out var iv)) { v = iv; return true; }
                if (long.TryParse(i.Value, out var lv)) { v = lv; return true; }
                return false;
            case NumericLiteral n:
                if (decimal.TryParse(n.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dv)) { v = dv; return true; }
                return false;
            case StringLiteral s: v = s.Value; return true;
            case NullLiteral: return true;
            case VariableReference vr:
                {
                    var name = vr.Name.ToLowerInvariant();
                    if (f.Vars.TryGetValue(name, out var var)) { if (var.PgTable != null) return false; v = var.Value; return true; }
                    v = GetVar(f, name).Value; return true;
                }
            case GlobalVariableExpression g:
                {
                    var name = g.Name.ToLowerInvariant();
                    if (VarType(f, name) == null) return false;
                    v = GetVar(f, name).Value; return true;
                }
            case ParenthesisExpression p: return TryFast(p.Expression, f, out v);
            case UnaryExpression u when u.UnaryExpressionType == UnaryExpressionType.Negative:
                if (TryFast(u.Expression, f, out var inner))
                {
                    switch (inner)
                    {
                        case int i2: v = -i2; return true;
                        case long l2: v = -l2; return true;
                        case decimal d2: v = -d2; return true;
                        case null: return true;
                    }
                }
                return false;
            case FunctionCall fc when fc.Parameters.Count == 0 && fc.CallTarget == null:
                switch (fc.FunctionName.Value.ToLowerInvariant())
                {
                    // GETDATE here is the local clock of this process cut down to whole
                    // milliseconds, whereas SQL Server's datetime rounds to steps of .000, .003 or
                    // .007 seconds.
                    case "getdate": var now = DateTime.Now; v = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond); return true;
                    case "sysdatetime": v = DateTime.Now; return true;
                    case "getutcdate": v = DateTime.UtcNow; return true;
                    case "scope_identity": v = f.ScopeIdentity; return true;
                    case "newid": v = Guid.NewGuid(); return true;
                    case "error_message": v = f.Error?.Message; return true;
                    case "error_number": v = f.Error?.Number; return true;
                    case "error_severity": v = f.Error == null ? null : (int)f.Error.Severity; return true;
                    case "error_state": v = f.Error == null ? null : (int)f.Error.State; return true;
                    case "error_line": v = f.Error?.Line; return true;
                    case "error_procedure": v = f.Error?.Procedure; return true;
                }
                return false;
        }
        return false;
    }

    bool TryFastBool(BooleanExpression b, Frame f, out bool? r)
    {
        r = null;
        switch (b)
        {
            case BooleanParenthesisExpression p: return TryFastBool(p.Expression, f, out r);
            case BooleanNotExpression n:
                if (!TryFastBool(n.Expression, f, out var x)) return false;
                r = x == null ? null : !x; return true;
            case BooleanBinaryExpression bb:
                {
                    if (!TryFastBool(bb.FirstExpression, f, out var a)) return false;
                    if (bb.BinaryExpressionType == BooleanBinaryExpressionType.And && a == false) { r = false; return true; }
                    if (bb.BinaryExpressionType == BooleanBinaryExpressionType.Or && a == true) { r = true; return true; }
                    if (!TryFastBool(bb.SecondExpression, f, out var c)) return false;
                    if (bb.BinaryExpressionType == BooleanBinaryExpressionType.And)
                        r = a == false || c == false ? false : a == null || c == null ? null : true;
                    else
                        r = a == true || c == true ? true : a == null || c == null ? null : false;
                    return true;
                }
            case BooleanIsNullExpression isn:
                if (!TryFast(isn.Expression, f, out var v)) return false;
                r = isn.IsNot ? v != null : v == null; return true;
            case BooleanComparisonExpression c:
                {
                    if (!TryFast(c.FirstExpression, f, out var a) || !TryFast(c.SecondExpression, f, out var d)) return false;
                    if (a == null || d == null) { r = null; return true; }
                    if (!TryCompare(a, d, out var cmp)) return false;
                    r = c.ComparisonType switch
                    {
                        BooleanComparisonType.Equals => cmp == 0,
                        BooleanComparisonType.GreaterThan => cmp > 0,
                        BooleanComparisonType.LessThan => cmp < 0,
                        BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => cmp >= 0,
                        BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => cmp <= 0,
                        _ => cmp != 0,
                    };
                    return true;
                }
        }
        return false;
    }

    static bool IsNumber(object o) => o is int or long or short or byte or decimal or double or float or bool;

    static bool TryCompare(object a, object b, out int cmp)
    {
        cmp = 0;
        var inv = CultureInfo.InvariantCulture;
        if (a is string sa && b is string sb)
        {
            // Strings order by code point ignoring case once trailing spaces are dropped, not by a
            // collation as in SQL Server, so accented and punctuation characters can sort
            // differently.
            cmp = string.Compare(sa.TrimEnd(' '), sb.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
            return true;
        }
        if (IsNumber(a) && IsNumber(b))
        {
            if (a is double || b is double || a is float || b is float) cmp = Convert.ToDouble(a, inv).CompareTo(Convert.ToDouble(b, inv));
            else cmp = ToDec(a).CompareTo(ToDec(b));
            return true;
        }
        if (IsNumber(a) && b is string s2)
        {
            // A number against a string parses the string as decimal, so 1 < '1.5' is true here,
            // while SQL Server converts the string to the number's type and fails when that type
            // is int.
            if (!decimal.TryParse(s2.Trim(), NumberStyles.Float, inv, out var d)) return false;
            cmp = ToDec(a).CompareTo(d); return true;
        }
        if (a is string s1 && IsNumber(b))
        {
            if (!decimal.TryParse(s1.Trim(), NumberStyles.Float, inv, out var d)) return false;
            cmp = d.CompareTo(ToDec(b)); return true;
        }
        if (a is DateTime da && b is DateTime db2) { cmp = da.CompareTo(db2); return true; }
        if (a is DateTime da2 && b is string ds) { try { cmp = da2.CompareTo(EngineTypes.ParseDate(ds)); return true; } catch { return false; } }
        if (a is string ds2 && b is DateTime db3) { try { cmp = EngineTypes.ParseDate(ds2).CompareTo(db3); return true; } catch { return false; } }
        // Two uniqueidentifiers only test equal or not: unequal ones always give 1, so < and >
        // don't follow SQL Server's ordering of uniqueidentifier values.
        if (a is Guid ga && b is Guid gb) { cmp = ga == gb ? 0 : 1; return true; }
        if (a is Guid ga2 && b is string gs && Guid.TryParse(gs, out var gp)) { cmp = ga2 == gp ? 0 : 1; return true; }
        if (a is string gs2 && b is Guid gb2 && Guid.TryParse(gs2, out var gp2)) { cmp = gp2 == gb2 ? 0 : 1; return true; }
        if (a is TimeSpan ta && b is TimeSpan tb) { cmp = ta.CompareTo(tb); return true; }
        return false;
    }

    static decimal ToDec(object o) => o is bool bo ? (bo ? 1 : 0) : o is double d ? (decimal)d : o is float fl ? (decimal)fl : Convert.ToDecimal(o, CultureInfo.InvariantCulture);
}
