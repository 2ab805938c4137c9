// Stand-in for Microsoft SQL Server, used on machines where none can be had: one database kept in one SQLite file.
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace IoT_Web.SqlServer;

enum TipusCol { TinyInt, SmallInt, Int, BigInt, Bit, Float, Real, Decimal, DateTime, DateTime2, Date, Time, NVarChar, VarBinary }

sealed class Columna
{
    public string Nom;
    public TipusCol Tipus;
    public byte Escala;
    public bool Llarg;
}

sealed class Resultat
{
    public string Ordre = "";
    public List<Columna> Columnes;
    public List<object[]> Files;
    public long Afectades = -1;
    public int NumError;
    public string Error;
}

sealed class BaseDades : IDisposable
{
    static readonly ConcurrentDictionary<string, object> claus = new();
    static readonly IReadOnlyDictionary<string, object> capParametre = new Dictionary<string, object>();

    readonly SqliteConnection connexio;
    readonly object clau;
    Dictionary<string, Dictionary<string, string>> esquema;
    long versioEsquema = -1;

    public BaseDades(string fitxer)
    {
        connexio = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fitxer, Pooling = false }.ToString());
        connexio.Open();
        raw.sqlite3_busy_timeout(connexio.Handle, 30000);
        connexio.CreateFunction("sqldatetime", (object x) => Data(x, false), true);
        connexio.CreateFunction("sqldate", (object x) => Data(x, true), true);
        connexio.CreateFunction("sqltime", (object x) => Hora(x), true);
        connexio.CreateFunction<object>("getdate", () => TSql.TextData(DateTime.Now), false);
        clau = claus.GetOrAdd(Path.GetFullPath(fitxer), _ => new object());
    }

    public void Dispose() => connexio.Dispose();

    static object Data(object x, bool nomesData)
    {
        if (x == null || x is DBNull) return null;
        DateTime d;
        if (x is string s) { if (!TSql.LlegirData(s, out d)) throw new FormatException("Conversion failed when converting date and/or time from character string."); }
        else d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(x, CultureInfo.InvariantCulture));
        return TSql.TextData(nomesData ? d.Date : d);
    }

    static object Hora(object x)
    {
        if (x == null || x is DBNull) return null;
        // Time values are cut to whole milliseconds here, unlike SQL Server, whose time type keeps
        // 100-nanosecond precision by default.
        if (x is string s && TSql.LlegirHora(s, out var h)) return TSql.TextHora(new TimeSpan(h.Ticks - h.Ticks % TimeSpan.TicksPerMillisecond));
        throw new FormatException("Conversion failed when converting date and/or time from character string.");
    }

    // Runs the statements of one T-SQL batch; stops at the first that fails.
    public List<Resultat> ExecutarLot(string text, IReadOnlyDictionary<string, object> parametres = null)
    {
        var resultats = new List<Resultat>();
        List<List<Token>> sentencies;
        try { sentencies = TSql.Separar(TSql.Llegir(text)); }
        catch (ErrorTSql e) { resultats.Add(new Resultat { NumError = e.Numero, Error = e.Message }); return resultats; }
        // One lock per database file, shared by every BaseDades in this process, runs batches one
        // at a time, whereas SQL Server runs the batches of different sessions side by side under
        // row and page locks.
        lock (clau)
        {
            foreach (var sentencia in sentencies)
            {
                var r = Executar(sentencia, parametres ?? capParametre);
                resultats.Add(r);
                // The batch ends at the first statement that fails, unlike SQL Server, where many
                // run-time errors end only their own statement and the batch goes on.
                if (r.Error != null) break;
            }
        }
        return resultats;
    }

    Resultat Executar(List<Token> sentencia, IReadOnlyDictionary<string, object> parametres)
    {
        string ordre = TSql.PrimeraParaula(sentencia);
        var r = new Resultat { Ordre = ordre };
        // These statements do nothing here and give an empty result, whereas SQL Server changes
        // session options, switches database, sends messages or creates a database for them.
        if (ordre is "SET" or "USE" or "PRINT" || ordre == "CREATE" && TSql.SegonaParaula(sentencia) == "DATABASE") return r;

        string sql;
        try { sql = TSql.Reescriure(sentencia); }
        catch (ErrorTSql e) { r.NumError = e.Numero; r.Error = e.Message; return r; }

        var db = connexio.Handle;
        if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st) != raw.SQLITE_OK) return ErrorSqlite(r, raw.sqlite3_errmsg(db).utf8_to_string());
        try
        {
            int np = raw.sqlite3_bind_parameter_count(st);
            for (int i = 1; i <= np; i++)
            {
                string nom = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                if (nom == null || !parametres.TryGetValue(nom, out var valor))
                {
                    r.NumError = 137;
                    r.Error = "Must declare the scalar variable \"" + nom + "\".";
                    return r;
                }
                switch (valor)
                {
                    case null: raw.sqlite3_bind_null(st, i); break;
                    case long l: raw.sqlite3_bind_int64(st, i, l); break;
                    case double d: raw.sqlite3_bind_double(st, i, d); break;
                    case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
                    default: raw.sqlite3_bind_text(st, i, valor.ToString()); break;
                }
            }

            int n = raw.sqlite3_column_count(st);
            var files = new List<object[]>();
            int rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var fila = new object[n];
                for (int i = 0; i < n; i++)
                {
                    fila[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null,
                    };
                }
                files.Add(fila);
            }
            if (rc != raw.SQLITE_DONE) return ErrorSqlite(r, raw.sqlite3_errmsg(db).utf8_to_string());

            if (n > 0)
            {
                try { r.Columnes = Columnes(st, n, sentencia, files); }
                catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
                {
                    r.NumError = 245;
                    r.Error = "Conversion failed: " + e.Message;
                    return r;
                }
                r.Files = files;
                r.Afectades = files.Count;
            }
            else if (ordre is "INSERT" or "UPDATE" or "DELETE" or "WITH") r.Afectades = raw.sqlite3_changes(db);
            return r;
        }
        finally
        {
            raw.sqlite3_finalize(st);
        }
    }

    /// <summary>
    /// Only a few SQLite messages get SQL Server's error numbers, and their texts are shorter than
    /// SQL Server's, which for 2627 also names the constraint and the table; every other message
    /// comes back as 50000 with SQLite's own text.
    /// </summary>
    static Resultat ErrorSqlite(Resultat r, string missatge)
    {
        (r.NumError, r.Error) = missatge switch
        {
            _ when missatge.StartsWith("no such table: ") => (208, "Invalid object name '" + missatge[15..] + "'."),
            _ when missatge.StartsWith("no such column: ") => (207, "Invalid column name '" + missatge[16..] + "'."),
            _ when missatge.StartsWith("UNIQUE constraint failed") => (2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + missatge + ")."),
            _ when missatge.StartsWith("NOT NULL constraint failed: ") => (515, "Cannot insert the value NULL into column '" + missatge[28..] + "'; column does not allow nulls."),
            _ when missatge.StartsWith("table ") && missatge.EndsWith(" already exists") => (2714, "There is already an object named '" + missatge[6..^15] + "' in the database."),
            _ when missatge.Contains("syntax error") => (102, "Incorrect syntax: " + missatge),
            _ => (50000, missatge),
        };
        return r;
    }

    // Names and SQL Server types of the result columns; converts the rows' values to those types.
    List<Columna> Columnes(sqlite3_stmt st, int n, List<Token> sentencia, List<object[]> files)
    {
        // The schema read before is stale once any process (this one, or the exec mode) has changed a table
        using (var cmd = connexio.CreateCommand())
        {
            cmd.CommandText = "PRAGMA schema_version";
            long versio = (long)cmd.ExecuteScalar();
            if (versio != versioEsquema) { esquema = null; versioEsquema = versio; }
        }
        var (principal, alies) = TSql.Analitzar(sentencia, TipusColumna);
        var elements = new ElementSelect[n];
        if (principal != null)
        {
            int estrelles = principal.Count(e => e.Estrella);
            if (estrelles == 0 && principal.Count == n) principal.CopyTo(elements);
            else if (estrelles == 1 && principal.Count - 1 <= n)
            {
                int s = principal.FindIndex(e => e.Estrella), extra = n - principal.Count;
                for (int k = 0; k < principal.Count; k++)
                    if (k != s) elements[k < s ? k : k + extra] = principal[k];
            }
        }

        var columnes = new List<Columna>();
        for (int i = 0; i < n; i++)
        {
            string nom = raw.sqlite3_column_name(st, i).utf8_to_string();
            string declarat = raw.sqlite3_column_decltype(st, i).utf8_to_string();
            var el = elements[i];
            string tipus;
            if (el != null && !el.EsColumna) { nom = el.Nom; tipus = el.Tipus; }
            else
            {
                tipus = declarat;
                if (tipus == null && alies.TryGetValue(nom, out var a)) tipus = a;
                if (tipus == null) tipus = el?.Tipus;
            }
            var c = new Columna { Nom = nom, Tipus = Tipus(tipus) ?? Deduir(files, i) };
            foreach (var f in files)
            {
                var v = f[i] = Convertir(f[i], c.Tipus);
                if (v is decimal d) c.Escala = Math.Max(c.Escala, (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF));
                else if (v is string s && s.Length > 4000 || v is byte[] b && b.Length > 8000) c.Llarg = true;
            }
            if (tipus != null && tipus.Contains("2147483647")) c.Llarg = true;
            var escala = System.Text.RegularExpressions.Regex.Match(tipus ?? "", @",\s*(\d+)\s*\)");
            if (c.Tipus == TipusCol.Decimal && escala.Success)
            {
                c.Escala = byte.Parse(escala.Groups[1].Value);
                foreach (var f in files) if (f[i] is decimal d) f[i] = Math.Round(d, c.Escala, MidpointRounding.AwayFromZero);
            }
            columnes.Add(c);
        }
        return columnes;
    }

    // Declared type of a column, looked for first in the tables that the statement names.
    string TipusColumna(string columna, IReadOnlyList<string> taules)
    {
        if (esquema == null)
        {
            esquema = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            var noms = new List<string>();
            using (var cmd = connexio.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                using var lector = cmd.ExecuteReader();
                while (lector.Read()) noms.Add(lector.GetString(0));
            }
            foreach (var taula in noms)
            {
                var cols = esquema[taula] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using var cmd = connexio.CreateCommand();
                cmd.CommandText = "SELECT name, type FROM pragma_table_info($t)";
                cmd.Parameters.AddWithValue("$t", taula);
                using var lector = cmd.ExecuteReader();
                while (lector.Read()) cols[lector.GetString(0)] = lector.GetString(1);
            }
        }
        foreach (var taula in taules.Concat(esquema.Keys))
            if (esquema.TryGetValue(taula, out var cols) && cols.TryGetValue(columna, out var tipus)) return tipus;
        return null;
    }

    static TipusCol? Tipus(string tipus)
    {
        if (string.IsNullOrEmpty(tipus)) return null;
        int p = tipus.IndexOf('(');
        return (p < 0 ? tipus : tipus[..p]).Trim().ToLowerInvariant() switch
        {
            "tinyint" => TipusCol.TinyInt,
            "smallint" => TipusCol.SmallInt,
            "int" or "integer" => TipusCol.Int,
            "bigint" => TipusCol.BigInt,
            "bit" => TipusCol.Bit,
            "float" => TipusCol.Float,
            "real" => TipusCol.Real,
            "decimal" or "numeric" or "money" or "smallmoney" => TipusCol.Decimal,
            "datetime" or "smalldatetime" => TipusCol.DateTime,
            "datetime2" or "datetimeoffset" => TipusCol.DateTime2,
            "date" => TipusCol.Date,
            "time" => TipusCol.Time,
            "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "xml" or "uniqueidentifier" => TipusCol.NVarChar,
            "binary" or "varbinary" or "image" => TipusCol.VarBinary,
            _ => null,
        };
    }

    // Type of an expression whose type is not known, from the values it gave.
    static TipusCol Deduir(List<object[]> files, int i)
    {
        var valors = files.Select(f => f[i]).Where(v => v != null).ToList();
        if (valors.Any(v => v is string)) return TipusCol.NVarChar;
        if (valors.Any(v => v is byte[])) return TipusCol.VarBinary;
        if (valors.Any(v => v is double)) return TipusCol.Float;
        return valors.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? TipusCol.Int : TipusCol.BigInt;
    }

    /// <summary>
    /// A string such as '12.7' is truncated to 12 here, whereas SQL Server refuses to convert a
    /// string with a decimal point to an integer type and reports a conversion error.
    /// </summary>
    static long Enter(object v) => v switch
    {
        long l => l,
        double d => checked((long)Math.Truncate(d)),
        string s => (long)Math.Truncate(decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)),
        _ => throw new InvalidCastException("binary value to an integer type"),
    };

    public static object Convertir(object v, TipusCol tipus)
    {
        if (v == null) return null;
        switch (tipus)
        {
            case TipusCol.TinyInt: return checked((byte)Enter(v));
            case TipusCol.SmallInt: return checked((short)Enter(v));
            case TipusCol.Int: return checked((int)Enter(v));
            case TipusCol.BigInt: return Enter(v);
            case TipusCol.Bit:
                if (v is string sb && bool.TryParse(sb, out var cert)) return cert;
                return Enter(v) != 0;
            case TipusCol.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            case TipusCol.Real: return Convert.ToSingle(v, CultureInfo.InvariantCulture);
            case TipusCol.Decimal: return v is string sd ? decimal.Parse(sd, NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            case TipusCol.DateTime:
            case TipusCol.DateTime2:
            case TipusCol.Date:
                if (v is string s && TSql.LlegirData(s, out var d)) return tipus == TipusCol.Date ? d.Date : d;
                throw new FormatException("'" + v + "' is not a date and time.");
            case TipusCol.Time:
                if (v is string sh && TSql.LlegirHora(sh, out var h)) return h;
                throw new FormatException("'" + v + "' is not a time.");
            case TipusCol.NVarChar:
                // Binary becomes hexadecimal text starting with 0x, and a float keeps all its
                // digits; SQL Server instead reads the bytes of binary as characters and writes a
                // float with at most six significant digits.
                return v switch
                {
                    string text => text,
                    double real => real.ToString("R", CultureInfo.InvariantCulture),
                    byte[] b => "0x" + Convert.ToHexString(b),
                    _ => Convert.ToString(v, CultureInfo.InvariantCulture),
                };
            default:
                // Any value that is not binary turns into the UTF-8 bytes of its text, whereas SQL
                // Server casts numbers to their binary representation and nvarchar to UTF-16
                // bytes.
                return v is byte[] ? v : System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
        }
    }
}
