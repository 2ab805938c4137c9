// Stand-in for Microsoft SQL Server, used on machines where none can be had: the part of TDS 7.4 that System.Data.SqlClient uses.
using System.Net.Sockets;
using System.Text;

namespace IoT_Web.SqlServer;

/// <summary>
/// Serves SQL Server clients over TCP by speaking TDS. Lector and Escriptor read and write
/// little-endian fields in byte buffers. Connexio reassembles each client message from packets,
/// answers PRELOGIN and LOGIN7, hands SQL batch text and sp_executesql calls to
/// BaseDades.ExecutarLot, and writes the results back as token streams split into packets of the
/// negotiated size.
/// </summary>
sealed class Lector
{
    readonly byte[] d;
    public int Pos;

    public Lector(byte[] dades, int pos = 0) { d = dades; Pos = pos; }

    public bool Queda => Pos < d.Length;
    public byte Seguent => d[Pos];
    public byte U8() => d[Pos++];
    public ushort U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
    public short I16() { Pos += 2; return BitConverter.ToInt16(d, Pos - 2); }
    public int I32() { Pos += 4; return BitConverter.ToInt32(d, Pos - 4); }
    public uint U32() { Pos += 4; return BitConverter.ToUInt32(d, Pos - 4); }
    public long I64() { Pos += 8; return BitConverter.ToInt64(d, Pos - 8); }
    public ulong U64() { Pos += 8; return BitConverter.ToUInt64(d, Pos - 8); }
    public float F32() { Pos += 4; return BitConverter.ToSingle(d, Pos - 4); }
    public double F64() { Pos += 8; return BitConverter.ToDouble(d, Pos - 8); }
    public byte[] Bytes(int n) { Pos += n; return d[(Pos - n)..Pos]; }
    public string Ucs2(int caracters) => Encoding.Unicode.GetString(Bytes(caracters * 2));

    public long Enter(int n)
    {
        long v = 0;
        for (int k = n - 1; k >= 0; k--) v = (v << 8) | d[Pos + k];
        Pos += n;
        return v;
    }
}

sealed class Escriptor
{
    readonly MemoryStream m = new();

    public int Llarg => (int)m.Length;
    public byte[] Bytes => m.ToArray();
    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) => m.Write(BitConverter.GetBytes((ushort)v));
    public void I32(int v) => m.Write(BitConverter.GetBytes(v));
    public void U32(uint v) => m.Write(BitConverter.GetBytes(v));
    public void I64(long v) => m.Write(BitConverter.GetBytes(v));
    public void Escriure(byte[] b) => m.Write(b);
    public void Enter(long v, int n) { for (int k = 0; k < n; k++) U8((int)(v >> (8 * k))); }

    public void BVarchar(string s)
    {
        if (s.Length > 255) s = s[..255];
        U8(s.Length);
        Escriure(Encoding.Unicode.GetBytes(s));
    }

    public void UsVarchar(string s)
    {
        U16(s.Length);
        Escriure(Encoding.Unicode.GetBytes(s));
    }
}

// One client connection: PRELOGIN, LOGIN7, then SQL batches and RPC calls until the client closes it.
sealed class Connexio
{
    const byte Resposta = 4;
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly byte[] collacio = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime base1900 = new(1900, 1, 1);

    readonly TcpClient client;
    readonly NetworkStream xarxa;
    readonly Servidor servidor;
    BaseDades bd;
    int midaPaquet = 4096;

    public Connexio(TcpClient client, Servidor servidor)
    {
        this.client = client;
        this.servidor = servidor;
        client.NoDelay = true;
        xarxa = client.GetStream();
    }

