// SQL Server stand-in (not SQL Server): reads the body of a TDS request (ALL_HEADERS, RPC parameters with
// their TYPE_INFO and values, table-valued parameters).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A parsed TYPE_INFO.</summary>
sealed class TdsTypeInfo
{
    public byte Type;
    public int Length;
    public byte Precision;
    public byte Scale;
    /// <summary>A fixed-length type (no length byte before its value).</summary>
    public bool Fixed;
    public string? TableTypeName;
    public ColumnType Column = new();
}

sealed class TdsReader
{
    static readonly DateTime DateTimeBase = new(1900, 1, 1);

    readonly byte[] _b;
    int _p;

    public TdsReader(byte[] b) { _b = b; }

    public bool End => _p >= _b.Length;
    public int Position => _p;

    ReadOnlySpan<byte> Take(int n)
    {
        if (n < 0 || _p + n > _b.Length) throw new InvalidDataException("Request shorter than its contents.");
        var s = new ReadOnlySpan<byte>(_b, _p, n);
        _p += n;
        return s;
    }

    public byte Byte() => Take(1)[0];
    public byte Peek() => _p < _b.Length ? _b[_p] : throw new InvalidDataException("Request ends early.");
    public ushort UShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
    public int Int() => BinaryPrimitives.ReadInt32LittleEndian(Take(4));
    public long Long() => BinaryPrimitives.ReadInt64LittleEndian(Take(8));
    public byte[] Bytes(int n) => Take(n).ToArray();
    public void Skip(int n) => Take(n);
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVarChar() => Unicode(Byte());
    public string UsVarChar() => Unicode(UShort());
    public string Rest() => Encoding.Unicode.GetString(Take(_b.Length - _p));

    /// <summary>Skips ALL_HEADERS (its total length counts itself).</summary>
    public void SkipAllHeaders()
    {
        int total = Int();
        Skip(total - 4);
    }

    // ---- RPC parameters ----

    public Parameter Parameter()
    {
        var p = new Parameter { Name = BVarChar() };
        byte status = Byte();
        p.IsOutput = (status & 0x01) != 0;
        TdsTypeInfo ti = TypeInfo();
        p.Type = ti.Column;
        if (ti.Type == 0xF3) Tvp(p, ti);
        else p.Value = Value(ti);
        return p;
    }

