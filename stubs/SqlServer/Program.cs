// SQL Server stand-in for PlataformaOnline. It is not SQL Server: it speaks just enough TDS 7.4 for the site's
// System.Data.SqlClient (prelogin without encryption, LOGIN7, RPC calls of stored procedures) and
// hands each stored procedure call to the PostgreSQL function of the same name in the database named by the
// login's Initial Catalog (in lower case), as `select * from proc(name => value, ...)`. Results go back as
// COLMETADATA + ROW tokens; a PostgreSQL error, and any other message (SQL batch, transaction manager request),
// goes back as an ERROR token. Credentials are not checked.
// Usage: SqlServer [port] [PostgreSQL connection string without Database]
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.Json;
using Npgsql;
using NpgsqlTypes;

int puerto = args.Length > 0 ? int.Parse(args[0]) : 1433;
string postgres = args.Length > 1 ? args[1] : "Host=127.0.0.1;Username=plataforma;Password=plataforma";
var escucha = new TcpListener(IPAddress.Loopback, puerto);
escucha.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{puerto}");
while (true)
{
    TcpClient cliente = escucha.AcceptTcpClient();
    new Thread(() => new Conexion(cliente, postgres).Atender()) { IsBackground = true }.Start();
}

/// <summary>One TDS connection, handled on its own thread, with its own PostgreSQL connection.</summary>
class Conexion
{
    const byte Tabular = 0x04;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS, code page 1252

    readonly TcpClient cliente;
    readonly NetworkStream red;
    readonly string postgres;
    NpgsqlConnection pg;
    int tamanoPaquete = 4096;

    public Conexion(TcpClient cliente, string postgres)
    {
        this.cliente = cliente;
        red = cliente.GetStream();
        this.postgres = postgres;
    }

    public void Atender()
    {
        try
        {
            while (true)
            {
                var (tipo, datos) = LeerMensaje();
                switch (tipo)
                {
                    case 0x12: Prelogin(); break;
                    case 0x10: Login(datos); break;
                    case 0x03: Rpc(datos); break;
                    case 0x06: Enviar(Done(0xFD, 0x0020, 0)); break;
                    default:
                        Enviar(Error(50000, "This SQL Server stand-in does not run TDS messages of type 0x" + tipo.ToString("X2")),
                            Done(0xFD, 0x0002, 0));
                        break;
                }
            }
        }
        catch (Exception e) when (e is EndOfStreamException || e is IOException) { }
        catch (Exception e)
        {
            Console.Error.WriteLine(e); // a request that this stand-in cannot read closes its connection only
        }
        finally
        {
            pg?.Dispose();
            cliente.Dispose();
        }
    }

    (byte, byte[]) LeerMensaje()
    {
        var mensaje = new MemoryStream();
        byte tipo;
        byte estado;
        var cabecera = new byte[8];
        do
        {
            red.ReadExactly(cabecera);
            tipo = cabecera[0];
            estado = cabecera[1];
            var cuerpo = new byte[BinaryPrimitives.ReadUInt16BigEndian(cabecera.AsSpan(2)) - 8];
            red.ReadExactly(cuerpo);
            mensaje.Write(cuerpo);
        } while ((estado & 0x01) == 0);
        return (tipo, mensaje.ToArray());
    }

    void Enviar(params byte[][] partes)
    {
        byte[] datos = partes.SelectMany(p => p).ToArray();
        int maximo = tamanoPaquete - 8;
        int paquete = 1;
        for (int i = 0; i == 0 || i < datos.Length; i += maximo)
        {
            int largo = Math.Min(maximo, datos.Length - i);
            var cabecera = new byte[8];
            cabecera[0] = Tabular;
            cabecera[1] = (byte)(i + largo >= datos.Length ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(cabecera.AsSpan(2), (ushort)(largo + 8));
            cabecera[6] = (byte)paquete++;
            red.Write(cabecera);
            red.Write(datos, i, largo);
        }
    }

    void Prelogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator
        var opciones = new (byte token, byte[] valor)[]
        {
            (0, new byte[] { 16, 0, 0, 0, 0, 0 }), (1, new byte[] { 0x02 }), (2, new byte[] { 0 }), (3, new byte[4]), (4, new byte[] { 0 })
        };
        var salida = new MemoryStream();
        int desplazamiento = opciones.Length * 5 + 1;
        foreach (var (token, valor) in opciones)
        {
            salida.WriteByte(token);
            salida.Write(new[] { (byte)(desplazamiento >> 8), (byte)desplazamiento, (byte)0, (byte)valor.Length });
            desplazamiento += valor.Length;
        }
        salida.WriteByte(0xFF);
        foreach (var (_, valor) in opciones) salida.Write(valor);
        Enviar(salida.ToArray());
    }

