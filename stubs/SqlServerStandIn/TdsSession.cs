// SQL Server 替身: 一个客户端连接上的 TDS 7.4 会话 (不加密)。请求交给一个 PostgreSQL 会话执行。
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

class TdsSession
{
    const byte DML = 0xC5;

    readonly Stream net;
    readonly string pgConnStr;
    NpgsqlConnection pg;
    int packetSize = 4096;
    long tranId;
    string bulkTable;

    public TdsSession(Stream net, string pgConnStr)
    {
        this.net = net;
        this.pgConnStr = pgConnStr;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (data == null)
                {
                    return;
                }
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: Send(0x04, PreloginReply()); continue;
                    case 0x10: Login(data, w); break;
                    case 0x01: Batch(Encoding.Unicode.GetString(data, HeadersLength(data), data.Length - HeadersLength(data)), new List<NpgsqlParameter>(), w); break;
                    case 0x03: Rpc(data, w); break;
                    case 0x0E: TransactionRequest(data, w); break;
                    case 0x07: BulkLoad(data, w); break;
                    case 0x06: w.Done(0x20, 0, 0); break;
                    default: throw new NotSupportedException("TDS packet type " + type);
                }
                Send(0x04, w.ToArray());
            }
        }
        finally
        {
            pg?.Dispose();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        byte type;
        while (true)
        {
            byte[] head = ReadExact(8);
            if (head == null)
            {
                return (0, null);
            }
            type = head[0];
            ms.Write(ReadExact(((head[2] << 8) | head[3]) - 8));
            if ((head[1] & 1) != 0)
            {
                return (type, ms.ToArray());
            }
        }
    }

    byte[] ReadExact(int n)
    {
        byte[] buf = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = net.Read(buf, got, n - got);
            if (r == 0)
            {
                return null;
            }
            got += r;
        }
        return buf;
    }

    void Send(byte type, byte[] payload)
    {
        int max = packetSize - 8, pos = 0;
        byte id = 1;
        do
        {
            int len = Math.Min(max, payload.Length - pos);
            bool last = pos + len >= payload.Length;
            var packet = new byte[len + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((len + 8) >> 8);
            packet[3] = (byte)(len + 8);
            packet[6] = id++;
            Array.Copy(payload, pos, packet, 8, len);
            net.Write(packet);
            pos += len;
        } while (pos < payload.Length);
        net.Flush();
    }

    static int HeadersLength(byte[] data)
    {
        return BitConverter.ToInt32(data, 0);
    }

    /// <summary>
    /// The reply refuses encryption, so the session always runs without TLS, whereas SQL Server can
    /// negotiate encryption at this step.
    /// </summary>
    static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION (2 = 不支持), INSTOPT, THREADID, MARS, 结束符
        byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var head = new MemoryStream();
        var body = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            head.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length });
            body.Write(values[i]);
            offset += values[i].Length;
        }
        head.WriteByte(0xFF);
        body.WriteTo(head);
        return head.ToArray();
    }

    /// <summary>
    /// Only the packet size and database name are read from the login record; user name and
    /// password are never checked, unlike SQL Server, which authenticates every login. The database
    /// change token reports the requested database as current, but queries still run in the
    /// database named by the PostgreSQL connection string.
    /// </summary>
    void Login(byte[] data, TokenWriter w)
    {
        packetSize = BitConverter.ToInt32(data, 8);
        string database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
        pg = new NpgsqlConnection(pgConnStr);
        pg.Open();
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, TokenWriter.Collation, Array.Empty<byte>());
        w.EnvChange(4, packetSize.ToString(), "4096");
        var ack = new TokenWriter();
        ack.Byte(1);
        ack.Bytes(new byte[] { 0x74, 0, 0, 4 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Byte(0xAD);
        w.UShort(ack.Length);
        w.Bytes(ack.ToArray());
        w.Done(0, 0, 0);
    }

    /// <summary>
    /// Only begin, commit and rollback requests are handled; any other request code throws out of
    /// Run and ends the session, whereas SQL Server also accepts further transaction manager
    /// requests such as save points.
    /// </summary>
    void TransactionRequest(byte[] data, TokenWriter w)
    {
        int request = BitConverter.ToUInt16(data, HeadersLength(data));
        byte[] old = BitConverter.GetBytes(tranId);
        switch (request)
        {
            case 5:
                Exec("BEGIN");
                tranId++;
                w.EnvChangeBytes(8, BitConverter.GetBytes(tranId), Array.Empty<byte>());
                break;
            case 7:
                Exec("COMMIT");
                w.EnvChangeBytes(9, Array.Empty<byte>(), old);
                break;
            case 8:
                Exec("ROLLBACK");
                w.EnvChangeBytes(10, Array.Empty<byte>(), old);
                break;
            default:
                throw new NotSupportedException("transaction manager request " + request);
        }
        w.Done(0, 0, 0);
    }

    void Exec(string sql)
    {
        using (var cmd = new NpgsqlCommand(sql, pg))
        {
            cmd.ExecuteNonQuery();
        }
    }

    void Rpc(byte[] data, TokenWriter w)
    {
        var r = new TdsReader(data, HeadersLength(data));
        int nameLength = r.UShort();
        string proc = nameLength == 0xFFFF ? "#" + r.UShort() : r.Unicode(nameLength);
        r.UShort();
        var ps = new List<NpgsqlParameter>();
        while (!r.End)
        {
            string name = r.Unicode(r.Byte()).TrimStart('@');
            // The parameter status flags are skipped, so output parameters are never sent back,
            // whereas SQL Server returns their values after the call.
            r.Byte();
            ps.Add(r.Parameter(name));
        }
        if (proc == "#10" || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            // sp_executesql: @stmt, @params, 然后是语句的参数
            Batch((string)ps[0].Value, ps.Skip(2).ToList(), w);
        }
        else
        {
            Batch("CALL " + proc + "(" + string.Join(",", ps.Select(p => p.ParameterName + " => @" + p.ParameterName)) + ")", ps, w);
        }
    }

    void Batch(string sql, List<NpgsqlParameter> ps, TokenWriter w)
    {
        var tvps = ps.Where(p => p.Value is Tvp).ToList();
        try
        {
            bulkTable = TSql.BulkTable(sql);
            if (bulkTable != null)
            {
                // insert bulk: 记下目标表,数据随后在批量导入消息中到来
                w.Done(0, 0, 0);
                return;
            }
            foreach (NpgsqlParameter tvp in tvps)
            {
                // 表值参数: 行放入该语句使用的临时表,语句中的 @name 读取它
                ps.Remove(tvp);
                string table = "tvp_" + tvp.ParameterName;
                Exec("CREATE TEMP TABLE " + table + " OF " + ((Tvp)tvp.Value).TypeName);
                Insert(table, null, ((Tvp)tvp.Value).Columns, ((Tvp)tvp.Value).Rows);
                sql = System.Text.RegularExpressions.Regex.Replace(sql, "@" + tvp.ParameterName + @"\b", table, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            using (var cmd = new NpgsqlCommand(TSql.Rewrite(sql), pg))
            {
                cmd.Parameters.AddRange(ps.ToArray());
                using (var reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            w.ResultSet(reader);
                        }
                    } while (reader.NextResult());
                    int affected = reader.RecordsAffected;
                    // Statements without a result set get no done token of their own and share
                    // this final one, whereas SQL Server sends a done token for each statement in
                    // a batch.
                    w.Done(affected >= 0 ? 0x10 : 0, DML, Math.Max(affected, 0));
                }
            }
        }
        catch (NpgsqlException ex)
        {
            w.Error(ex.Message);
            w.Done(0x02, 0, 0);
        }
        finally
        {
            foreach (NpgsqlParameter tvp in tvps)
            {
                Exec("DROP TABLE IF EXISTS tvp_" + tvp.ParameterName);
            }
        }
    }

    /// <summary>批量导入消息: 列元数据与行,插入 insert bulk 指定的表</summary>
    void BulkLoad(byte[] data, TokenWriter w)
    {
        var (names, cols, rows) = new TdsReader(data, 0).ReadRows();
        try
        {
            Insert(TSql.Rewrite(bulkTable), names, cols, rows);
            w.Done(0x10, DML, rows.Count);
        }
        catch (NpgsqlException ex)
        {
            w.Error(ex.Message);
            w.Done(0x02, 0, 0);
        }
    }

    void Insert(string table, List<string> names, List<TypeInfo> cols, List<object[]> rows)
    {
        string columns = names == null ? "" : "(" + string.Join(",", names) + ")";
        string values = string.Join(",", cols.Select((c, i) => "@c" + i));
        foreach (object[] row in rows)
        {
            using (var cmd = new NpgsqlCommand("INSERT INTO " + table + columns + " VALUES (" + values + ")", pg))
            {
                cmd.Parameters.AddRange(cols.Select((c, i) => c.Parameter("c" + i, row[i])).ToArray());
                cmd.ExecuteNonQuery();
            }
        }
    }
}

