// Stand-in for Microsoft SQL Server, used on machines where none can be had.
// Server:  SqlServer --port N --data DIR [--schema NAME=FILE …] [--schema '*=FILE'] [--var Name=Value …]
// Script:  SqlServer exec --data DIR --db NAME (--file F | --sql "…") [--schema NAME=FILE …] [--var Name=Value …]
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace IoT_Web.SqlServer;

static class Programa
{
    static int Main(string[] args)
    {
        try
        {
            return args.Length > 0 && args[0] == "exec" ? Executar(args[1..]) : Servir(args);
        }
        catch (ErrorTSql e)
        {
            Console.Error.WriteLine("Msg " + e.Numero + ": " + e.Message);
            return 1;
        }
        catch (Exception e) when (e is ArgumentException or IOException or FormatException)
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
    }

    static List<(string nom, string valor)> Arguments(string[] args)
    {
        var r = new List<(string, string)>();
        for (int i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--") || i + 1 >= args.Length) throw new ArgumentException("Unexpected argument: " + args[i]);
            r.Add((args[i][2..], args[i + 1]));
        }
        return r;
    }

    static (string nom, string valor) Parella(string text)
    {
        int igual = text.IndexOf('=');
        if (igual <= 0) throw new ArgumentException("Expected NAME=VALUE: " + text);
        return (text[..igual], text[(igual + 1)..]);
    }

    static int Servir(string[] args)
    {
        int port = 0;
        var servidor = new Servidor();
        foreach (var (nom, valor) in Arguments(args))
        {
            switch (nom)
            {
                case "port": port = int.Parse(valor, CultureInfo.InvariantCulture); break;
                case "data": servidor.Carpeta = valor; break;
                case "schema": { var (n, f) = Parella(valor); servidor.Esquemes[n] = Path.GetFullPath(f); break; }
                case "var": { var (n, v) = Parella(valor); servidor.Variables[n] = v; break; }
                default: throw new ArgumentException("Unknown option --" + nom);
            }
        }
        if (port == 0 || servidor.Carpeta == null) throw new ArgumentException("Usage: SqlServer --port N --data DIR [--schema NAME=FILE …] | SqlServer exec --data DIR --db NAME (--file F | --sql \"…\") [--var Name=Value …]");
        Directory.CreateDirectory(servidor.Carpeta);

        // Only connections from the same machine are accepted, whereas SQL Server can listen on
        // any network interface.
        var escolta = new TcpListener(IPAddress.Loopback, port);
        escolta.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + Path.GetFullPath(servidor.Carpeta));
        while (true)
        {
            var client = escolta.AcceptTcpClient();
            new Thread(() => new Connexio(client, servidor).Atendre()) { IsBackground = true }.Start();
        }
    }

    static int Executar(string[] args)
    {
        var servidor = new Servidor();
        string nomBd = null, text = null;
        foreach (var (nom, valor) in Arguments(args))
        {
            switch (nom)
            {
                case "data": servidor.Carpeta = valor; break;
                case "db": nomBd = valor; break;
                case "file": text = File.ReadAllText(valor); break;
                case "sql": text = valor; break;
                case "schema": { var (n, f) = Parella(valor); servidor.Esquemes[n] = Path.GetFullPath(f); break; }
                case "var": { var (n, v) = Parella(valor); servidor.Variables[n] = v; break; }
                default: throw new ArgumentException("Unknown option --" + nom);
            }
        }
        if (servidor.Carpeta == null || nomBd == null || text == null) throw new ArgumentException("Usage: SqlServer exec --data DIR --db NAME (--file F | --sql \"…\") [--var Name=Value …]");
        Directory.CreateDirectory(servidor.Carpeta);

        using var bd = servidor.Obrir(nomBd, true);
        foreach (var lot in TSql.Lots(text, servidor.Variables))
        {
            foreach (var r in bd.ExecutarLot(lot))
            {
                if (r.Error != null)
                {
                    Console.Error.WriteLine("Msg " + r.NumError + ", Level 16: " + r.Error);
                    return 1;
                }
                if (r.Files != null)
                    foreach (var fila in r.Files) Console.WriteLine(string.Join('\t', fila.Select(Text)));
            }
        }
        return 0;
    }

    static string Text(object v) => v switch
    {
        null => "NULL",
        DateTime d => TSql.TextData(d),
        TimeSpan h => TSql.TextHora(h),
        bool b => b ? "1" : "0",
        byte[] b => "0x" + Convert.ToHexString(b),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };
}

// The data folder: one SQLite file per database name, made from its schema script the first time a login asks for it.
sealed class Servidor
{
    static readonly object creant = new();

    public string Carpeta;
    public readonly Dictionary<string, string> Esquemes = new(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Variables = new(StringComparer.OrdinalIgnoreCase);

    string Fitxer(string nom) =>
        Directory.EnumerateFiles(Carpeta, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(nom, StringComparison.OrdinalIgnoreCase))
        ?? Path.Combine(Carpeta, nom + ".db");

    public BaseDades Obrir(string nom, bool crearBuida)
    {
        if (nom.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || nom.StartsWith('.'))
            throw new ErrorTSql(4060, "Cannot open database \"" + nom + "\" requested by the login. The login failed.");
        lock (creant)
        {
            string fitxer = Fitxer(nom);
            if (!File.Exists(fitxer))
            {
                // A missing database is built from the schema script given for its name, or else
                // from the one given for '*', unlike SQL Server, which rejects a login to a
                // database that does not exist with error 4060; exec mode may also create the
                // database empty.
                string script = Esquemes.GetValueOrDefault(nom) ?? Esquemes.GetValueOrDefault("*");
                if (script == null && !crearBuida)
                    throw new ErrorTSql(4060, "Cannot open database \"" + nom + "\" requested by the login. The login failed.");
                string nou = fitxer + ".new";
                File.Delete(nou);
                string error = null;
                using (var bd = new BaseDades(nou))
                {
                    if (script != null)
                    {
                        var variables = new Dictionary<string, string>(Variables, StringComparer.OrdinalIgnoreCase) { ["DatabaseName"] = nom };
                        try
                        {
                            foreach (var lot in TSql.Lots(File.ReadAllText(script), variables))
                            {
                                var r = bd.ExecutarLot(lot).FirstOrDefault(x => x.Error != null);
                                if (r != null) { error = r.Error; break; }
                            }
                        }
                        catch (ErrorTSql e) { error = e.Message; }
                    }
                }
                if (error != null)
                {
                    File.Delete(nou);
                    throw new ErrorTSql(4060, "Cannot open database \"" + nom + "\": " + script + ": " + error);
                }
                File.Move(nou, fitxer);
                if (script != null) Console.WriteLine("Database " + nom + " created from " + script);
            }
            return new BaseDades(fitxer);
        }
    }
}