    void Login(byte[] datos)
    {
        int tamano = BinaryPrimitives.ReadInt32LittleEndian(datos.AsSpan(8));
        if (tamano >= 512) tamanoPaquete = tamano;
        int inicio = BinaryPrimitives.ReadUInt16LittleEndian(datos.AsSpan(68));
        int largo = BinaryPrimitives.ReadUInt16LittleEndian(datos.AsSpan(70));
        string baseDatos = Encoding.Unicode.GetString(datos, inicio, largo * 2);
        try
        {
            pg = new NpgsqlConnection(postgres + ";Database=" + baseDatos.ToLowerInvariant());
            pg.Open();
        }
        catch (Exception e)
        {
            Enviar(Error(18456, e.Message), Done(0xFD, 0x0002, 0));
            throw new EndOfStreamException();
        }
        var ack = new Tds();
        ack.U8(1).Bytes(0x74, 0x00, 0x00, 0x04).BVarChar("Microsoft SQL Server").Bytes(16, 0, 0, 0);
        var envBase = new Tds().U8(1).BVarChar(baseDatos).BVarChar("master");
        var envColacion = new Tds().U8(7).U8(5).Bytes(Collation).U8(0);
        var envPaquete = new Tds().U8(4).BVarChar(tamanoPaquete.ToString()).BVarChar("4096");
        Enviar(Token(0xAD, ack), Token(0xE3, envBase), Token(0xE3, envColacion), Token(0xE3, envPaquete), Done(0xFD, 0, 0));
    }

    static byte[] Token(byte token, Tds cuerpo) => new Tds().U8(token).U16(cuerpo.Largo).Bytes(cuerpo.ToArray()).ToArray();

    static byte[] Done(byte token, ushort estado, long filas) =>
        new Tds().U8(token).U16(estado).U16(0xC1).U64((ulong)filas).ToArray();

    static byte[] Error(int numero, string mensaje) =>
        Token(0xAA, new Tds().I32(numero).U8(1).U8(16).USVarChar(mensaje).BVarChar("PostgreSQL").BVarChar("").I32(1));

    // ---- RPC: read the call ----

    void Rpc(byte[] datos)
    {
        var lector = new Lector(datos);
        lector.Pos = BinaryPrimitives.ReadInt32LittleEndian(datos); // skip ALL_HEADERS
        int largoNombre = lector.U16();
        // A call by procedure ID, which SQL Server runs as a built-in procedure (10 is
        // sp_executesql), becomes a call to a PostgreSQL function named sp_ plus the number, such
        // as sp_10.
        string procedimiento = largoNombre == 0xFFFF ? "sp_" + lector.U16() : lector.Unicode(largoNombre);
        lector.U16(); // option flags
        var parametros = new List<(string nombre, object valor, NpgsqlDbType tipo)>();
        while (lector.Pos < datos.Length && datos[lector.Pos] != 0x80 && datos[lector.Pos] != 0xFF)
        {
            string nombre = lector.Unicode(lector.U8()).TrimStart('@');
            // Output parameters (status bit 0x01) are passed as plain inputs and get no
            // RETURNVALUE token back, whereas SQL Server returns their final values to the client.
            byte estado = lector.U8();
            var tipo = lector.TipoInfo();
            object valor = tipo.Tipo == 0xF3 ? lector.Tabla(tipo) : lector.Valor(tipo);
            if ((estado & 0x02) == 0) // a parameter sent as default is left out
            {
                parametros.Add((nombre, valor, TipoPostgres(tipo.Tipo)));
            }
        }
        Ejecutar(procedimiento, parametros);
    }

    static NpgsqlDbType TipoPostgres(byte tipo) => tipo switch
    {
        0xF3 => NpgsqlDbType.Json,
        0x28 => NpgsqlDbType.Date,
        0x26 => NpgsqlDbType.Integer,
        0x6A or 0x6C => NpgsqlDbType.Numeric,
        _ => NpgsqlDbType.Text
    };

    // ---- RPC: run it on PostgreSQL and answer ----