/// <summary>读取 RPC 参数 (TYPE_INFO 与值)</summary>
class TdsReader
{
    readonly byte[] d;
    int pos;

    public TdsReader(byte[] data, int start)
    {
        d = data;
        pos = start;
    }

    public bool End => pos >= d.Length;
    public byte Byte() => d[pos++];
    public int UShort() { pos += 2; return BitConverter.ToUInt16(d, pos - 2); }
    public byte[] Take(int n) { pos += n; return d[(pos - n)..pos]; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Take(chars * 2));

    public NpgsqlParameter Parameter(string name)
    {
        TypeInfo t = ReadTypeInfo();
        if (t.Type == 0xF3)
        {
            return new NpgsqlParameter { ParameterName = name, Value = ReadTvp(t.TvpTypeName) };
        }
        return t.Parameter(name, ReadValue(t));
    }

    /// <summary>TYPE_INFO: 类型、长度和小数位</summary>
    public TypeInfo ReadTypeInfo()
    {
        var t = new TypeInfo { Type = Byte() };
        switch (t.Type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                t.Size = Byte();
                break;
            case 0x6A: case 0x6C:
                t.Size = Byte();
                Byte();
                t.Scale = Byte();
                break;
            case 0x2A:
                t.Scale = Byte();
                break;
            case 0xE7:
                t.Size = UShort();
                Take(5);
                break;
            case 0xA5:
                t.Size = UShort();
                break;
            case 0xF3:
                Unicode(Byte());
                Unicode(Byte());
                t.TvpTypeName = Unicode(Byte());
                break;
            default:
                // Any type not in this switch throws and ends the session, whereas SQL Server
                // accepts many more parameter types.
                throw new NotSupportedException("TDS type 0x" + t.Type.ToString("X2"));
        }
        return t;
    }

