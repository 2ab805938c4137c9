using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // What a factory's administrator adds before a user signs in: a user, a factory with its database and lines,
    // machines with their own tables (src/App_Data/Maquines/<Tipus>.sql). Then a browser that signs in as the user
    // and chooses the factory and the line, as a person does.
    public static class Dades
    {
        public static string Connexio(string baseDades) =>
            "Data Source=" + Lloc.ServidorSql + ";Initial Catalog=" + baseDades + ";User ID=iot;Password=iot;";

        public static void CrearUsuari(string email, string idioma = "ca")
        {
            if (Lloc.Sql(Lloc.Usuaris, "SELECT Id FROM AspNetUsers WHERE Email = @e", ("@e", email)).Count == 0)
                Lloc.Sql(Lloc.Usuaris, "INSERT INTO AspNetUsers (Id, Email, UserName, Language) VALUES (@id, @e, @e, @l)",
                    ("@id", Guid.NewGuid().ToString()), ("@e", email), ("@l", idioma));
        }

        // Returns the factory database's connection string.
        public static string CrearFabrica(string email, string nom, params string[] linies)
        {
            CrearUsuari(email);
            var connexio = Connexio(nom);
            var id = Convert.ToInt32(Lloc.Sql(Lloc.Usuaris, "SELECT ISNULL(MAX(Id), 0) + 1 FROM Fabriques")[0][0]);
            Lloc.Sql(Lloc.Usuaris, "INSERT INTO Fabriques (Id, Nom, ConnexioBd, Multilinia, Continent, X, Y) VALUES (@id, @nom, @c, @m, 'Europa', 10, 20)",
                ("@id", id), ("@nom", nom), ("@c", connexio), ("@m", linies.Length > 1));
            var usuari = (string)Lloc.Sql(Lloc.Usuaris, "SELECT Id FROM AspNetUsers WHERE Email = @e", ("@e", email))[0][0];
            Lloc.Sql(Lloc.Usuaris, "INSERT INTO UsuarisFabriques (UserId, FabricaId) VALUES (@u, @f)", ("@u", usuari), ("@f", id));
            for (int i = 0; i < linies.Length; i++)
                Lloc.Sql(connexio, "INSERT INTO CFG_Linies (Id, Nom, IpAxxon, NomServidorAxxon) VALUES (@id, @nom, '127.0.0.1:8081', 'Servidor1')",
                    ("@id", i + 1), ("@nom", linies[i]));
            return connexio;
        }

        public static void CrearMaquina(string connexio, int id, string nom, string tipus, int linia = 1, bool conjunt = false,
            string cameres = null, int? magatzems = null)
        {
            var idTipus = Lloc.Sql(Lloc.Usuaris, "SELECT Id FROM Tipus_Maquines WHERE Nom = @n", ("@n", tipus))[0][0];
            Lloc.Sql(connexio, "INSERT INTO CFG_Maquines (Id, Nom, Linia, Tipus, Conjunt, Magatzems, Cameres, ca, es, en) VALUES (@id, @nom, @l, @t, @c, @m, @cam, @nom, @nom, @nom)",
                ("@id", id), ("@nom", nom), ("@l", linia), ("@t", idTipus), ("@c", conjunt), ("@m", magatzems), ("@cam", cameres));
            CrearTaules(connexio, nom, tipus);
        }

        public static void CrearSubMaquina(string connexio, int id, string nom, string tipus, int pare)
        {
            var idTipus = Lloc.Sql(Lloc.Usuaris, "SELECT Id FROM Tipus_Maquines WHERE Nom = @n", ("@n", tipus))[0][0];
            Lloc.Sql(connexio, "INSERT INTO CFG_SubMaquines (Id, Nom, Tipus, MaquinaPare, MaquinaMXP, ca, es, en) VALUES (@id, @nom, @t, @p, @p, @nom, @nom, @nom)",
                ("@id", id), ("@nom", nom), ("@t", idTipus), ("@p", pare));
            CrearTaules(connexio, nom, tipus);
        }

        // The machine's own tables, from its type's script with $(Nom) set to the machine's name.
        public static void CrearTaules(string connexio, string nom, string tipus)
        {
            var script = File.ReadAllText(Path.Combine(Lloc.Arrel, "src", "App_Data", "Maquines", tipus + ".sql")).Replace("$(Nom)", nom);
            foreach (var lot in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (lot.Split('\n').Any(l => l.Trim().Length > 0 && !l.Trim().StartsWith("--"))) Lloc.Sql(connexio, lot);
        }

        // A browser signed in as the user, with the factory and the line chosen.
        public static async Task<HttpClient> Entrar(string email, string fabrica, int linia = 1, System.Net.CookieContainer galetes = null)
        {
            var navegador = Lloc.Navegador(galetes);
            var entrada = await navegador.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email } }));
            Assert.Equal(302, (int)entrada.StatusCode);
            await navegador.GetStringAsync("/Settings/GoToMachine?company=" + Uri.EscapeDataString(fabrica));
            var menu = await navegador.GetAsync("/Settings/GoToMenu?linia=" + linia);
            Assert.Equal(302, (int)menu.StatusCode);
            return navegador;
        }

        // A row of a machine's state table: Inici, Duracio, Final, EstatId, InfoId, AlarmaId and the type's own columns.
        public static void Estat(string connexio, string taula, DateTime inici, TimeSpan durada, int estat, int alarma,
            params (string columna, object valor)[] altres)
        {
            var valors = new List<(string, object)> { ("Inici", inici), ("Duracio", durada), ("Final", inici + durada),
                ("EstatId", estat), ("InfoId", estat == 4 ? 1 : 0), ("AlarmaId", alarma) };
            valors.AddRange(altres);
            Lloc.Sql(connexio, "INSERT INTO [" + taula + "] (" + string.Join(", ", valors.Select(v => "[" + v.Item1 + "]")) + ") VALUES (" +
                string.Join(", ", valors.Select(v => "@" + v.Item1)) + ")", valors.Select(v => ("@" + v.Item1, v.Item2)).ToArray());
        }

        public static void Cadencia(string connexio, string maquina, DateTime inici, double valor) =>
            Lloc.Sql(connexio, "INSERT INTO [" + maquina + "_Cadencies] (Inici, Cadencia) VALUES (@i, @c)", ("@i", inici), ("@c", valor));

        // A shift on every day of the week; returns its Id (the torn of the period form).
        public static int Torn(string connexio, string nom, TimeSpan inici, TimeSpan final)
        {
            Lloc.Sql(connexio, "INSERT INTO CFG_Torns (Nom, Inici, Final, Dilluns, Dimarts, Dimecres, Dijous, Divendres, Dissabte, Diumenge) VALUES (@n, @i, @f, 1, 1, 1, 1, 1, 1, 1)",
                ("@n", nom), ("@i", inici), ("@f", final));
            return Convert.ToInt32(Lloc.Sql(connexio, "SELECT MAX(Id) FROM CFG_Torns")[0][0]);
        }

        // Query string of a dashboard's period form (partial and PDF).
        public static string Periode(string nom, int id, DateTime inici, DateTime final, int torn = 0) =>
            "nomMaquina=" + nom + "&idMaquina=" + id + "&inici=" + Uri.EscapeDataString(Data(inici)) + "&final=" + Uri.EscapeDataString(Data(final)) +
            "&torn=" + torn + "&iniciAnt=" + Uri.EscapeDataString(Data(inici)) + "&finalAnt=" + Uri.EscapeDataString(Data(final));

        // Text of the first element of a page with that class.
        public static string Valor(string html, string classe) =>
            System.Net.WebUtility.HtmlDecode(Regex.Match(html, "class=\"" + classe + "\"[^>]*>([^<]*)<").Groups[1].Value);

        // The values (y) that a page's chart traces with that name draw, one per x, each as "2;3;8" (the data Plotly.NET writes).
        public static List<string> Series(string html, string nom) =>
            Regex.Matches(html, @"var data = (\[.*?\]);").Cast<Match>().SelectMany(m => Newtonsoft.Json.Linq.JArray.Parse(m.Groups[1].Value))
                .Where(t => (string)t["name"] == nom).Select(t => string.Join(";", t["x"].Zip(t["y"], (x, y) => (double)y))).ToList();

        // Text of every page of a PDF: the strings its pages show (the reports use the standard fonts, WinAnsi),
        // one line per string.
        public static string TextPdf(byte[] pdf)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            var latin1 = System.Text.Encoding.GetEncoding("ISO-8859-1");
            var text = string.Join("\n", Enumerable.Range(1, reader.NumberOfPages).Select(n => latin1.GetString(reader.GetPageContent(n))));
            return string.Join("\n", Regex.Matches(text, @"\(((?:\\.|[^\\)])*)\)").Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value,
                @"\\([0-7]{1,3}|.)", e => char.IsDigit(e.Groups[1].Value[0]) ? ((char)Convert.ToInt32(e.Groups[1].Value, 8)).ToString() : e.Groups[1].Value)));
        }

        // The period as the dashboards' forms send it (the site's culture, ca-ES).
        public static string Data(DateTime data) => data.ToString("dd/MM/yyyy HH:mm:ss");

        // Yesterday, the day of the machine tests' rows.
        public static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // A factory of one line for a machine type's tests, with the machines <tipus>1 and <tipus>2 (ids 1 and 2, the erectors
        // with <magatzems1> and <magatzems> stores) and the shifts Mati (6 to 14 h, id 1) and Tarda (14 to 22 h, id 2).
        public static string CrearFabricaDelTipus(string tipus, string fabrica, int? magatzems1 = null, int? magatzems = null)
        {
            var connexio = CrearFabrica("usuari@" + fabrica + ".example", fabrica, "Linia 1");
            CrearMaquina(connexio, 1, tipus + "1", tipus, magatzems: magatzems1);
            CrearMaquina(connexio, 2, tipus + "2", tipus, magatzems: magatzems);
            Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            return connexio;
        }

        // A browser signed in to the factory that <crear> makes (its user: usuari@<fabrica>.example).
        public static Task<HttpClient> Entrar(string fabrica, Func<string, string> crear, System.Net.CookieContainer galetes = null)
        {
            crear(fabrica);
            return Entrar("usuari@" + fabrica + ".example", fabrica, galetes: galetes);
        }

        // The cookies of a period chosen before: yesterday from 0 to 23 h.
        public static System.Net.CookieContainer GaletesAhir()
        {
            var galetes = new System.Net.CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new System.Net.Cookie("inici", Data(Ahir)));
            galetes.Add(new Uri(Lloc.Adreca), new System.Net.Cookie("final", Data(Ahir.AddHours(23))));
            return galetes;
        }

        // The dashboard of <tipus><id> (its last day of rows), with its title and its period form.
        public static async Task<string> Pagina(HttpClient navegador, string tipus, int id = 1)
        {
            var pagina = await navegador.GetStringAsync("/" + tipus + "/" + tipus + "BaseView?nomMaquina=" + tipus + id + "&idMaquina=" + id);
            Assert.Contains("<h1>" + tipus + id + "</h1>", pagina);
            Assert.Contains("action=\"/" + tipus + "/" + tipus + "Partial\"", pagina);
            return pagina;
        }

        // The partial of <tipus><id> from <inici> to <final> hours of yesterday, in the shift <torn> (0: all).
        public static Task<string> Parcial(HttpClient navegador, string tipus, double inici, double final, int torn = 0, int id = 1) =>
            navegador.GetStringAsync("/" + tipus + "/" + tipus + "Partial?" + Periode(tipus + id, id, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

        // The figures a page shows: the text of the first element of each class.
        public static void Xifres(string html, params (string classe, string valor)[] xifres)
        {
            foreach (var (classe, valor) in xifres) Assert.Equal(valor, Valor(html, classe));
        }

        // The PDF report of <tipus>1 over yesterday, a file named after the machine, shows its name and <textos>.
        public static async Task Pdf(HttpClient navegador, string tipus, params string[] textos)
        {
            var resposta = await navegador.GetAsync("/" + tipus + "/GenerarPDF?" + Periode(tipus + "1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;filename=Informe_" + tipus + "1_", string.Join(";", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            foreach (var t in textos.Prepend(tipus + "1")) Assert.Contains(t, text);
        }

        // The clip links of a dashboard: for each alarm's moment, one per camera, to the machine's own DescarregarVideo. The last
        // one downloads that camera's clip of that moment (±10 s) from the Axxon stand-in.
        public static async Task Videos(HttpClient navegador, string tipus, string pagina, string[] cameres, params DateTime[] alarmes)
        {
            var ca = new System.Globalization.CultureInfo("ca-ES");
            var enllacos = Regex.Matches(pagina, "href=\"(/" + tipus + "/DescarregarVideo\\?[^\"]*)\"").Cast<Match>()
                .Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
            Assert.Equal(alarmes.SelectMany(a => cameres.Select(c => "/" + tipus + "/DescarregarVideo?inici=" + a.ToString(ca) + "&idCamera=" + c)),
                enllacos.Select(Uri.UnescapeDataString));
            var resposta = await navegador.GetAsync(enllacos.Last());
            var utc = alarmes.Last().ToUniversalTime();
            Assert.Equal("video/mp4", resposta.Content.Headers.ContentType.MediaType);
            Assert.Equal($"Camera{cameres.Last()}_{utc.AddSeconds(-10):yyyyMMdd'T'HHmmss}_{utc.AddSeconds(10):yyyyMMdd'T'HHmmss}.mp4",
                resposta.Content.Headers.ContentDisposition.FileName);
        }

        // The limits of a period (Maquina.ComprovarInterval) on the factory F_<tipus>Limits that <crear> makes: the page of
        // <tipus><buida>, a machine without rows, and the partial of a period without rows say so; a period from the day
        // before yesterday to <fins> h starts at the first row of <tipus>1 (<primera> h); thirteen days of <tipus>2 keep
        // the last seven. Returns those two partials.
        public static async Task<(string abans, string llarg)> Limits(string tipus, Func<string, string> crear, int buida,
            (int id, double inici, double final) senseFiles, double fins, double primera = 6, int? magatzems = null)
        {
            var fabrica = "F_" + tipus + "Limits";
            var navegador = await Entrar(fabrica, f => { var c = crear(f); CrearMaquina(c, buida, tipus + buida, tipus, magatzems: magatzems); return c; });
            var ca = new System.Globalization.CultureInfo("ca-ES");
            Assert.Contains("class=\"sense-dades\"", await Pagina(navegador, tipus, buida));
            Assert.Contains("class=\"sense-dades\"", await Parcial(navegador, tipus, senseFiles.inici, senseFiles.final, id: senseFiles.id));
            var abans = await Parcial(navegador, tipus, -24, fins);
            Assert.StartsWith(Ahir.AddHours(primera).ToString(ca) + " ", Valor(abans, "periode-dades"));
            var llarg = await Parcial(navegador, tipus, -12 * 24, 24, id: 2);
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Valor(llarg, "periode-dades"));
            return (abans, llarg);
        }
    }
}