    TdsTypeInfo TypeInfo()
    {
        var ti = new TdsTypeInfo { Type = Byte() };
        ColumnType c = ti.Column;
        switch (ti.Type)
        {
            case 0x1F: ti.Fixed = true; c.Kind = SqlKind.NVarChar; break;
            case 0x30: ti.Fixed = true; ti.Length = 1; c.Kind = SqlKind.TinyInt; break;
            case 0x32: ti.Fixed = true; ti.Length = 1; c.Kind = SqlKind.Bit; break;
            case 0x34: ti.Fixed = true; ti.Length = 2; c.Kind = SqlKind.SmallInt; break;
            case 0x38: ti.Fixed = true; ti.Length = 4; c.Kind = SqlKind.Int; break;
            case 0x7F: ti.Fixed = true; ti.Length = 8; c.Kind = SqlKind.BigInt; break;
            case 0x3B: ti.Fixed = true; ti.Length = 4; c.Kind = SqlKind.Real; break;
            case 0x3E: ti.Fixed = true; ti.Length = 8; c.Kind = SqlKind.Float; break;
            case 0x3C: ti.Fixed = true; ti.Length = 8; c.Kind = SqlKind.Money; break;
            case 0x7A: ti.Fixed = true; ti.Length = 4; c.Kind = SqlKind.Money; break;
            case 0x3D: ti.Fixed = true; ti.Length = 8; c.Kind = SqlKind.DateTime; break;
            case 0x3A: ti.Fixed = true; ti.Length = 4; c.Kind = SqlKind.SmallDateTime; break;
            case 0x26:
                ti.Length = Byte();
                c.Kind = ti.Length switch { 1 => SqlKind.TinyInt, 2 => SqlKind.SmallInt, 8 => SqlKind.BigInt, _ => SqlKind.Int };
                break;
            case 0x68: ti.Length = Byte(); c.Kind = SqlKind.Bit; break;
            case 0x6D: ti.Length = Byte(); c.Kind = ti.Length == 4 ? SqlKind.Real : SqlKind.Float; break;
            case 0x6E: ti.Length = Byte(); c.Kind = SqlKind.Money; break;
            case 0x6F: ti.Length = Byte(); c.Kind = ti.Length == 4 ? SqlKind.SmallDateTime : SqlKind.DateTime; break;
            case 0x24: ti.Length = Byte(); c.Kind = SqlKind.UniqueIdentifier; break;
            case 0x6A:
            case 0x6C:
                ti.Length = Byte();
                ti.Precision = c.Precision = Byte();
                ti.Scale = c.Scale = Byte();
                c.Kind = SqlKind.Decimal;
                break;
            case 0x28: c.Kind = SqlKind.Date; break;
            case 0x29: ti.Scale = c.Scale = Byte(); c.Kind = SqlKind.Time; break;
            case 0x2A: ti.Scale = c.Scale = Byte(); c.Kind = SqlKind.DateTime2; break;
            case 0x2B: ti.Scale = c.Scale = Byte(); c.Kind = SqlKind.DateTimeOffset; break;
            case 0xE7:
            case 0xEF:
                ti.Length = UShort();
                Skip(5);
                c.Kind = ti.Type == 0xE7 ? SqlKind.NVarChar : SqlKind.NChar;
                c.Length = ti.Length == 0xFFFF ? -1 : ti.Length / 2;
                break;
            case 0xA7:
            case 0xAF:
                ti.Length = UShort();
                Skip(5);
                c.Kind = ti.Type == 0xA7 ? SqlKind.VarChar : SqlKind.Char;
                c.Length = ti.Length == 0xFFFF ? -1 : ti.Length;
                break;
            case 0xA5:
            case 0xAD:
                ti.Length = UShort();
                c.Kind = ti.Type == 0xA5 ? SqlKind.VarBinary : SqlKind.Binary;
                c.Length = ti.Length == 0xFFFF ? -1 : ti.Length;
                break;
            case 0x23:
            case 0x63:
                ti.Length = Int();
                Skip(5);
                c.Kind = ti.Type == 0x23 ? SqlKind.Text : SqlKind.NText;
                c.Length = -1;
                break;
            case 0x22:
                ti.Length = Int();
                c.Kind = SqlKind.Image;
                c.Length = -1;
                break;
            case 0xF1:
                if (Byte() == 1)
                {
                    BVarChar();
                    BVarChar();
                    UsVarChar();
                }
                c.Kind = SqlKind.Xml;
                c.Length = -1;
                break;
            case 0xF3:
                string db = BVarChar(), schema = BVarChar(), name = BVarChar();
                ti.TableTypeName = string.Join(".", new[] { db, schema, name }.Where(s => s.Length > 0));
                c.Kind = SqlKind.Table;
                break;
            default:
                throw new InvalidDataException($"Unsupported parameter type 0x{ti.Type:X2}.");
        }
        return ti;
    }

    void Tvp(Parameter p, TdsTypeInfo ti)
    {
        p.TableTypeName = ti.TableTypeName;
        var columns = new List<Column>();
        var types = new List<TdsTypeInfo>();
        var isDefault = new List<bool>();
        int count = UShort();
        if (count != 0xFFFF)
        {
            for (int i = 0; i < count; i++)
            {
                Int(); // user type
                int flags = UShort();
                TdsTypeInfo cti = TypeInfo();
                string name = BVarChar();
                columns.Add(new Column { Name = name, Type = cti.Column, Nullable = (flags & 0x01) != 0 });
                types.Add(cti);
                isDefault.Add((flags & 0x0200) != 0);
            }
        }
        // Optional TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING, then TVP_END; then the rows, then TVP_END.
        while (true)
        {
            byte token = Byte();
            if (token == 0x00) break;
            if (token == 0x10) Skip(UShort() * 3);
            else if (token == 0x11) Skip(UShort() * 2);
            else throw new InvalidDataException($"Unexpected TVP token 0x{token:X2}.");
        }
        var rows = new List<object?[]>();
        while (true)
        {
            byte token = Byte();
            if (token == 0x00) break; // TVP_END
            switch (token)
            {
                case 0x01: // TVP_ROW
                    var row = new object?[types.Count];
                    for (int i = 0; i < types.Count; i++) row[i] = isDefault[i] ? null : Value(types[i]);
                    rows.Add(row);
                    break;
                default:
                    throw new InvalidDataException($"Unexpected TVP token 0x{token:X2}.");
            }
        }
        p.TableColumns = columns;
        p.TableRows = rows;
    }

