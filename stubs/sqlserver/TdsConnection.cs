// SQL Server stand-in (not SQL Server): one client connection speaking TDS 7.4 — pre-login, login, SQL
// batches, RPC (stored procedures, sp_executesql), transaction manager requests and attention — handing
// each request to an engine session and writing its results back as TDS tokens.
using System.Net.Sockets;

namespace SqlServerStandIn;

/// <summary>
/// Serves one client socket: Run joins packets into whole messages up to the end-of-message status
/// bit, and Handle dispatches them, refusing batches, RPCs and transaction requests until a login
/// has opened an engine session. Each request runs through Run, which turns exceptions into error
/// results, and WriteReply buffers tokens in the shared TdsWriter before sending 4096-byte packets.
/// Transaction state is compared before and after each request to emit begin, commit or rollback
/// environment changes.
/// </summary>
sealed class TdsConnection
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TransactionManager = 0x0E, Attention = 0x06;
    const int PacketSize = 4096;
    const string ServerName = "127.0.0.1";
    const int SpExecuteSql = 10;

    readonly TcpClient _client;
    readonly IEngine _engine;
    readonly NetworkStream _stream;
    readonly TdsWriter _w = new();
    ISession? _session;
    long _transactionCounter;
    byte[] _transaction = new byte[8];

    public TdsConnection(TcpClient client, IEngine engine)
    {
        _client = client;
        _engine = engine;
        _stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var message = ReadMessage();
                if (message == null) break;
                var (type, status, payload) = message.Value;
                if ((status & 0x18) != 0 && _session != null) _session.Reset(); // RESETCONNECTION(SKIPTRAN)
                if (!Handle(type, payload)) break;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or InvalidDataException or ObjectDisposedException)
        {
            if (e is InvalidDataException) Console.Error.WriteLine($"tds: closing connection: {e.Message}");
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"tds: closing connection: {e}");
        }
        finally
        {
            try { _session?.Dispose(); } catch (Exception e) { Console.Error.WriteLine($"tds: session dispose: {e.Message}"); }
            _client.Close();
        }
    }

    (byte Type, byte Status, byte[] Payload)? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadExact(header, header.Length))
            {
                if (first) return null;
                throw new IOException("Connection closed inside a message.");
            }
            int length = (header[2] << 8) | header[3];
            if (length < 8) throw new InvalidDataException("Bad packet length.");
            var data = new byte[length - 8];
            if (!ReadExact(data, data.Length)) throw new IOException("Connection closed inside a packet.");
            body.Write(data);
            if (first)
            {
                type = header[0];
                status = header[1];
                first = false;
            }
            if ((header[1] & 0x01) != 0) break;
        }
        return (type, status, body.ToArray());
    }

    bool ReadExact(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = _stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    bool Handle(byte type, byte[] payload)
    {
        switch (type)
        {
            case PreLogin:
                PreLoginReply();
                return true;
            case Login7:
                return Login(payload);
            case SqlBatch:
                if (_session == null) return false;
                Batch(new TdsReader(payload));
                return true;
            case Rpc:
                if (_session == null) return false;
                RpcRequest(new TdsReader(payload));
                return true;
            case TransactionManager:
                if (_session == null) return false;
                TransactionRequest(new TdsReader(payload));
                return true;
            case Attention:
                // The attention is only acknowledged; nothing is cancelled, since each request
                // finishes before the next message is read, while SQL Server stops the running
                // batch.
                _w.Done(TdsWriter.DoneToken, TdsWriter.DoneAttention, 0, 0);
                _w.Send(_stream, PacketSize);
                return true;
            default:
                throw new InvalidDataException($"Unsupported message type 0x{type:X2}.");
        }
    }

    /// <summary>
    /// Encryption is always answered as not supported, so no TLS follows, unlike SQL Server, which
    /// can negotiate TLS here.
    /// </summary>
    void PreLoginReply()
    {
        // Options: VERSION (6 bytes), ENCRYPTION (1 byte, 0x02 = not supported), terminator.
        byte[] reply =
        {
            0x00, 0x00, 0x0B, 0x00, 0x06,
            0x01, 0x00, 0x11, 0x00, 0x01,
            0xFF,
            15, 0, 0x07, 0xD0, 0x00, 0x00,
            0x02,
        };
        var ms = new MemoryStream(reply.Length + 8);
        ms.Write(new byte[] { 0x04, 0x01, 0x00, (byte)(reply.Length + 8), 0x00, 0x00, 0x01, 0x00 });
        ms.Write(reply);
        _stream.Write(ms.ToArray());
        _stream.Flush();
    }

    /// <summary>
    /// Only the packet size and database name are read; user name and password are ignored here,
    /// while SQL Server checks them.
    /// </summary>
    bool Login(byte[] login)
    {
        // Fixed part: packet size at byte 8; the database name's offset and length (in characters) at 68 and 70.
        if (login.Length < 94) throw new InvalidDataException("Short LOGIN7.");
        int packetSize = BitConverter.ToInt32(login, 8);
        int dbOffset = BitConverter.ToUInt16(login, 68);
        int dbLength = BitConverter.ToUInt16(login, 70);
        var r = new TdsReader(login);
        r.Skip(dbOffset);
        string database = r.Unicode(dbLength);
        if (database.Length == 0) database = "ElreDor";

        try
        {
            _session = _engine.Open(database);
        }
        catch (Exception e)
        {
            _w.Error(new ErrorResult { Number = 4060, Severity = 11, Message = $"Cannot open database \"{database}\" requested by the login. {e.Message}" }, ServerName);
            _w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
            _w.Send(_stream, PacketSize);
            return false;
        }

        _w.EnvChange(1, database, "master");
        _w.EnvChangeBytes(7, TdsText.Collation, Array.Empty<byte>());
        _w.LoginAck("SqlServerStandIn");
        // The packet size is always 4096 whatever the client asked, while SQL Server normally
        // accepts the requested size.
        _w.EnvChange(4, PacketSize.ToString(), packetSize.ToString());
        _w.Done(TdsWriter.DoneToken, 0, 0, 0);
        _w.Send(_stream, PacketSize);
        return true;
    }

    void Batch(TdsReader r)
    {
        r.SkipAllHeaders();
        string sql = r.Rest();
        bool wasIn = _session!.InTransaction;
        List<Result> results = Run(() => _session.ExecuteBatch(sql));
        WriteReply(() =>
        {
            bool error = WriteResults(results, TdsWriter.DoneToken);
            TransactionChange(wasIn);
            _w.Done(TdsWriter.DoneToken, error ? TdsWriter.DoneError : 0, 0, 0);
        });
    }

    void RpcRequest(TdsReader r)
    {
        r.SkipAllHeaders();
        var calls = new List<(string? Name, int Id, List<Parameter> Parameters)>();
        while (!r.End)
        {
            string? name = null;
            int id = 0;
            int nameLength = r.UShort();
            if (nameLength == 0xFFFF) id = r.UShort();
            else name = r.Unicode(nameLength);
            r.UShort(); // option flags
            var parameters = new List<Parameter>();
            while (!r.End)
            {
                if (r.Peek() == 0xFF) // batch separator: another RPC follows
                {
                    r.Byte();
                    break;
                }
                parameters.Add(r.Parameter());
            }
            calls.Add((name, id, parameters));
        }

        bool wasIn = _session!.InTransaction;
        var replies = new List<(List<Result> Results, List<Parameter> Parameters)>();
        foreach (var call in calls)
        {
            List<Result> results = Run(() =>
            {
                if (call.Name != null) return _session.ExecuteProcedure(call.Name, call.Parameters);
                // Of the numbered system procedures only sp_executesql is run here; other ids get
                // error 2812.
                if (call.Id == SpExecuteSql && call.Parameters.Count > 0)
                {
                    string sql = call.Parameters[0].Value as string ?? "";
                    return _session.ExecuteSql(sql, call.Parameters.Skip(2).ToList());
                }
                return new List<Result> { new ErrorResult { Number = 2812, Message = $"Could not find stored procedure with id {call.Id}." } };
            });
            replies.Add((results, call.Parameters));
        }

        WriteReply(() =>
        {
            for (int i = 0; i < replies.Count; i++)
            {
                bool error = WriteResults(replies[i].Results, TdsWriter.DoneInProcToken, replies[i].Parameters);
                bool last = i == replies.Count - 1;
                if (last) TransactionChange(wasIn);
                _w.Done(TdsWriter.DoneProcToken, (error ? TdsWriter.DoneError : 0) | (last ? 0 : TdsWriter.DoneMore), 0, 0);
            }
        });
    }

    void TransactionRequest(TdsReader r)
    {
        r.SkipAllHeaders();
        int request = r.UShort();
        bool wasIn = _session!.InTransaction;
        List<Result> results = Run(() =>
        {
            switch (request)
            {
                case 5: _session.BeginTransaction(); break;
                case 7: _session.Commit(); break;
                case 8: _session.Rollback(); break;
                default: throw new NotSupportedException($"Transaction manager request {request} is not supported.");
            }
            return new List<Result>();
        });
        WriteReply(() =>
        {
            bool error = WriteResults(results, TdsWriter.DoneToken);
            if (!error)
            {
                if (request == 5)
                {
                    BeginDescriptor();
                    _w.EnvChangeBytes(8, _transaction, Array.Empty<byte>());
                }
                else _w.EnvChangeBytes(request == 7 ? 9 : 10, Array.Empty<byte>(), _transaction);
            }
            else TransactionChange(wasIn);
            _w.Done(TdsWriter.DoneToken, error ? TdsWriter.DoneError : 0, 0, 0);
        });
    }

    void BeginDescriptor()
    {
        _transactionCounter++;
        _transaction = BitConverter.GetBytes(_transactionCounter);
    }

    /// <summary>Tells the client when a request began or ended a transaction (BEGIN TRAN / COMMIT / ROLLBACK in T-SQL).</summary>
    void TransactionChange(bool wasIn)
    {
        bool isIn = _session!.InTransaction;
        if (!wasIn && isIn)
        {
            BeginDescriptor();
            _w.EnvChangeBytes(8, _transaction, Array.Empty<byte>());
        }
        else if (wasIn && !isIn) _w.EnvChangeBytes(10, Array.Empty<byte>(), _transaction);
    }

    /// <summary>Runs an engine call; an exception becomes an error sent to the client.</summary>
    static List<Result> Run(Func<List<Result>> call)
    {
        try
        {
            return call() ?? new List<Result>();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"tds: engine error: {e}");
            return new List<Result> { new ErrorResult { Message = e.Message } };
        }
    }

    /// <summary>Writes a reply; if writing the results fails (a value that does not convert), the reply becomes that error.</summary>
    void WriteReply(Action write)
    {
        try
        {
            write();
        }
        catch (Exception e) when (e is not IOException)
        {
            Console.Error.WriteLine($"tds: reply error: {e}");
            _w.Clear();
            _w.Error(new ErrorResult { Message = e.Message }, ServerName);
            _w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
        }
        _w.Send(_stream, PacketSize);
    }

    /// <summary>Writes the results of one statement batch or call; returns whether one was an error.</summary>
    bool WriteResults(List<Result> results, byte doneToken, List<Parameter>? parameters = null)
    {
        bool error = false;
        foreach (Result result in results)
        {
            switch (result)
            {
                case ResultSet rs:
                    _w.ResultSet(rs, doneToken);
                    break;
                case RowCount rc:
                    _w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC3, rc.Count);
                    break;
                case ErrorResult e:
                    _w.Error(e, ServerName);
                    if (e.Severity > 10)
                    {
                        error = true;
                        _w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneError, 0, 0);
                    }
                    break;
                case ReturnStatus s:
                    _w.ReturnStatus(s.Value);
                    break;
                case OutputParam o:
                    int ordinal = parameters?.FindIndex(p => SameName(p.Name, o.Name)) ?? -1;
                    Parameter? sent = ordinal >= 0 ? parameters![ordinal] : null;
                    _w.ReturnValue(Math.Max(ordinal, 0), sent?.Name ?? o.Name, sent?.Type ?? o.Type, o.Value);
                    break;
            }
        }
        return error;
    }

    static bool SameName(string a, string b) =>
        string.Equals(a.Trim().TrimStart('@'), b.Trim().TrimStart('@'), StringComparison.OrdinalIgnoreCase);
}
