// SQL Server stand-in (not SQL Server): T-SQL data types, their PostgreSQL storage types and value conversions
// used by the T-SQL engine.
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Maps parsed T-SQL type declarations to a ColumnType and chooses the PostgreSQL column type and
/// Npgsql parameter type for each. Convert shapes incoming values for variables and parameters,
/// ToPg prepares them for binding, and OfValue guesses a type from a value. Failed conversions
/// raise TSqlError with SQL Server error numbers 241, 245 or 8169.
/// </summary>
static class EngineTypes
{
    public static ColumnType Make(SqlKind k, int len = 0, byte p = 0, byte s = 0) => new() { Kind = k, Length = len, Precision = p, Scale = s };

    public static ColumnType FromDataType(DataTypeReference dt, Catalog? cat = null)
    {
        if (dt is SqlDataTypeReference s)
        {
            int P(int i, int def)
            {
                if (s.Parameters.Count <= i) return def;
                if (s.Parameters[i] is MaxLiteral) return -1;
                return int.TryParse(s.Parameters[i].Value, out var v) ? v : def;
            }
            switch (s.SqlDataTypeOption)
            {
                case SqlDataTypeOption.Bit: return Make(SqlKind.Bit);
                case SqlDataTypeOption.TinyInt: return Make(SqlKind.TinyInt);
                case SqlDataTypeOption.SmallInt: return Make(SqlKind.SmallInt);
                case SqlDataTypeOption.Int: return Make(SqlKind.Int);
                case SqlDataTypeOption.BigInt: return Make(SqlKind.BigInt);
                case SqlDataTypeOption.Decimal:
                case SqlDataTypeOption.Numeric: return Make(SqlKind.Decimal, 0, (byte)P(0, 18), (byte)P(1, 0));
                case SqlDataTypeOption.Money: return Make(SqlKind.Money, 0, 19, 4);
                case SqlDataTypeOption.SmallMoney: return Make(SqlKind.Money, 0, 10, 4);
                case SqlDataTypeOption.Float: return Make(SqlKind.Float);
                case SqlDataTypeOption.Real: return Make(SqlKind.Real);
                case SqlDataTypeOption.DateTime: return Make(SqlKind.DateTime);
                case SqlDataTypeOption.SmallDateTime: return Make(SqlKind.SmallDateTime);
                case SqlDataTypeOption.DateTime2: return Make(SqlKind.DateTime2, 0, 0, (byte)P(0, 7));
                case SqlDataTypeOption.Date: return Make(SqlKind.Date);
                case SqlDataTypeOption.Time: return Make(SqlKind.Time, 0, 0, (byte)P(0, 7));
                case SqlDataTypeOption.DateTimeOffset: return Make(SqlKind.DateTimeOffset, 0, 0, (byte)P(0, 7));
                case SqlDataTypeOption.UniqueIdentifier: return Make(SqlKind.UniqueIdentifier);
                case SqlDataTypeOption.NVarChar: return Make(SqlKind.NVarChar, P(0, 1));
                case SqlDataTypeOption.VarChar: return Make(SqlKind.VarChar, P(0, 1));
                case SqlDataTypeOption.NChar: return Make(SqlKind.NChar, P(0, 1));
                case SqlDataTypeOption.Char: return Make(SqlKind.Char, P(0, 1));
                case SqlDataTypeOption.NText: return Make(SqlKind.NText, -1);
                case SqlDataTypeOption.Text: return Make(SqlKind.Text, -1);
                case SqlDataTypeOption.VarBinary: return Make(SqlKind.VarBinary, P(0, 1));
                case SqlDataTypeOption.Binary: return Make(SqlKind.Binary, P(0, 1));
                case SqlDataTypeOption.Image: return Make(SqlKind.Image, -1);
                case SqlDataTypeOption.Timestamp:
                case SqlDataTypeOption.Rowversion: return Make(SqlKind.Binary, 8);
                // sql_variant becomes nvarchar(max) here, so a value's base type is lost, unlike
                // SQL Server, where sql_variant keeps the base type of each value.
                case SqlDataTypeOption.Sql_Variant: return Make(SqlKind.NVarChar, -1);
                default: return Make(SqlKind.NVarChar, -1);
            }
        }
        if (dt is XmlDataTypeReference) return Make(SqlKind.Xml, -1);
        if (dt is UserDataTypeReference u)
        {
            var n = u.Name.BaseIdentifier.Value.ToLowerInvariant();
            if (n == "sysname") return Make(SqlKind.NVarChar, 128);
            // Every user-defined type name other than sysname is taken as a table type here, while
            // SQL Server also resolves alias scalar types.
            return Make(SqlKind.Table);
        }
        return Make(SqlKind.NVarChar, -1);
    }