    void Ejecutar(string procedimiento, List<(string nombre, object valor, NpgsqlDbType tipo)> parametros)
    {
        try
        {
            var comando = new NpgsqlCommand { Connection = pg };
            var argumentos = new List<string>();
            foreach (var (nombre, valor, tipo) in parametros)
            {
                argumentos.Add(Identificador(nombre) + " => $" + (argumentos.Count + 1));
                comando.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = tipo, Value = valor ?? DBNull.Value });
            }
            comando.CommandText = "select * from " + Identificador(procedimiento) + "(" + string.Join(", ", argumentos) + ")";
            using var lector = comando.ExecuteReader();
            var columnas = Enumerable.Range(0, lector.FieldCount).Select(i => (nombre: lector.GetName(i), tipo: lector.GetDataTypeName(i).Split('(')[0])).ToList();
            var filas = new List<object[]>();
            while (lector.Read())
            {
                var fila = new object[columnas.Count];
                lector.GetValues(fila);
                filas.Add(fila);
            }
            Enviar(Resultado(columnas, filas), Done(0xFF, 0x0011, filas.Count), Token79(), Done(0xFE, 0, 0));
        }
        catch (Exception e) when (e is PostgresException || e is ArgumentException || e is InvalidCastException)
        {
            Console.Error.WriteLine(procedimiento + ": " + e.Message);
            // Every failure reports error number 50000 and the connection stays open, whereas SQL
            // Server would give the number of the error that actually occurred.
            Enviar(Error(50000, e.Message), Done(0xFE, 0x0002, 0));
        }
    }

    /// <summary>
    /// This RETURNSTATUS token always carries 0, while SQL Server sends the value that the
    /// procedure returned.
    /// </summary>
    static byte[] Token79() => new Tds().U8(0x79).I32(0).ToArray();

    static string Identificador(string nombre)
    {
        if (nombre.Length == 0 || !nombre.All(c => char.IsAsciiLetterOrDigit(c) || c == '_'))
        {
            throw new ArgumentException("Nombre no válido: " + nombre);
        }
        return nombre.ToLowerInvariant();
    }

    static byte[] Resultado(List<(string nombre, string tipo)> columnas, List<object[]> filas)
    {
        var tds = new Tds().U8(0x81).U16(columnas.Count);
        var escalas = new int[columnas.Count];
        for (int c = 0; c < columnas.Count; c++)
        {
            tds.U32(0).U16(0x0001);
            switch (columnas[c].tipo)
            {
                case "integer": case "smallint": tds.U8(0x26).U8(4); break;
                case "boolean": tds.U8(0x68).U8(1); break;
                case "numeric":
                    escalas[c] = filas.Select(f => f[c] is decimal d ? d.Scale : 0).DefaultIfEmpty(0).Max();
                    // Every numeric column is declared with precision 38 and the largest scale
                    // found among its rows, not with the column's own precision and scale as SQL
                    // Server would send them.
                    tds.U8(0x6A).U8(17).U8(38).U8((byte)escalas[c]);
                    break;
                case "date": case "timestamp without time zone": case "timestamp with time zone": tds.U8(0x6F).U8(8); break;
                default: tds.U8(0xE7).U16(8000).Bytes(Collation); break;
            }
            tds.BVarChar(columnas[c].nombre);
        }
        foreach (var fila in filas)
        {
            tds.U8(0xD1);
            for (int c = 0; c < columnas.Count; c++)
            {
                object v = fila[c];
                switch (columnas[c].tipo)
                {
                    case "integer": case "smallint":
                        if (v is DBNull) tds.U8(0); else tds.U8(4).I32(Convert.ToInt32(v));
                        break;
                    case "boolean":
                        if (v is DBNull) tds.U8(0); else tds.U8(1).U8((byte)((bool)v ? 1 : 0));
                        break;
                    case "numeric":
                        if (v is DBNull) { tds.U8(0); break; }
                        decimal d = (decimal)v;
                        var entero = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, escalas[c]));
                        var bytes = new byte[16];
                        entero.ToByteArray().Take(16).ToArray().CopyTo(bytes, 0);
                        tds.U8(17).U8((byte)(d < 0 ? 0 : 1)).Bytes(bytes);
                        break;
                    case "date": case "timestamp without time zone": case "timestamp with time zone":
                        if (v is DBNull) { tds.U8(0); break; }
                        DateTime t = v is DateOnly fecha ? fecha.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                        tds.U8(8).I32((t.Date - new DateTime(1900, 1, 1)).Days).U32((uint)(t.TimeOfDay.Ticks * 3 / 100000));
                        break;
                    default:
                        if (v is DBNull) { tds.U16(0xFFFF); break; }
                        string texto = Convert.ToString(v, CultureInfo.InvariantCulture);
                        // Text beyond 4000 characters is cut to fit the NVARCHAR(4000) type
                        // declared for the column, whereas SQL Server would send an NVARCHAR(MAX)
                        // value whole.
                        if (texto.Length > 4000) texto = texto[..4000];
                        tds.U16(texto.Length * 2).Bytes(Encoding.Unicode.GetBytes(texto));
                        break;
                }
            }
        }
        return tds.ToArray();
    }
}

/// <summary>TYPE_INFO of a parameter or of a table-valued parameter's column.</summary>
record TipoInfo(byte Tipo, int Largo, byte Escala, bool Plp, List<TipoInfo> Columnas = null);

