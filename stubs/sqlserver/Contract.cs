// SQL Server stand-in (not SQL Server): the contract between the TDS front (Tds*.cs) and the
// T-SQL engine (Engine*.cs) that runs the T-SQL on PostgreSQL.
namespace SqlServerStandIn;

/// <summary>T-SQL data types as they reach SqlClient.</summary>
public enum SqlKind
{
    Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, Float, Real,
    DateTime, SmallDateTime, DateTime2, Date, Time, DateTimeOffset,
    UniqueIdentifier, NVarChar, VarChar, NChar, Char, NText, Text, VarBinary, Binary, Image, Xml,
    Table, // a table-valued parameter
}

public sealed class ColumnType
{
    public SqlKind Kind;
    /// <summary>Length in characters for (n)char/(n)varchar, bytes for (var)binary; -1 = MAX.</summary>
    public int Length;
    public byte Precision;
    public byte Scale;
    public override string ToString() => $"{Kind}({Length},{Precision},{Scale})";
}

public sealed class Column
{
    public string Name = "";
    public ColumnType Type = new();
    public bool Nullable = true;
}

/// <summary>Values are null (DBNull), bool, byte, short, int, long, decimal, double, float, DateTime,
/// TimeSpan, DateTimeOffset, Guid, string or byte[].</summary>
public abstract class Result { }

public sealed class ResultSet : Result
{
    public List<Column> Columns = new();
    public List<object?[]> Rows = new();
}

/// <summary>A DONE token carrying a row count (a data statement without NOCOUNT, or a SELECT).</summary>
public sealed class RowCount : Result { public long Count; }

/// <summary>An error: the front sends an ERROR token; SqlClient throws SqlException with Message.</summary>
public sealed class ErrorResult : Result
{
    public int Number = 50000;
    public byte State = 1;
    public byte Severity = 16;
    public string Message = "";
    public string Procedure = "";
    public int Line = 1;
}

/// <summary>A procedure's RETURN value (RETURNSTATUS token).</summary>
public sealed class ReturnStatus : Result { public int Value; }

/// <summary>The value of an OUTPUT parameter after the call (RETURNVALUE token), in the order the parameters came.</summary>
public sealed class OutputParam : Result
{
    public string Name = "";
    public ColumnType Type = new();
    public object? Value;
}

/// <summary>A parameter of an RPC call (procedure or sp_executesql).</summary>
public sealed class Parameter
{
    /// <summary>With its '@', as the client sent it (may carry spaces or another case).</summary>
    public string Name = "";
    public ColumnType Type = new();
    public object? Value;
    public bool IsOutput;
    /// <summary>For a table-valued parameter: the type name as sent (e.g. "dbo.ClientInformationType").</summary>
    public string? TableTypeName;
    public List<Column>? TableColumns;
    public List<object?[]>? TableRows;
}

public interface IEngine
{
    /// <summary>Opens a session on a database ("ElreDor", "Toolkit"; case-insensitive).</summary>
    ISession Open(string database);
}

public interface ISession : IDisposable
{
    /// <summary>A SQL batch (text command without parameters).</summary>
    List<Result> ExecuteBatch(string sql);
    /// <summary>sp_executesql: a text command with parameters.</summary>
    List<Result> ExecuteSql(string sql, IReadOnlyList<Parameter> parameters);
    /// <summary>An RPC call of a stored procedure by name (may be "dbo.X" or "[dbo].[X]").</summary>
    List<Result> ExecuteProcedure(string name, IReadOnlyList<Parameter> parameters);
    /// <summary>Transaction manager requests (SqlConnection.BeginTransaction / Commit / Rollback).</summary>
    void BeginTransaction();
    void Commit();
    void Rollback();
    bool InTransaction { get; }
    /// <summary>RESETCONNECTION from the pool: roll back an open transaction, drop temp tables.</summary>
    void Reset();
}