    public static bool IsString(SqlKind k) => k is SqlKind.NVarChar or SqlKind.VarChar or SqlKind.NChar or SqlKind.Char or SqlKind.NText or SqlKind.Text or SqlKind.Xml;
    public static bool IsBinary(SqlKind k) => k is SqlKind.VarBinary or SqlKind.Binary or SqlKind.Image;

    /// <summary>
    /// datetime and smalldatetime are stored as timestamp(3), keeping whole milliseconds, unlike
    /// SQL Server, where datetime steps in 1/300 seconds and smalldatetime in minutes;
    /// datetimeoffset goes to timestamptz, which does not keep the offset.
    /// </summary>
    public static string PgType(ColumnType t) => t.Kind switch
    {
        SqlKind.Bit => "boolean",
        SqlKind.TinyInt or SqlKind.SmallInt => "smallint",
        SqlKind.Int => "integer",
        SqlKind.BigInt => "bigint",
        SqlKind.Decimal => $"numeric({(t.Precision == 0 ? 18 : t.Precision)},{t.Scale})",
        SqlKind.Money => "numeric(19,4)",
        SqlKind.Float => "double precision",
        SqlKind.Real => "real",
        SqlKind.DateTime or SqlKind.SmallDateTime => "timestamp(3)",
        SqlKind.DateTime2 => "timestamp",
        SqlKind.Date => "date",
        SqlKind.Time => "time",
        SqlKind.DateTimeOffset => "timestamptz",
        SqlKind.UniqueIdentifier => "uuid",
        SqlKind.VarBinary or SqlKind.Binary or SqlKind.Image => "bytea",
        _ => "citext",
    };

    /// <summary>The PG type for CAST targets (no precision on decimals with defaults kept as T-SQL has them).</summary>
    public static NpgsqlDbType DbType(ColumnType t) => t.Kind switch
    {
        SqlKind.Bit => NpgsqlDbType.Boolean,
        SqlKind.TinyInt or SqlKind.SmallInt => NpgsqlDbType.Smallint,
        SqlKind.Int => NpgsqlDbType.Integer,
        SqlKind.BigInt => NpgsqlDbType.Bigint,
        SqlKind.Decimal or SqlKind.Money => NpgsqlDbType.Numeric,
        SqlKind.Float => NpgsqlDbType.Double,
        SqlKind.Real => NpgsqlDbType.Real,
        SqlKind.DateTime or SqlKind.SmallDateTime or SqlKind.DateTime2 => NpgsqlDbType.Timestamp,
        SqlKind.Date => NpgsqlDbType.Date,
        SqlKind.Time => NpgsqlDbType.Time,
        SqlKind.DateTimeOffset => NpgsqlDbType.TimestampTz,
        SqlKind.UniqueIdentifier => NpgsqlDbType.Uuid,
        SqlKind.VarBinary or SqlKind.Binary or SqlKind.Image => NpgsqlDbType.Bytea,
        _ => NpgsqlDbType.Citext,
    };

    public static string TSqlName(ColumnType t) => t.Kind switch
    {
        SqlKind.Decimal => $"decimal({t.Precision},{t.Scale})",
        SqlKind.NVarChar or SqlKind.VarChar or SqlKind.NChar or SqlKind.Char or SqlKind.VarBinary or SqlKind.Binary
            => $"{t.Kind.ToString().ToLowerInvariant()}({(t.Length < 0 ? "max" : t.Length.ToString())})",
        _ => t.Kind.ToString().ToLowerInvariant(),
    };