    /// <summary>一个值,NULL 为 null</summary>
    public object ReadValue(TypeInfo t)
    {
        switch (t.Type)
        {
            case 0x26: // INTN
                int il = Byte();
                return il == 0 ? null : il == 1 ? (short)Byte() : il == 2 ? BitConverter.ToInt16(Take(2)) : il == 4 ? BitConverter.ToInt32(Take(4)) : BitConverter.ToInt64(Take(8));
            case 0x68: // BITN
                return Byte() == 0 ? null : Byte() != 0;
            case 0x6D: // FLTN
                int fl = Byte();
                return fl == 0 ? null : fl == 4 ? (double)BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8));
            case 0x6A: // DECIMALN
            case 0x6C: // NUMERICN
                int dl = Byte();
                if (dl == 0) return null;
                bool positive = Byte() == 1;
                decimal m = (decimal)new BigInteger(Take(dl - 1), isUnsigned: true) / (decimal)BigInteger.Pow(10, t.Scale);
                return positive ? m : -m;
            case 0x6F: // DATETIMN
                int tl = Byte();
                if (tl == 0) return null;
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(Take(4))).AddMilliseconds(Math.Round(BitConverter.ToUInt32(Take(4)) * 10 / 3.0));
            case 0x2A: // DATETIME2
                int l2 = Byte();
                if (l2 == 0) return null;
                var time = new BigInteger(Take(l2 - 3), isUnsigned: true);
                return DateTime.MinValue.AddDays(Int24()).AddTicks((long)time * (long)Math.Pow(10, 7 - t.Scale));
            case 0x24: // GUID
                return Byte() == 0 ? null : new Guid(Take(16));
            case 0xA5: // VARBINARY
                return t.Size == 0xFFFF ? Plp() : Short();
            default: // NVARCHAR
                byte[] sb = t.Size == 0xFFFF ? Plp() : Short();
                return sb == null ? null : Encoding.Unicode.GetString(sb);
        }
    }

    /// <summary>表值参数: 列的元数据 (列名为空) 和行</summary>
    Tvp ReadTvp(string typeName)
    {
        var tvp = new Tvp { TypeName = typeName };
        int count = UShort();
        for (int i = 0; count != 0xFFFF && i < count; i++)
        {
            Take(6);
            tvp.Columns.Add(ReadTypeInfo());
            Take(Byte() * 2);
        }
        for (byte token = Byte(); token != 0; token = Byte())
        {
            Take(UShort() * (token == 0x10 ? 3 : 2));
        }
        while (Byte() == 0x01)
        {
            tvp.Rows.Add(tvp.Columns.Select(ReadValue).ToArray());
        }
        return tvp;
    }

    /// <summary>COLMETADATA 与 ROW 令牌 (批量导入的数据)</summary>
    public (List<string>, List<TypeInfo>, List<object[]>) ReadRows()
    {
        var names = new List<string>();
        var cols = new List<TypeInfo>();
        var rows = new List<object[]>();
        Byte();
        int count = UShort();
        for (int i = 0; i < count; i++)
        {
            Take(6);
            cols.Add(ReadTypeInfo());
            names.Add(Unicode(Byte()));
        }
        while (Byte() == 0xD1)
        {
            rows.Add(cols.Select(ReadValue).ToArray());
        }
        return (names, cols, rows);
    }

    int Int24() => Byte() | (Byte() << 8) | (Byte() << 16);

    byte[] Short()
    {
        int len = UShort();
        return len == 0xFFFF ? null : Take(len);
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Take(8));
        if (total == ulong.MaxValue)
        {
            return null;
        }
        var ms = new MemoryStream();
        int chunk;
        while ((chunk = BitConverter.ToInt32(Take(4))) > 0)
        {
            ms.Write(Take(chunk));
        }
        return ms.ToArray();
    }
}

