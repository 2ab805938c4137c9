using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using IoT_Web.Models.LiniaModel;
using Newtonsoft.Json;

namespace IoT_Web.InfoSessio
{
    /// <summary>
    ///     Informació de la sessió de l'usuari connectat: fàbrica, connexió a la base de dades de la fàbrica,
    ///     línia escollida i idioma. Fora d'una petició amb sessió (Web API) retorna el que s'hi ha desat en la mateixa
    ///     petició o valors per defecte.
    /// </summary>
    public class Sessio
    {
        private const string ClauConnexio = "Connexio";
        private const string ClauFabrica = "Fabrica";
        private const string ClauLinia = "Linia";
        private const string ClauIpAxxon = "IpAxxon";
        private const string ClauNomServidorAxxon = "NomServidorAxxon";
        private const string ClauJsonLinia = "JsonLinia";
        private const string ClauPosicioBotons = "PosicioBotons";

        /// <summary>
        ///     Idioma que es fa servir quan no se'n pot saber cap altre
        /// </summary>
        private const string IdiomaPerDefecte = "ca";

        /// <summary>
        /// Null outside a request, or when the handler has no session state, as in Web API.
        /// </summary>
        private static HttpSessionState SessioHttp => HttpContext.Current?.Session;

        /// <summary>
        /// Reads the session first, then the current request's Items. Only strings are returned;
        /// any other stored type reads as null.
        /// </summary>
        private static string Llegir(string clau)
        {
            return SessioHttp?[clau] as string ?? HttpContext.Current?.Items[clau] as string;
        }

        /// <summary>
        /// Without a session, the value lives only in HttpContext.Items and is lost when the
        /// request ends. Without any HttpContext, it is dropped.
        /// </summary>
        private static void Desar(string clau, object valor)
        {
            var sessio = SessioHttp;
            if (sessio != null) sessio[clau] = valor;
            else if (HttpContext.Current != null) HttpContext.Current.Items[clau] = valor;
        }

        /// <summary>
        ///     Correu de l'usuari autenticat, o null si no n'hi ha
        /// </summary>
        private static string EmailUsuari()
        {
            var identitat = HttpContext.Current?.User?.Identity;
            // An anonymous user, or one with no name, counts as having no email.
            if (identitat == null || !identitat.IsAuthenticated || string.IsNullOrEmpty(identitat.Name)) return null;
            return identitat.Name;
        }

        /// <summary>
        ///     Connexió a la base de dades de la fàbrica escollida
        /// </summary>
        public static string GetConnexio()
        {
            return Llegir(ClauConnexio);
        }

        public void SetConnexio(string connexio)
        {
            Desar(ClauConnexio, connexio);
        }

        /// <summary>
        ///     Nom de la fàbrica escollida
        /// </summary>
        public static string GetFabrica()
        {
            return Llegir(ClauFabrica);
        }

        public void SetFabrica(string fabrica)
        {
            Desar(ClauFabrica, fabrica);
        }

        /// <summary>
        ///     Correu de l'usuari connectat
        /// </summary>
        public string GetEmail()
        {
            return EmailUsuari();
        }

        /// <summary>
        ///     Idioma de l'usuari connectat (AspNetUsers.Language). Sense usuari, l'idioma establert per
        ///     Maquina.EstablirParametres (cultura per defecte de l'aplicació) si és un dels idiomes de l'aplicació.
        /// </summary>
        public static string getLanguageCurrentUser()
        {
            // A stored language wins. A null or empty Language falls through to the culture check.
            var email = EmailUsuari();
            if (email != null)
            {
                // Opens a connection to the users database on every call.
                using (var conn = new SqlConnection(Constants.CONNECTION_USUARIS))
                {
                    using (var cmd = new SqlCommand("SELECT Language FROM AspNetUsers WHERE Email = @email", conn))
                    {
                        cmd.Parameters.AddWithValue("@email", email);
                        conn.Open();
                        var idioma = cmd.ExecuteScalar() as string;
                        if (!string.IsNullOrEmpty(idioma)) return idioma;
                    }
                }
            }

            // The default UI culture is used only if its name is one of Constants.Language. Any
            // other culture falls back to "ca".
            var cultura = CultureInfo.DefaultThreadCurrentUICulture;
            if (cultura != null && Constants.Language.Any(l => l.LanguageName == cultura.Name))
                return cultura.Name;

            return IdiomaPerDefecte;
        }