    public static ColumnType ParseTSqlName(string s)
    {
        var parser = new TSql160Parser(true);
        var dt = parser.ParseScalarDataType(new StringReader(s), out var errs);
        return dt == null ? Make(SqlKind.NVarChar, -1) : FromDataType(dt);
    }

    static readonly string[] DateFormats = {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
        "M/d/yyyy", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm tt", "M/d/yyyy H:mm", "yyyy-MM-dd HH:mm",
    };

    public static DateTime ParseDate(string s)
    {
        s = s.Trim();
        if (s.Length == 0) return new DateTime(1900, 1, 1);
        if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (DateTime.TryParse(s, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        throw new TSqlError(241, "Conversion failed when converting date and/or time from character string.");
    }

    /// <summary>Converts a value to the .NET type that goes with the T-SQL type (for variables and parameters).</summary>
    public static object? Convert(object? v, ColumnType t)
    {
        if (v == null || v is DBNull) return null;
        var inv = CultureInfo.InvariantCulture;
        try
        {
            switch (t.Kind)
            {
                case SqlKind.Bit:
                    return v switch
                    {
                        bool b => b,
                        string s => s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)
                            ? true
                            : s.Trim() == "0" || s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? false
                            : throw new TSqlError(245, $"Conversion failed when converting the varchar value '{s}' to data type bit."),
                        _ => System.Convert.ToDecimal(v, inv) != 0,
                    };
                case SqlKind.TinyInt: return (byte)ToInteger(v, t);
                case SqlKind.SmallInt: return (short)ToInteger(v, t);
                case SqlKind.Int: return (int)ToInteger(v, t);
                case SqlKind.BigInt: return ToInteger(v, t);
                case SqlKind.Decimal:
                case SqlKind.Money:
                    {
                        decimal d = v switch
                        {
                            bool b => b ? 1 : 0,
                            string s => decimal.Parse(s.Trim(), NumberStyles.Float, inv),
                            _ => System.Convert.ToDecimal(v, inv),
                        };
                        return Math.Round(d, t.Kind == SqlKind.Money ? 4 : t.Scale, MidpointRounding.AwayFromZero);
                    }
                case SqlKind.Float: return v is string fs ? double.Parse(fs.Trim(), inv) : System.Convert.ToDouble(v, inv);
                case SqlKind.Real: return v is string rs ? float.Parse(rs.Trim(), inv) : System.Convert.ToSingle(v, inv);
                case SqlKind.DateTime:
                case SqlKind.SmallDateTime:
                case SqlKind.DateTime2:
                    return v switch
                    {
                        DateTime d => DateTime.SpecifyKind(d, DateTimeKind.Unspecified),
                        DateTimeOffset o => o.DateTime,
                        DateOnly o => o.ToDateTime(TimeOnly.MinValue),
                        string s => ParseDate(s),
                        TimeSpan ts => new DateTime(1900, 1, 1).Add(ts),
                        _ => System.Convert.ToDateTime(v, inv),
                    };
                case SqlKind.Date:
                    return v switch
                    {
                        DateTime d => DateTime.SpecifyKind(d.Date, DateTimeKind.Unspecified),
                        DateTimeOffset o => o.Date,
                        DateOnly o => o.ToDateTime(TimeOnly.MinValue),
                        string s => ParseDate(s).Date,
                        _ => System.Convert.ToDateTime(v, inv).Date,
                    };
                case SqlKind.Time:
                    return v switch
                    {
                        TimeSpan ts => ts,
                        DateTime d => d.TimeOfDay,
                        TimeOnly to => to.ToTimeSpan(),
                        string s => TimeSpan.TryParse(s.Trim(), inv, out var r) ? r : ParseDate(s).TimeOfDay,
                        _ => throw new TSqlError(241, "Conversion failed when converting date and/or time from character string."),
                    };
                case SqlKind.DateTimeOffset:
                    return v switch
                    {
                        DateTimeOffset o => o,
                        DateTime d => new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Unspecified), TimeSpan.Zero),
                        string s => DateTimeOffset.Parse(s, inv),
                        _ => v,
                    };
                case SqlKind.UniqueIdentifier:
                    return v switch
                    {
                        Guid g => g,
                        string s => Guid.TryParse(s.Trim(), out var g) ? g : throw new TSqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier."),
                        byte[] b when b.Length == 16 => new Guid(b),
                        _ => v,
                    };
                case SqlKind.VarBinary:
                case SqlKind.Binary:
                case SqlKind.Image:
                    // Strings always become UTF-16 bytes here, even from varchar, whereas SQL
                    // Server turns varchar into one byte per character in its code page.
                    return v switch
                    {
                        byte[] b => b,
                        string s => System.Text.Encoding.Unicode.GetBytes(s),
                        Guid g => g.ToByteArray(),
                        _ => v,
                    };
                case SqlKind.Table:
                    return v;
                default:
                    {
                        string s = ToText(v);
                        if (t.Length > 0 && s.Length > t.Length) s = s.Substring(0, t.Length);
                        return s;
                    }
            }
        }
        catch (TSqlError) { throw; }
        catch (Exception)
        {
            throw new TSqlError(245, $"Conversion failed when converting the value '{ToText(v)}' to data type {TSqlName(t)}.");
        }
    }

    static long ToInteger(object v, ColumnType t)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (v)
        {
            case bool b: return b ? 1 : 0;
            case string s:
                s = s.Trim();
                if (s.Length == 0) return 0; // as SQL Server converts ''
                if (long.TryParse(s, NumberStyles.Integer, inv, out var l)) return l;
                throw new TSqlError(245, $"Conversion failed when converting the nvarchar value '{s}' to data type {TSqlName(t)}.");
            case decimal d: return (long)Math.Truncate(d);
            case double d: return (long)Math.Truncate(d);
            case float f: return (long)Math.Truncate(f);
            default: return System.Convert.ToInt64(v, inv);
        }
    }

    public static string ToText(object v) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.TimeOfDay == TimeSpan.Zero && d.Kind == DateTimeKind.Unspecified && false ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        decimal m => m.ToString(CultureInfo.InvariantCulture),
        double f => f.ToString(CultureInfo.InvariantCulture),
        float f => f.ToString(CultureInfo.InvariantCulture),
        byte[] b => "0x" + System.Convert.ToHexString(b),
        Guid g => g.ToString().ToUpperInvariant(),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString() ?? "",
    };

    /// <summary>A .NET value to bind as an NpgsqlParameter for a T-SQL type.</summary>
    public static object ToPg(object? v, ColumnType t)
    {
        if (v == null) return DBNull.Value;
        if (t.Kind == SqlKind.TinyInt && v is byte b) return (short)b;
        if (v is DateTime d) return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
        // Offsets are sent as UTC, so a datetimeoffset does not come back with the offset the
        // client gave, unlike SQL Server.
        if (v is DateTimeOffset o) return o.ToUniversalTime();
        return v;
    }

    /// <summary>Guesses the T-SQL type of a value.</summary>
    public static ColumnType OfValue(object? v) => v switch
    {
        bool => Make(SqlKind.Bit),
        byte => Make(SqlKind.TinyInt),
        short => Make(SqlKind.SmallInt),
        int => Make(SqlKind.Int),
        long => Make(SqlKind.BigInt),
        decimal => Make(SqlKind.Decimal, 0, 38, 10),
        double => Make(SqlKind.Float),
        float => Make(SqlKind.Real),
        DateTime => Make(SqlKind.DateTime),
        TimeSpan => Make(SqlKind.Time),
        DateTimeOffset => Make(SqlKind.DateTimeOffset),
        Guid => Make(SqlKind.UniqueIdentifier),
        byte[] => Make(SqlKind.VarBinary, -1),
        _ => Make(SqlKind.NVarChar, -1),
    };
}

/// <summary>A T-SQL error raised while running a statement.</summary>
sealed class TSqlError : Exception
{
    public int Number;
    public byte Severity = 16;
    public byte State = 1;
    public string? Procedure;
    public int Line = 1;
    public TSqlError(int number, string message, byte severity = 16, byte state = 1) : base(message)
    {
        Number = number; Severity = severity; State = state;
    }
}