/// <summary>Reads the parts of an RPC request.</summary>
class Lector
{
    readonly byte[] datos;
    public int Pos;

    public Lector(byte[] datos) => this.datos = datos;

    public byte U8() => datos[Pos++];
    public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(datos.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { uint v = BinaryPrimitives.ReadUInt32LittleEndian(datos.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { ulong v = BinaryPrimitives.ReadUInt64LittleEndian(datos.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = datos.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Unicode(int caracteres) => Encoding.Unicode.GetString(Bytes(caracteres * 2));

    public TipoInfo TipoInfo()
    {
        byte tipo = U8();
        switch (tipo)
        {
            case 0x26:
                return new TipoInfo(tipo, U8(), 0, false);
            case 0x6A: case 0x6C:
                int largo = U8();
                U8(); // precision
                return new TipoInfo(tipo, largo, U8(), false);
            case 0x28:
                return new TipoInfo(tipo, 3, 0, false);
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                int maximo = U16();
                Bytes(5); // collation
                return new TipoInfo(tipo, maximo, 0, maximo == 0xFFFF);
            case 0xF3:
                for (int i = 0; i < 3; i++) Unicode(U8()); // database, schema, type name
                int cantidad = U16();
                var columnas = new List<TipoInfo>();
                for (int i = 0; cantidad != 0xFFFF && i < cantidad; i++)
                {
                    U32(); // user type
                    U16(); // flags
                    columnas.Add(TipoInfo());
                    Unicode(U8()); // column name, always empty
                }
                for (byte token = U8(); token != 0; token = U8())
                {
                    int n = U16();
                    Pos += token == 0x10 ? n * 3 : n * 2; // TVP_ORDER_UNIQUE, TVP_COLUMN_ORDERING
                }
                return new TipoInfo(tipo, 0, 0, false, columnas);
            default:
                // Other parameter types, such as BIT, FLOAT, DATETIME2 or UNIQUEIDENTIFIER, throw
                // here, and Atender then closes the connection, whereas SQL Server accepts them.
                throw new NotSupportedException("TDS type 0x" + tipo.ToString("X2"));
        }
    }

    /// <summary>The rows of a table-valued parameter as JSON text: one object per row, keyed "1", "2", ... by column.</summary>
    public string Tabla(TipoInfo tipo)
    {
        var filas = new List<Dictionary<string, object>>();
        for (byte token = U8(); token == 0x01; token = U8())
        {
            var fila = new Dictionary<string, object>();
            for (int c = 0; c < tipo.Columnas.Count; c++)
            {
                fila[(c + 1).ToString()] = Valor(tipo.Columnas[c]);
            }
            filas.Add(fila);
        }
        return JsonSerializer.Serialize(filas);
    }

    public object Valor(TipoInfo tipo)
    {
        byte[] bytes;
        if (tipo.Plp)
        {
            if (U64() == ulong.MaxValue) return null;
            var partes = new MemoryStream();
            for (uint largo = U32(); largo != 0; largo = U32()) partes.Write(Bytes((int)largo));
            bytes = partes.ToArray();
        }
        else
        {
            int largo = tipo.Tipo >= 0xA7 ? U16() : U8();
            if (largo == 0xFFFF || (largo == 0 && tipo.Tipo < 0xA7)) return null;
            bytes = Bytes(largo);
        }
        switch (tipo.Tipo)
        {
            case 0x26: return BitConverter.ToInt32(bytes);
            case 0x6A: case 0x6C:
                var entero = new BigInteger(bytes.AsSpan(1), isUnsigned: true);
                decimal valor = (decimal)entero / (decimal)Math.Pow(10, tipo.Escala);
                return bytes[0] == 1 ? valor : -valor;
            case 0x28: return new DateTime(1, 1, 1).AddDays(bytes[0] | bytes[1] << 8 | bytes[2] << 16);
            case 0xA7: case 0xAF: return Encoding.Latin1.GetString(bytes);
            default: return Encoding.Unicode.GetString(bytes); // NVARCHAR, NCHAR
        }
    }
}

/// <summary>Writes TDS tokens, little-endian.</summary>
class Tds
{
    readonly MemoryStream salida = new MemoryStream();

    public int Largo => (int)salida.Length;
    public byte[] ToArray() => salida.ToArray();
    public Tds U8(int v) { salida.WriteByte((byte)v); return this; }
    public Tds Bytes(params byte[] v) { salida.Write(v); return this; }
    public Tds U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); salida.Write(b); return this; }
    public Tds I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); salida.Write(b); return this; }
    public Tds U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); salida.Write(b); return this; }
    public Tds U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); salida.Write(b); return this; }
    public Tds BVarChar(string s) => U8(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public Tds USVarChar(string s) => U16(s.Length).Bytes(Encoding.Unicode.GetBytes(s));
}
