// Stand-in for the Axxon camera server: the video export calls of its HTTP API that AxxonModel.ExportVideo makes
// (POST /export/archive/<servidor>/<font de vídeo>/<inici>/<final>, GET <location>/status, GET <location>/file?name=…,
// DELETE <location>), with Basic authentication, for a configurable set of cameras.
// Start: dotnet stubs/Axxon/bin/Axxon.dll [--port 8081] [--cameres 1;2;3 | --cameres DIR] [--servidor NOM]
//        [--usuari IoT] [--contrasenya AXXON_API_PASSWORD]
// DIR holds <id>.mp4 files: each is a camera and its clip. Without DIR each clip is made by Video.Crear.
// GET /stub/log lists the requests answered (method, path, status), for tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Axxon
{
    class Exportacio
    {
        public string Id, Camera, NomFitxer;
        public int ConsultesEstat;
        public byte[] Video;
    }

    class Resposta
    {
        public int Estat;
        public string Tipus = "application/json; charset=utf-8";
        public byte[] Cos = new byte[0];
        public Dictionary<string, string> Capcaleres = new Dictionary<string, string>();

        public static Resposta Json(int estat, object o) => new Resposta { Estat = estat, Cos = JsonSerializer.SerializeToUtf8Bytes(o) };
        public static Resposta Error(int estat, string missatge) => Json(estat, new { error = missatge });
    }

    static class Program
    {
        static string usuari = "IoT", contrasenya = "AXXON_API_PASSWORD", servidor;
        static readonly Dictionary<string, string> cameres = new Dictionary<string, string>();
        static readonly Dictionary<string, Exportacio> exportacions = new Dictionary<string, Exportacio>();
        static readonly List<object> registre = new List<object>();
        static readonly object bloqueig = new object();
        static readonly Regex fontVideo = new Regex(@"^DeviceIpint\.([^/]+)/SourceEndpoint\.video:0:0$");

        static int Main(string[] args)
        {
            int port = 8081;
            string llistaCameres = "1;2;3;4";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--cameres": llistaCameres = args[i + 1]; break;
                    case "--servidor": servidor = args[i + 1]; break;
                    case "--usuari": usuari = args[i + 1]; break;
                    case "--contrasenya": contrasenya = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            if (Directory.Exists(llistaCameres))
                foreach (string f in Directory.GetFiles(llistaCameres, "*.mp4"))
                    cameres[Path.GetFileNameWithoutExtension(f)] = f;
            else
                foreach (string c in llistaCameres.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    cameres[c] = null;

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Console.WriteLine($"Axxon stand-in on http://127.0.0.1:{port}/, cameras: {string.Join(";", cameres.Keys)}, server: {servidor ?? "(any)"}");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Task.Run(() => Atendre(ctx));
            }
        }

        static void Atendre(HttpListenerContext ctx)
        {
            string metode = ctx.Request.HttpMethod, cami = ctx.Request.RawUrl;
            Resposta r;
            try { r = Respondre(ctx.Request, metode, cami.Split('?')[0]); }
            catch (Exception e) { r = Resposta.Error(500, e.Message); }
            if (cami != "/stub/log")
            {
                lock (bloqueig) registre.Add(new { method = metode, path = cami, status = r.Estat });
                Console.WriteLine($"{metode} {cami} -> {r.Estat}");
            }
            try
            {
                ctx.Response.StatusCode = r.Estat;
                foreach (var c in r.Capcaleres) ctx.Response.AddHeader(c.Key, c.Value);
                ctx.Response.ContentLength64 = r.Cos.Length;
                if (r.Cos.Length > 0)
                {
                    ctx.Response.ContentType = r.Tipus;
                    ctx.Response.OutputStream.Write(r.Cos, 0, r.Cos.Length);
                }
                ctx.Response.Close();
            }
            catch (Exception e) { Console.WriteLine("  response not sent: " + e.Message); }
        }

        static Resposta Respondre(HttpListenerRequest req, string metode, string cami)
        {
            if (metode == "GET" && cami == "/stub/log")
                lock (bloqueig) return Resposta.Json(200, registre.ToArray());

            if (!Autoritzat(req.Headers["Authorization"]))
            {
                var r = Resposta.Error(401, "Unauthorized");
                r.Capcaleres["WWW-Authenticate"] = "Basic realm=\"AxxonSoft\"";
                return r;
            }

            string[] parts = cami.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length < 4 || parts[0] != "export" || parts[1] != "archive")
                return Resposta.Error(404, "Not found");

            if (metode == "POST" && parts.Length >= 7)
                return CrearExportacio(req, parts[2], string.Join("/", parts, 3, parts.Length - 5), parts[parts.Length - 2], parts[parts.Length - 1]);

            Exportacio e;
            lock (bloqueig) exportacions.TryGetValue(parts[3], out e);
            if (e == null)
                return Resposta.Error(404, "Export not found");

            // In this stub the export's progress is fixed rather than measured: the first status
            // request gets state 1 at progress 0.5 with no files, and every later request gets
            // state 2 at progress 1.0 with the single file name. A real Axxon server reports the
            // state and progress of the actual export work.
            if (metode == "GET" && parts.Length == 5 && parts[4] == "status")
            {
                int consulta;
                lock (bloqueig) consulta = ++e.ConsultesEstat;
                if (consulta == 1)
                    return Resposta.Json(200, new { id = e.Id, state = 1, progress = 0.5, error = "", files = new string[0] });
                return Resposta.Json(200, new { id = e.Id, state = 2, progress = 1.0, error = "", files = new[] { e.NomFitxer } });
            }
            if (metode == "GET" && parts.Length == 5 && parts[4] == "file")
            {
                if (e.ConsultesEstat < 2 || req.QueryString["name"] != e.NomFitxer)
                    return Resposta.Error(404, "File not found");
                return new Resposta { Estat = 200, Tipus = "video/mp4", Cos = e.Video };
            }
            if (metode == "DELETE" && parts.Length == 4)
            {
                lock (bloqueig) exportacions.Remove(e.Id);
                return new Resposta { Estat = 204 };
            }
            return Resposta.Error(404, "Not found");
        }

        static Resposta CrearExportacio(HttpListenerRequest req, string nomServidor, string font, string iniciStr, string finalStr)
        {
            if (!Temps(iniciStr, out DateTime inici) || !Temps(finalStr, out DateTime final))
                return Resposta.Error(400, "Invalid time: expected yyyyMMddTHHmmss[.fff]");
            if (final <= inici)
                return Resposta.Error(400, "Invalid time interval: end is not after begin");
            if (servidor != null && nomServidor != servidor)
                return Resposta.Error(404, "Unknown server " + nomServidor);
            Match m = fontVideo.Match(font);
            if (!m.Success || !cameres.ContainsKey(m.Groups[1].Value))
                return Resposta.Error(404, "Unknown video source " + nomServidor + "/" + font);
            string camera = m.Groups[1].Value;

            string cos = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            try
            {
                using var doc = JsonDocument.Parse(cos);
                if (doc.RootElement.TryGetProperty("format", out JsonElement format) && format.GetString() != "mp4")
                    return Resposta.Error(400, "Unsupported format " + format.GetString());
            }
            catch (Exception) { return Resposta.Error(400, "Invalid export options: " + cos); }

            // When the camera has an .mp4 file, the whole file is the clip, whatever begin and end
            // were asked for. A real Axxon server exports only the requested interval from its
            // archive.
            var e = new Exportacio
            {
                Id = Guid.NewGuid().ToString("N"),
                Camera = camera,
                NomFitxer = $"Camera{camera}_{iniciStr}_{finalStr}.mp4",
                Video = cameres[camera] != null ? File.ReadAllBytes(cameres[camera]) : Video.Crear(camera, inici, final)
            };
            lock (bloqueig) exportacions[e.Id] = e;
            var r = new Resposta { Estat = 202 };
            r.Capcaleres["Location"] = "/export/archive/" + Uri.EscapeDataString(nomServidor) + "/" + e.Id;
            return r;
        }

        static bool Autoritzat(string capcalera)
        {
            if (capcalera == null || !capcalera.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(capcalera.Substring(6).Trim())) == usuari + ":" + contrasenya; }
            catch (FormatException) { return false; }
        }

        static bool Temps(string s, out DateTime t)
            => DateTime.TryParseExact(s, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmmss.fff" }, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t);
    }
}