    object? Value(TdsTypeInfo ti)
    {
        byte[]? data;
        switch (ti.Type)
        {
            case 0x1F:
                return null;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                if (ti.Length == 0xFFFF) data = Plp();
                else
                {
                    int n = UShort();
                    data = n == 0xFFFF ? null : Bytes(n);
                }
                break;
            case 0x23: case 0x63: case 0x22:
            {
                int n = Int();
                data = n == -1 ? null : Bytes(n);
                break;
            }
            case 0xF1:
                data = Plp();
                break;
            default:
                if (ti.Fixed) data = Bytes(ti.Length);
                else
                {
                    int n = Byte();
                    data = n == 0 ? null : Bytes(n);
                }
                break;
        }
        return data == null ? null : Decode(ti, data);
    }

    /// <summary>A PLP value: total length (all ones = NULL), then chunks until a zero-length chunk.</summary>
    byte[]? Plp()
    {
        long total = Long();
        if (total == -1) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = Int();
            if (n == 0) break;
            ms.Write(Take(n));
        }
        return ms.ToArray();
    }

    static object Decode(TdsTypeInfo ti, byte[] d)
    {
        switch (ti.Type)
        {
            case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F:
                return d.Length switch
                {
                    1 => d[0],
                    2 => BinaryPrimitives.ReadInt16LittleEndian(d),
                    4 => BinaryPrimitives.ReadInt32LittleEndian(d),
                    _ => (object)BinaryPrimitives.ReadInt64LittleEndian(d),
                };
            case 0x68: case 0x32:
                return d[0] != 0;
            case 0x6A: case 0x6C:
                return DecodeDecimal(d, ti.Scale);
            case 0x6D: case 0x3B: case 0x3E:
                return d.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(d) : BinaryPrimitives.ReadDoubleLittleEndian(d);
            case 0x6E: case 0x3C: case 0x7A:
                if (d.Length == 4) return BinaryPrimitives.ReadInt32LittleEndian(d) / 10000m;
                long money = ((long)BinaryPrimitives.ReadInt32LittleEndian(d) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(4));
                return money / 10000m;
            case 0x6F: case 0x3D: case 0x3A:
                if (d.Length == 4)
                    return DateTimeBase.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(d)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(2)));
                int days = BinaryPrimitives.ReadInt32LittleEndian(d);
                uint t300 = BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(4));
                return DateTimeBase.AddDays(days).AddMilliseconds(Math.Round(t300 * 10 / 3.0));
            case 0x28:
                return new DateTime(Unsigned(d, 0, 3) * TimeSpan.TicksPerDay);
            case 0x29:
                return new TimeSpan(TimeTicks(d, 0, d.Length, ti.Scale));
            case 0x2A:
                return new DateTime(Unsigned(d, d.Length - 3, 3) * TimeSpan.TicksPerDay + TimeTicks(d, 0, d.Length - 3, ti.Scale));
            case 0x2B:
            {
                int n = d.Length - 5;
                var utc = new DateTime(Unsigned(d, n, 3) * TimeSpan.TicksPerDay + TimeTicks(d, 0, n, ti.Scale));
                var offset = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(d.AsSpan(n + 3)));
                return new DateTimeOffset(utc.Add(offset), offset);
            }
            case 0x24:
                return new Guid(d);
            case 0xE7: case 0xEF: case 0x63:
                return Encoding.Unicode.GetString(d);
            case 0xF1:
                return Encoding.Unicode.GetString(d).TrimStart('\uFEFF');
            case 0xA7: case 0xAF: case 0x23:
                return TdsText.Ansi.GetString(d);
            default:
                return d;
        }
    }

    static long Unsigned(byte[] d, int at, int count)
    {
        long v = 0;
        for (int i = count - 1; i >= 0; i--) v = (v << 8) | d[at + i];
        return v;
    }

    static long TimeTicks(byte[] d, int at, int count, int scale)
    {
        long v = Unsigned(d, at, count);
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }

    static decimal DecodeDecimal(byte[] d, int scale)
    {
        bool negative = d[0] == 0;
        var mantissa = new BigInteger(d.AsSpan(1), isUnsigned: true, isBigEndian: false);
        if (mantissa < (BigInteger.One << 96))
        {
            var mb = new byte[12];
            byte[] raw = mantissa.ToByteArray(isUnsigned: true, isBigEndian: false);
            Array.Copy(raw, mb, Math.Min(12, raw.Length));
            return new decimal(BitConverter.ToInt32(mb, 0), BitConverter.ToInt32(mb, 4), BitConverter.ToInt32(mb, 8), negative, (byte)Math.Min(scale, 28));
        }
        decimal big = (decimal)(mantissa / BigInteger.Pow(10, scale));
        return negative ? -big : big;
    }
}