    public void Atendre()
    {
        try
        {
            while (true)
            {
                var (tipus, dades) = Llegir();
                if (dades == null) break;
                switch (tipus)
                {
                    case 18: Prelogin(); break;
                    case 16: if (!Login(new Lector(dades))) return; break;
                    case 1: Lot(dades); break;
                    case 3: Rpc(dades); break;
                    // Attention only gets a DONE with the attention flag. Batches run to the end
                    // before the next packet is read, so nothing is cancelled here, whereas SQL
                    // Server stops the running request.
                    case 6: { var e = new Escriptor(); Done(e, 0xFD, DoneAttn, 0, 0); Enviar(e); break; }
                    default:
                    {
                        var e = new Escriptor();
                        Error(e, 40000, "Request type " + tipus + " is not supported.");
                        Done(e, 0xFD, DoneError, 0, 0);
                        Enviar(e);
                        break;
                    }
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            bd?.Dispose();
            client.Close();
        }
    }

    (byte, byte[]) Llegir()
    {
        var cos = new MemoryStream();
        var cap = new byte[8];
        while (true)
        {
            if (!LlegirTot(cap)) return (0, null);
            var part = new byte[((cap[2] << 8) | cap[3]) - 8];
            if (!LlegirTot(part)) return (0, null);
            cos.Write(part);
            if ((cap[1] & 0x01) != 0) return (cap[0], cos.ToArray());
        }
    }

    bool LlegirTot(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int r = xarxa.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    void Enviar(Escriptor e)
    {
        var dades = e.Bytes;
        int pos = 0, maxim = midaPaquet - 8;
        byte id = 1;
        do
        {
            int n = Math.Min(maxim, dades.Length - pos);
            bool darrer = pos + n == dades.Length;
            int llarg = n + 8;
            xarxa.Write(new byte[] { Resposta, (byte)(darrer ? 1 : 0), (byte)(llarg >> 8), (byte)llarg, 0, 0x34, id++, 0 });
            xarxa.Write(dades, pos, n);
            pos += n;
        } while (pos < dades.Length);
        xarxa.Flush();
    }

    void Prelogin()
    {
        // VERSION, ENCRYPTION (not supported, so the login goes in clear), INSTOPT, THREADID, MARS.
        var opcions = new (byte token, byte[] valor)[]
        {
            (0, new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Array.Empty<byte>()),
            (4, new byte[] { 0 }),
        };
        var e = new Escriptor();
        int offset = opcions.Length * 5 + 1;
        foreach (var (token, valor) in opcions)
        {
            e.U8(token);
            e.U8(offset >> 8); e.U8(offset);
            e.U8(valor.Length >> 8); e.U8(valor.Length);
            offset += valor.Length;
        }
        e.U8(0xFF);
        foreach (var (_, valor) in opcions) e.Escriure(valor);
        Enviar(e);
    }

    bool Login(Lector l)
    {
        // Only the requested packet size and the database name are read from LOGIN7. The user name
        // and password are ignored, so any credentials log in, unlike SQL Server, which
        // authenticates the login.
        l.Pos = 8;
        int demanada = l.I32();
        l.Pos = 68;
        int ib = l.U16(), cch = l.U16();
        l.Pos = ib;
        string nomBd = l.Ucs2(cch);
        if (nomBd == "") nomBd = "master";

        var e = new Escriptor();
        try { bd = servidor.Obrir(nomBd, false); }
        catch (ErrorTSql x)
        {
            Error(e, x.Numero, x.Message, 11);
            Done(e, 0xFD, DoneError, 0, 0);
            Enviar(e);
            return false;
        }

        EnvChange(e, 1, nomBd, "master");
        var c = new Escriptor();
        c.U8(7); c.U8(5); c.Escriure(collacio); c.U8(0);
        e.U8(0xE3); e.U16(c.Llarg); e.Escriure(c.Bytes);
        EnvChange(e, 2, "us_english", "");

        var a = new Escriptor();
        a.U8(1);
        a.Escriure(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        a.BVarchar("Microsoft SQL Server");
        a.Escriure(new byte[] { 16, 0, 0x0F, 0xA0 });
        e.U8(0xAD); e.U16(a.Llarg); e.Escriure(a.Bytes);

        int mida = demanada == 0 ? 4096 : Math.Clamp(demanada, 512, 32767);
        EnvChange(e, 4, mida.ToString(), midaPaquet.ToString());
        Done(e, 0xFD, 0, 0, 0);
        Enviar(e);
        midaPaquet = mida;
        return true;
    }

    static void EnvChange(Escriptor e, int tipus, string nou, string vell)
    {
        var c = new Escriptor();
        c.U8(tipus);
        c.BVarchar(nou);
        c.BVarchar(vell);
        e.U8(0xE3); e.U16(c.Llarg); e.Escriure(c.Bytes);
    }

    void Lot(byte[] dades)
    {
        int capcaleres = BitConverter.ToInt32(dades, 0);
        if (capcaleres < 4 || capcaleres > dades.Length) capcaleres = 0;
        string text = Encoding.Unicode.GetString(dades, capcaleres, dades.Length - capcaleres);
        Respondre(bd.ExecutarLot(text), false);
    }

    void Rpc(byte[] dades)
    {
        var l = new Lector(dades, BitConverter.ToInt32(dades, 0));
        int llarg = l.U16();
        string proc = llarg == 0xFFFF ? (l.U16() == 10 ? "sp_executesql" : "?") : l.Ucs2(llarg);
        l.U16();
        var valors = new List<(string nom, object valor)>();
        try
        {
            while (l.Queda && l.Seguent is not (0x80 or 0xFF or 0xFE))
            {
                string nom = l.Ucs2(l.U8());
                l.U8();
                valors.Add((nom, Valor(l)));
            }
        }
        catch (ErrorTSql x)
        {
            var e = new Escriptor();
            Error(e, x.Numero, x.Message);
            Done(e, 0xFE, DoneError, 0, 0);
            Enviar(e);
            return;
        }

        string nomProc = proc.ToLowerInvariant().Replace("[", "").Replace("]", "");
        if (nomProc.StartsWith("sys.") || nomProc.StartsWith("dbo.")) nomProc = nomProc[4..];
        // Only sp_executesql runs here. Any other procedure name gives error 2812, whereas SQL
        // Server runs an existing stored procedure.
        if (nomProc != "sp_executesql" || valors.Count == 0 || valors[0].valor is not string text)
        {
            var e = new Escriptor();
            Error(e, 2812, "Could not find stored procedure '" + proc + "'.");
            Done(e, 0xFE, DoneError, 0, 0);
            Enviar(e);
            return;
        }
        var parametres = new Dictionary<string, object>();
        // The second sp_executesql argument, the parameter declaration list, is skipped, whereas
        // SQL Server parses it.
        foreach (var (nom, valor) in valors.Skip(2)) parametres[nom.ToLowerInvariant()] = valor;
        Respondre(bd.ExecutarLot(text, parametres), true);
    }

    // A parameter's TYPE_INFO and value, turned into what SQLite keeps: long, double, text or bytes.
    static object Valor(Lector l)
    {
        byte tipus = l.U8();
        switch (tipus)
        {
            case 0x1F: return null;
            case 0x30: return (long)l.U8();
            case 0x32: return (long)(l.U8() != 0 ? 1 : 0);
            case 0x34: return (long)l.I16();
            case 0x38: return (long)l.I32();
            case 0x7F: return l.I64();
            case 0x3B: return (double)l.F32();
            case 0x3E: return l.F64();
            case 0x3D: return TSql.TextData(DataTds(l.I32(), l.U32()));
            case 0x3A: return TSql.TextData(base1900.AddDays(l.U16()).AddMinutes(l.U16()));
            case 0x3C: return Money(l, 8);
            case 0x7A: return Money(l, 4);
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                l.U8();
                int n = l.U8();
                if (n == 0) return null;
                switch (tipus)
                {
                    case 0x26: return n switch { 1 => l.U8(), 2 => l.I16(), 4 => l.I32(), _ => l.I64() };
                    case 0x68: return (long)(l.U8() != 0 ? 1 : 0);
                    case 0x6D: return n == 4 ? l.F32() : l.F64();
                    case 0x6E: return Money(l, n);
                    case 0x6F: return TSql.TextData(n == 4 ? base1900.AddDays(l.U16()).AddMinutes(l.U16()) : DataTds(l.I32(), l.U32()));
                    default: return new Guid(l.Bytes(16)).ToString();
                }
            }
            case 0x37: case 0x3F: case 0x6A: case 0x6C:
            {
                l.U8(); l.U8();
                byte escala = l.U8();
                int n = l.U8();
                if (n == 0) return null;
                bool positiu = l.U8() == 1;
                var mag = new byte[16];
                Array.Copy(l.Bytes(n - 1), mag, n - 1);
                return (double)new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positiu, escala);
            }
            case 0x28:
            {
                int n = l.U8();
                return n == 0 ? null : TSql.TextData(DateTime.MinValue.AddDays(l.Enter(3)));
            }
            case 0x29:
            {
                byte escala = l.U8();
                int n = l.U8();
                return n == 0 ? null : TSql.TextHora(TimeSpan.FromTicks(l.Enter(n) * Potencia(7 - escala)));
            }
            case 0x2A: case 0x2B:
            {
                byte escala = l.U8();
                int n = l.U8();
                if (n == 0) return null;
                long temps = l.Enter(n - (tipus == 0x2A ? 3 : 5)) * Potencia(7 - escala);
                var d = DateTime.MinValue.AddDays(l.Enter(3)).AddTicks(temps);
                if (tipus == 0x2B) d = d.AddMinutes(l.I16());
                return TSql.TextData(d);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                int maxim = l.U16();
                if (tipus is not (0xA5 or 0xAD)) l.Bytes(5);
                byte[] b;
                if (maxim == 0xFFFF)
                {
                    if (l.U64() == ulong.MaxValue) return null;
                    var m = new MemoryStream();
                    for (uint n; (n = l.U32()) != 0;) m.Write(l.Bytes((int)n));
                    b = m.ToArray();
                }
                else
                {
                    int n = l.U16();
                    if (n == 0xFFFF) return null;
                    b = l.Bytes(n);
                }
                return tipus switch { 0xE7 or 0xEF => Encoding.Unicode.GetString(b), 0xA7 or 0xAF => Encoding.Latin1.GetString(b), _ => b };
            }
            default:
                throw new ErrorTSql(8016, "The parameter type 0x" + tipus.ToString("X2") + " is not supported.");
        }
    }

    static long Potencia(int n) { long p = 1; while (n-- > 0) p *= 10; return p; }

    static object Money(Lector l, int n) =>
        n == 4 ? l.I32() / 10000.0 : (double)((((long)l.I32()) << 32 | l.U32()) / 10000m);

    static DateTime DataTds(int dies, uint tics) =>
        base1900.AddDays(dies).AddMilliseconds(Math.Round(tics * 10 / 3.0));

    // The token stream for a batch's results: result sets, DONE with row counts, or the ERROR that stopped it.
    void Respondre(List<Resultat> resultats, bool rpc)
    {
        var e = new Escriptor();
        bool error = false;
        for (int k = 0; k < resultats.Count; k++)
        {
            var r = resultats[k];
            if (r.Error != null) { Error(e, r.NumError, r.Error); error = true; break; }
            if (r.Columnes != null)
            {
                ColMetadata(e, r.Columnes);
                foreach (var fila in r.Files) Fila(e, r.Columnes, fila);
            }
            int estat = (rpc || k < resultats.Count - 1 ? DoneMore : 0) | (r.Afectades >= 0 ? DoneCount : 0);
            int ordre = r.Columnes != null ? 0xC1 : r.Ordre switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
            Done(e, rpc ? 0xFF : 0xFD, estat, ordre, Math.Max(r.Afectades, 0));
        }
        if (rpc)
        {
            // The return status is fixed at 0 in this stub.
            e.U8(0x79);
            e.I32(0);
            Done(e, 0xFE, error ? DoneError : 0, 0xE0, 0);
        }
        else if (error || resultats.Count == 0) Done(e, 0xFD, error ? DoneError : 0, 0, 0);
        Enviar(e);
    }

    static void Done(Escriptor e, int token, int estat, int ordre, long files)
    {
        e.U8(token);
        e.U16(estat);
        e.U16(ordre);
        e.I64(files);
    }

    static void Error(Escriptor e, int numero, string missatge, int classe = 16)
    {
        var c = new Escriptor();
        c.I32(numero);
        c.U8(1);
        c.U8(classe);
        c.UsVarchar(missatge);
        c.BVarchar(Environment.MachineName);
        c.BVarchar("");
        // The line number is fixed at 1 and the procedure name is left empty, whereas SQL Server
        // reports where the error arose.
        c.I32(1);
        e.U8(0xAA); e.U16(c.Llarg); e.Escriure(c.Bytes);
    }

    static void ColMetadata(Escriptor e, List<Columna> columnes)
    {
        e.U8(0x81);
        e.U16(columnes.Count);
        foreach (var c in columnes)
        {
            e.U32(0);
            e.U16(0x0001);
            switch (c.Tipus)
            {
                case TipusCol.TinyInt: e.U8(0x26); e.U8(1); break;
                case TipusCol.SmallInt: e.U8(0x26); e.U8(2); break;
                case TipusCol.Int: e.U8(0x26); e.U8(4); break;
                case TipusCol.BigInt: e.U8(0x26); e.U8(8); break;
                case TipusCol.Bit: e.U8(0x68); e.U8(1); break;
                case TipusCol.Float: e.U8(0x6D); e.U8(8); break;
                case TipusCol.Real: e.U8(0x6D); e.U8(4); break;
                case TipusCol.Decimal: e.U8(0x6A); e.U8(17); e.U8(38); e.U8(c.Escala); break;
                case TipusCol.DateTime: e.U8(0x6F); e.U8(8); break;
                case TipusCol.DateTime2: e.U8(0x2A); e.U8(7); break;
                case TipusCol.Date: e.U8(0x28); break;
                case TipusCol.Time: e.U8(0x29); e.U8(7); break;
                case TipusCol.NVarChar: e.U8(0xE7); e.U16(c.Llarg ? 0xFFFF : 8000); e.Escriure(collacio); break;
                default: e.U8(0xA5); e.U16(c.Llarg ? 0xFFFF : 8000); break;
            }
            e.BVarchar(c.Nom);
        }
    }

    static void Fila(Escriptor e, List<Columna> columnes, object[] fila)
    {
        e.U8(0xD1);
        for (int i = 0; i < columnes.Count; i++)
        {
            var c = columnes[i];
            object v = fila[i];
            if (c.Tipus is TipusCol.NVarChar or TipusCol.VarBinary)
            {
                byte[] b = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                if (c.Llarg)
                {
                    if (b == null) { e.I64(-1); continue; }
                    e.I64(b.Length);
                    if (b.Length > 0) { e.I32(b.Length); e.Escriure(b); }
                    e.I32(0);
                }
                else if (b == null) e.U16(0xFFFF);
                else { e.U16(b.Length); e.Escriure(b); }
                continue;
            }
            if (v == null) { e.U8(0); continue; }
            switch (c.Tipus)
            {
                case TipusCol.TinyInt: e.U8(1); e.U8((byte)v); break;
                case TipusCol.SmallInt: e.U8(2); e.U16((short)v); break;
                case TipusCol.Int: e.U8(4); e.I32((int)v); break;
                case TipusCol.BigInt: e.U8(8); e.I64((long)v); break;
                case TipusCol.Bit: e.U8(1); e.U8((bool)v ? 1 : 0); break;
                case TipusCol.Float: e.U8(8); e.Escriure(BitConverter.GetBytes((double)v)); break;
                case TipusCol.Real: e.U8(4); e.Escriure(BitConverter.GetBytes((float)v)); break;
                case TipusCol.Decimal:
                {
                    var d = Math.Round((decimal)v, c.Escala, MidpointRounding.AwayFromZero) + new decimal(0, 0, 0, false, c.Escala);
                    var bits = decimal.GetBits(d);
                    e.U8(17);
                    e.U8(d < 0 ? 0 : 1);
                    e.I32(bits[0]); e.I32(bits[1]); e.I32(bits[2]); e.I32(0);
                    break;
                }
                case TipusCol.DateTime:
                {
                    var d = (DateTime)v;
                    int dies = (d.Date - base1900).Days;
                    long tics = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (tics >= 300L * 86400) { dies++; tics = 0; }
                    e.U8(8); e.I32(dies); e.U32((uint)tics);
                    break;
                }
                case TipusCol.DateTime2:
                {
                    var d = (DateTime)v;
                    e.U8(8); e.Enter(d.TimeOfDay.Ticks, 5); e.Enter(d.Date.Ticks / TimeSpan.TicksPerDay, 3);
                    break;
                }
                case TipusCol.Date: e.U8(3); e.Enter(((DateTime)v).Ticks / TimeSpan.TicksPerDay, 3); break;
                case TipusCol.Time: e.U8(5); e.Enter(((TimeSpan)v).Ticks, 5); break;
            }
        }
    }
}