class TypeInfo
{
    public byte Type;
    public int Size;
    public int Scale;
    public string TvpTypeName;

    public NpgsqlDbType DbType => Type switch
    {
        0x26 => Size == 8 ? NpgsqlDbType.Bigint : Size == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint,
        0x68 => NpgsqlDbType.Boolean,
        0x6D => NpgsqlDbType.Double,
        0x6A or 0x6C => NpgsqlDbType.Numeric,
        0x6F or 0x2A => NpgsqlDbType.Timestamp,
        0x24 => NpgsqlDbType.Uuid,
        0xA5 => NpgsqlDbType.Bytea,
        _ => NpgsqlDbType.Text
    };

    // 空值不带类型,由 PostgreSQL 按上下文推断 (如同 SQL Server 的隐式转换)
    public NpgsqlParameter Parameter(string name, object value) =>
        new NpgsqlParameter(name, value == null ? NpgsqlDbType.Unknown : DbType) { Value = value ?? DBNull.Value };
}

class Tvp
{
    public string TypeName;
    public List<TypeInfo> Columns = new List<TypeInfo>();
    public List<object[]> Rows = new List<object[]>();
}

/// <summary>写 TDS 的令牌流</summary>
class TokenWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream ms = new MemoryStream();

    public int Length => (int)ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public void Byte(int b) => ms.WriteByte((byte)b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public void Int(int v) => Bytes(BitConverter.GetBytes(v));
    public void Long(long v) => Bytes(BitConverter.GetBytes(v));

    public void BVarChar(string s)
    {
        Byte(s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        Byte(0xE3);
        UShort(3 + 2 * (newValue.Length + oldValue.Length));
        Byte(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(3 + newValue.Length + oldValue.Length);
        Byte(type);
        Byte(newValue.Length);
        Bytes(newValue);
        Byte(oldValue.Length);
        Bytes(oldValue);
    }

    public void Done(int status, int curCmd, long count)
    {
        Byte(0xFD);
        UShort(status);
        UShort(curCmd);
        Long(count);
    }

    /// <summary>
    /// Every PostgreSQL error goes out with the fixed number 50000, state 1, class 16 and server
    /// name standin. SQL Server instead sends the number, state and severity of the actual error.
    /// </summary>
    public void Error(string message)
    {
        var e = new TokenWriter();
        e.Int(50000);
        e.Byte(1);
        e.Byte(16);
        e.UShort(message.Length);
        e.Bytes(Encoding.Unicode.GetBytes(message));
        e.BVarChar("standin");
        e.BVarChar("");
        e.Int(1);
        Byte(0xAA);
        UShort(e.Length);
        Bytes(e.ToArray());
    }

    /// <summary>一个结果集: COLMETADATA, ROW..., DONE</summary>
    public void ResultSet(NpgsqlDataReader reader)
    {
        int n = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++)
            {
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        var cols = new Column[n];
        var schema = reader.GetColumnSchema();
        for (int i = 0; i < n; i++)
        {
            cols[i] = new Column(reader.GetName(i), reader.GetFieldType(i), schema[i].NumericScale, rows.Select(r => r[i]).Where(v => v != null));
        }
        Byte(0x81);
        UShort(n);
        foreach (Column c in cols)
        {
            c.WriteMeta(this);
        }
        foreach (object[] row in rows)
        {
            Byte(0xD1);
            for (int i = 0; i < n; i++)
            {
                cols[i].WriteValue(this, row[i]);
            }
        }
        Done(0x11, 0xC1, rows.Count);
    }

    public void Plp(byte[] data)
    {
        if (data == null)
        {
            Long(-1);
            return;
        }
        Long(data.Length);
        if (data.Length > 0)
        {
            Int(data.Length);
            Bytes(data);
        }
        Int(0);
    }

    public void ShortOrPlp(byte[] data, bool plp)
    {
        if (plp)
        {
            Plp(data);
        }
        else if (data == null)
        {
            UShort(0xFFFF);
        }
        else
        {
            UShort(data.Length);
            Bytes(data);
        }
    }

    /// <summary>结果列: 由 .NET 类型选定 TDS 类型</summary>
    class Column
    {
        readonly string name;
        readonly Type type;
        readonly byte tds;
        readonly int size;
        readonly bool plp;

        public Column(string name, Type type, int? scale, IEnumerable<object> values)
        {
            this.name = name;
            this.type = type;
            if (type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                tds = 0x26;
                size = type == typeof(short) ? 2 : type == typeof(int) ? 4 : 8;
            }
            else if (type == typeof(bool)) { tds = 0x68; size = 1; }
            else if (type == typeof(float) || type == typeof(double)) { tds = 0x6D; size = 8; }
            else if (type == typeof(decimal))
            {
                tds = 0x6A;
                size = scale ?? Math.Min(20, values.Select(v => (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max());
            }
            else if (type == typeof(DateTime)) tds = 0x2A;
            else if (type == typeof(Guid)) tds = 0x24;
            else if (type == typeof(byte[]))
            {
                tds = 0xA5;
                plp = values.Any(v => ((byte[])v).Length > 8000);
            }
            else
            {
                tds = 0xE7;
                plp = values.Any(v => Text(v).Length > 4000);
            }
        }

        static string Text(object v) => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

        public void WriteMeta(TokenWriter w)
        {
            w.Int(0);
            // These flags mark every result column nullable, whatever PostgreSQL knows about it,
            // unlike SQL Server, which reports each column's real nullability.
            w.UShort(0x0009);
            w.Byte(tds);
            switch (tds)
            {
                case 0x26: case 0x68: case 0x6D: w.Byte(size); break;
                case 0x6A: w.Byte(17); w.Byte(38); w.Byte(size); break;
                // Date and time results are always described as datetime2 with scale 7, whereas
                // SQL Server sends the column's declared type.
                case 0x2A: w.Byte(7); break;
                case 0x24: w.Byte(16); break;
                case 0xA5: w.UShort(plp ? 0xFFFF : 8000); break;
                case 0xE7: w.UShort(plp ? 0xFFFF : 8000); w.Bytes(Collation); break;
            }
            w.BVarChar(name);
        }

        public void WriteValue(TokenWriter w, object v)
        {
            switch (tds)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(size);
                    if (tds == 0x68) w.Byte((bool)v ? 1 : 0);
                    else if (tds == 0x6D) w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v)));
                    else if (size == 2) w.UShort((short)v);
                    else if (size == 4) w.Int((int)v);
                    else w.Long((long)v);
                    return;
                case 0x6A:
                    if (v == null) { w.Byte(0); return; }
                    decimal d = (decimal)v;
                    var mag = BigInteger.Parse(Math.Abs(d).ToString("F" + size, System.Globalization.CultureInfo.InvariantCulture).Replace(".", ""));
                    var bytes = new byte[16];
                    mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.Byte(17);
                    w.Byte(d < 0 ? 0 : 1);
                    w.Bytes(bytes);
                    return;
                case 0x2A:
                    if (v == null) { w.Byte(0); return; }
                    DateTime t = (DateTime)v;
                    w.Byte(8);
                    w.Bytes(BitConverter.GetBytes(t.TimeOfDay.Ticks)[..5]);
                    w.Bytes(BitConverter.GetBytes((int)(t.Date - DateTime.MinValue).TotalDays)[..3]);
                    return;
                case 0x24:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(16);
                    w.Bytes(((Guid)v).ToByteArray());
                    return;
                case 0xA5:
                    w.ShortOrPlp((byte[])v, plp);
                    return;
                default:
                    w.ShortOrPlp(v == null ? null : Encoding.Unicode.GetBytes(Text(v)), plp);
                    return;
            }
        }
    }
}