        /// <summary>
        ///     Desa la línia escollida i el servidor Axxon de les seves càmeres
        /// </summary>
        public void SetLinia(int tipus, string ipAxxon, string nomServidorAxxon)
        {
            // tipus is stored as an int. Llegir only returns strings, so it reads this key as
            // null.
            Desar(ClauLinia, tipus);
            Desar(ClauIpAxxon, ipAxxon);
            Desar(ClauNomServidorAxxon, nomServidorAxxon);
        }

        /// <summary>
        ///     Adreça del servidor Axxon de la línia escollida
        /// </summary>
        public string GetIpAxxonLinia()
        {
            return Llegir(ClauIpAxxon);
        }

        /// <summary>
        ///     Nom del servidor Axxon de la línia escollida
        /// </summary>
        public string GetNomServidorAxxon()
        {
            return Llegir(ClauNomServidorAxxon);
        }

        /// <summary>
        ///     Línia escollida en format Json: la llista de LiniaProduccio amb les seves màquines
        /// </summary>
        public string GetJsonLinia()
        {
            return Llegir(ClauJsonLinia);
        }

        public void SetJsonLinia(string json)
        {
            Desar(ClauJsonLinia, json);
        }

        /// <summary>
        ///     Posicions dels botons de les màquines (llista de HomeModel.PosicioBotons en format Json)
        /// </summary>
        public void SetPosicioBotons(string json)
        {
            Desar(ClauPosicioBotons, json);
        }

        public string GetPosicioBotons()
        {
            return Llegir(ClauPosicioBotons);
        }

        /// <summary>
        ///     Càmeres (separades per ';') de la màquina o submàquina amb aquest nom a la línia escollida
        /// </summary>
        public string GetCameresMaquina(string nom)
        {
            // Machines are searched before submachines, so a machine name hides a submachine with
            // the same name. The first match wins, and a null Cameres gives an empty string.
            var linies = ObtenirLinies();
            var maquines = linies.Where(l => l.listMaquines != null).SelectMany(l => l.listMaquines).ToList();

            var maquina = maquines.FirstOrDefault(m => m.Nom == nom);
            if (maquina != null) return maquina.Cameres ?? string.Empty;

            var subMaquina = maquines.Where(m => m.listSubMaquines != null).SelectMany(m => m.listSubMaquines)
                .FirstOrDefault(s => s.Nom == nom);
            if (subMaquina != null) return subMaquina.Cameres ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        ///     Nombre de magatzems de la màquina amb aquest nom a la línia escollida
        /// </summary>
        public int GetMagatzemsMaquina(string nom)
        {
            var maquina = ObtenirLinies().Where(l => l.listMaquines != null).SelectMany(l => l.listMaquines)
                .FirstOrDefault(m => m.Nom == nom);
            // Zero when no machine has that name.
            return maquina?.NumMagatzems ?? 0;
        }

        /// <summary>
        /// Returns an empty list when no line is stored or the JSON is "null". Malformed JSON
        /// throws.
        /// </summary>
        private List<LiniaProduccio> ObtenirLinies()
        {
            var json = GetJsonLinia();
            if (string.IsNullOrEmpty(json)) return new List<LiniaProduccio>();
            return JsonConvert.DeserializeObject<List<LiniaProduccio>>(json) ?? new List<LiniaProduccio>();
        }

        /// <summary>
        ///     Hora d'inici del torn (CFG_Torns) i, a final, la seva hora de final.
        ///     Un torn que passa de mitjanit té el final més petit que l'inici.
        ///     Si el torn no existeix o no hi ha connexió, el dia sencer.
        /// </summary>
        public TimeSpan IntervalTorn(int torn, out TimeSpan final)
        {
            // The defaults cover the whole day, 00:00:00 to 23:59:59. They are returned when there
            // is no connection, the shift is unknown or either column is NULL.
            var inici = TimeSpan.Zero;
            final = new TimeSpan(23, 59, 59);

            var connexio = GetConnexio();
            if (string.IsNullOrEmpty(connexio)) return inici;

            using (var conn = new SqlConnection(connexio))
            {
                using (var cmd = new SqlCommand("SELECT Inici, Final FROM CFG_Torns WHERE Id=@id", conn))
                {
                    cmd.Parameters.AddWithValue("@id", torn);
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    if (reader.Read() && reader["Inici"] != DBNull.Value && reader["Final"] != DBNull.Value)
                    {
                        // Both columns are cast straight to TimeSpan, so they must be SQL time
                        // values. A shift from 22:00 to 06:00 returns inici 22:00 and final 06:00.
                        inici = (TimeSpan) reader["Inici"];
                        final = (TimeSpan) reader["Final"];
                    }

                    reader.Close();
                }
            }

            return inici;
        }
    }
}
