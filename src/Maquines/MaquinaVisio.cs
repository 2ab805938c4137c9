/*
 * Loads and summarizes one machine's recorded history from SQL Server: the selected time range,
 * lookup tables for states, errors and products, product cadences, counter corrections and the
 * most frequent states. Every query targets tables named after Nom, such as the history table
 * itself, Nom_Cadencies and the Info_Nom_* lookups. Each query opens its own connection from the
 * session connection string. Callers set Nom and the interval strings first, load the lookups
 * through ObtenirInformacions and call ObtenirIntervalDB before ComprovarInterval, and fill
 * EstatsVisio before ObtenirEstatsFrequents. Most results are left in public lists and
 * dictionaries shared between the methods rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IoT_Web;
using static IoT_Web.Maquines.MaquinaVisio;
using IoT_Web.InfoSessio;
using System.Drawing;
using Plotly.NET;

namespace IoT_Web.Maquines
{
    /// <summary>
    /// Holds both the inputs (machine name, interval strings) and the outputs of the loading
    /// methods, so one instance carries state from call to call.
    /// </summary>
    public class MaquinaVisio
    {
        /// <summary>
        /// Per-instance session used only to build the camera link; the connection string comes
        /// from the static Sessio.GetConnexio instead.
        /// </summary>
        internal Sessio sessio = new Sessio();

        #region Propietats
        //Timestamps per mostrar als formularis

        public string IniciStr { get; set; }
        /// <summary>
        /// The DateTime views re-parse their string with the current culture on every read, so an
        /// unset or unparsable string throws only when read, and a range rewritten by
        /// ComprovarInterval round-trips through DateTime.ToString and back.
        /// </summary>
        public DateTime Inici { get { return DateTime.Parse(IniciStr); } }


        public string FinalStr { get; set; }
        public DateTime Final { get { return DateTime.Parse(FinalStr); } }

        public string IniciAnteriorStr { get; set; }
        public DateTime IniciAnterior { get { return DateTime.Parse(IniciAnteriorStr); } }

        public string FinalAnteriorStr { get; set; }
        public DateTime FinalAnterior { get { return DateTime.Parse(FinalAnteriorStr); } }

        /// <summary>
        /// Bounds of the stored history, set by ObtenirIntervalDB; they stay DateTime.MinValue when
        /// the table has no rows, which ComprovarInterval checks before clamping.
        /// </summary>
        public DateTime DataMaxima { get; set; }
        public DateTime DataMinima { get; set; }

        //Dades Maquina
        public string Nom { get; set; }

        //IP camere axxon
        public string EnllacAxxonBase
        {
            // The link ends with "&data=" so a caller can append a timestamp; the IP and camera
            // list are fetched from the session on every read.
            get
            {
                //Crear base de l'enllaç a la visio clip
                return "http://" + sessio.GetIpAxxonLinia() + "/player.html?mode=archive&cam=" +
                    sessio.GetCameresMaquina(this.Nom) + "&data=";
            }
        }

        //Informació estats maquina i tipus
        public string TipusMaquina { get; set; }

        //Estats de la maquina
        public string EstatsJson { get; set; }

        public string EstatsMaquinaJson { get; set; }

        public string EstatsVisioJson { get; set; }

        public string EstatsRebutjadorJson { get; set; }

        //informació de cadencies productes
        public string CanviProducteJson { get; set; }
        /// <summary>
        /// Shared by ObtenirLlistaCadencia and ObtenirCadenciaMitjaInterval, which each replace the
        /// list, so whichever ran last decides its contents.
        /// </summary>
        public List<Cadencia> Cadencies { get; set; } = new List<Cadencia>();



        #endregion

        //Llistetes per mirar els estats

        public List<InfoGraficBarresEstat> EstatsVisio { get; set; }
        public List<InfoGraficBarresEstat> EstatsMaquina { get; set; }
        public List<InfoGraficBarresEstat> EstatsRebutjador { get; set; }

        public List<InfoGraficBarresProjecte> CanviProducte { get; set; }

        internal string ConexioStr { get { return Sessio.GetConnexio(); } }


        public CreadorPDF CreadorPDF { get; set; }

        #region Consultes base dades

        /// <summary>
        /// Wraps a name in square brackets as a T-SQL delimited identifier, doubling any closing
        /// bracket inside it; for example a]b becomes [a]]b], and null becomes [].
        /// </summary>
        private static string Identificador(string nom)
        {
            return "[" + (nom ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns the named counter from the newest row that both starts and ends before Inici, or
        /// 0 when no such row exists; the column must hold a non-null int, since the value is
        /// unboxed directly.
        /// </summary>
        internal int ObtenirComptadorAnterior(string nomComptador)
        {
            int valor = 0;
            // Timestamps are written as yyyy-MM-dd HH:mm:ss and converted with style 120, which
            // reads exactly that pattern whatever the server's language settings.
            string query = "select top 1 " + Identificador(nomComptador) + " from " + Identificador(this.Nom) + " where (Inici < Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) " +
                "AND Final < Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) " +
                "order by Inici desc";


            using (SqlConnection conn = new SqlConnection(ConexioStr))
            using (SqlCommand comand = new SqlCommand(query, conn))
            {
                conn.Open();

                SqlDataReader reader = comand.ExecuteReader();

                while (reader.Read())
                {
                    valor = (int)reader[nomComptador];
                }
            }
            return valor;
        }

        /// <summary>
        /// Reads the earliest Inici and latest Final of the machine table; the aggregates are null
        /// for an empty table, and then both properties keep their previous values.
        /// </summary>
        public void ObtenirIntervalDB()
        {
            using (SqlConnection conn = new SqlConnection(ConexioStr))
            {
                //Això estava normalment en un static, ho he pasat a una bd per no haver d'esperar a carregar el static perquè va molt lent amb intervals grans
                string query = "SELECT MAX(Final) as maxim, MIN(Inici) as minim from " + Identificador(this.Nom);

                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        if (reader["maxim"] != DBNull.Value)
                        {
                            this.DataMaxima = (DateTime)reader["maxim"];
                        }
                        if (reader["minim"] != DBNull.Value)
                        {
                            this.DataMinima = (DateTime)reader["minim"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds Cadencies from rows whose Inici falls within [Inici, Final], turning point
        /// readings into periods: each period ends where the next row read begins, and the last
        /// ends at Final. Example: rows at 08:00 (50) and 09:30 (60) with Final 12:00 give
        /// 08:00–09:30 at 50 and 09:30–12:00 at 60.
        /// </summary>
        public void ObtenirLlistaCadencia()
        {
            Cadencies = new List<Cadencia>();

            string query = "SELECT * from " + Identificador(this.Nom + "_Cadencies") + " WHERE Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) AND Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)";

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            using (SqlCommand comand = new SqlCommand(query, conn))
            {
                conn.Open();

                SqlDataReader reader = comand.ExecuteReader();

                while (reader.Read())
                {
                    var cad = new Cadencia();

                    // A null Inici or Cadencia leaves DateTime.MinValue or 0 in that period.
                    if (reader["Inici"] != DBNull.Value)
                    {
                        cad.Inici = (DateTime)reader["Inici"];
                    }

                    if (reader["Cadencia"] != DBNull.Value)
                    {
                        cad.Valor = (double)reader["Cadencia"];
                    }

                    // Closing the previous period here follows the order in which the reader
                    // returns rows.
                    if (Cadencies.Count() > 0)
                    {
                        Cadencies.LastOrDefault().Final = cad.Inici;
                    }

                    Cadencies.Add(cad);
                }

                //gestio final de la cadencia
                if (Cadencies.Count() > 0)
                {
                    // The last period is closed at the interval end, not at any later reading.
                    Cadencies.Last().Final = Final;
                }


            }
        }

        /// <summary>
        /// Totals the time spent in each state id of source, expresses it as a percentage of the
        /// span covered by EstatsVisio, and keeps the six largest in EstatsFrequents.
        /// </summary>
        internal void ObtenirEstatsFrequents(List<EstadistiquesEstat> source)
        {
            // The span runs from the earliest Inici to the latest Final in EstatsVisio, so gaps
            // between bars still count toward it; an empty EstatsVisio makes Max throw
            // InvalidOperationException.
            var totalTemps = EstatsVisio.Max(e => e.Final) - EstatsVisio.Min(e => e.Inici);

            var grups = source.GroupBy(e => e.EstatId);

            foreach (var grup in grups)
            {
                var llista = grup.ToList();

                var estat = new EstadistiquesEstat()
                {
                    Duracio = TimeSpan.FromSeconds(llista.Sum(e => e.Duracio.TotalSeconds)),
                    EstatId = grup.Key
                };

                // Ids missing from the visio lookup get an empty name and no color.
                if (InfosEstatsVisio.ContainsKey(estat.EstatId))
                {
                    estat.Estat = InfosEstatsVisio[estat.EstatId].Nom;
                    estat.Color = InfosEstatsVisio[estat.EstatId].Color;
                }
                else
                {
                    estat.Estat = "";
                }

                // Example: a state totalling 1800 s over a 7200 s span gives 25, then rounded to
                // two decimals.
                estat.Percentatge = (double)estat.Duracio.TotalMilliseconds / totalTemps.TotalMilliseconds * 100;

                estat.Percentatge = Math.Round(estat.Percentatge, 2);



                // Entries are appended to whatever EstatsFrequents already holds, so a second call
                // ranks old and new entries together before the cut to six.
                EstatsFrequents.Add(estat);
            }

            // Equal percentages keep their grouping order, since OrderByDescending is a stable
            // sort.
            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();


        }

        

        public List<EstadistiquesEstat> EstatsFrequents { get; set; } = new List<EstadistiquesEstat>();

        #endregion

        #region Obtenir informacions

        /// <summary>
        /// Lookups from id to display name and color, filled from the Info_ tables and read when
        /// labelling states, errors and products.
        /// </summary>
        public Dictionary<int, InformacioEstat> InfosEstatsVisio { get; set; } = new Dictionary<int, InformacioEstat>();
        public Dictionary<int, InformacioEstat> InfosEstatsMaquina { get; set; } = new Dictionary<int, InformacioEstat>();
        public Dictionary<int, InformacioEstat> InfosEstatsRebutjador { get; set; } = new Dictionary<int, InformacioEstat>();
        public Dictionary<int, InformacioError> InfosError { get; set; } = new Dictionary<int, InformacioError>();
        public Dictionary<int, InformacioProjecte> InfosProjecte { get; set; } = new Dictionary<int, InformacioProjecte>();

        /// <summary>
        /// Fills all five lookups; the state and project dictionaries overwrite entries by id,
        /// while errors go through Add, so calling this again on the same instance throws at the
        /// first error id already present.
        /// </summary>
        public void ObtenirInformacions()
        {
            ObtenirInfoEstats("EstatsMaquina", InfosEstatsMaquina);
            ObtenirInfoEstats("EstatsVisio", InfosEstatsVisio);
            ObtenirInfoEstats("EstatsRebutjador", InfosEstatsRebutjador);
            ObtenirInfoError();
            ObtenirInfoProjecte();

        }

        /// <summary>
        /// Diccionari per buscar rapidament el nom de l'estat screenshot i estatmaquina
        /// </summary>
        /// <param name="tipusEstats"></param>
        /// <param name="diccionari"></param>
        private void ObtenirInfoEstats(string tipusEstats, Dictionary<int, InformacioEstat> diccionari)
        {
            // The user's language code is used directly as a column name, so each Info table needs
            // a column per language plus an en column, used when the preferred one is null; if
            // both are null, Nom stays null.
            string idioma = Sessio.getLanguageCurrentUser();

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            {
                string query = "SELECT * FROM " + Identificador("Info_" + this.Nom + "_" + tipusEstats);

                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        var estat = new InformacioEstat()
                        {
                            Id = (int)reader["Id"],
                            Color = (string)reader["color"],
                        };

                        if (reader[idioma] != DBNull.Value)
                        {
                            estat.Nom = (string)reader[idioma];
                        }
                        else if (reader["en"] != DBNull.Value)
                        {
                            estat.Nom = (string)reader["en"];
                        }

                        // The indexer replaces any existing entry, so a reload refreshes the
                        // dictionary and a repeated id keeps the last row read.
                        diccionari[estat.Id] = estat;
                    }
                }
            }
        }

        private void ObtenirInfoError()
        {
            string idioma = Sessio.getLanguageCurrentUser();

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            {
                string query = "SELECT * FROM " + Identificador("Info_" + this.Nom + "_Errors");

                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        var error = new InformacioError()
                        {
                            Id = (int)reader["Id"],
                        };

                        if (reader[idioma] != DBNull.Value)
                        {
                            error.Nom = (string)reader[idioma];
                        }
                        else if (reader["en"] != DBNull.Value)
                        {
                            error.Nom = (string)reader["en"];
                        }

                        // Dictionary.Add throws ArgumentException when the id is already present,
                        // whether from a duplicate row or an earlier load.
                        InfosError.Add(error.Id, error);

                    }
                }
            }
        }

        /// <summary>
        /// Project names are not per language: Nom and Color come from single columns, and nulls
        /// leave those properties null.
        /// </summary>
        private void ObtenirInfoProjecte()
        {
            string idioma = Sessio.getLanguageCurrentUser();

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            {
                string query = "SELECT * FROM " + Identificador("Info_" + this.Nom + "_Projectes");

                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        var projecte = new InformacioProjecte()
                        {
                            Id = (int)reader["Id"],
                        };

                        if (reader["Nom"] != DBNull.Value)
                        {
                            projecte.Nom = (string)reader["Nom"];
                        }

                        if (reader["Color"] != DBNull.Value)
                        {
                            projecte.Color = (string)reader["Color"];
                        }

                        InfosProjecte[projecte.Id] = projecte;
                    }
                }
            }
        }
        #endregion

        #region Inici Maquina

        /// <summary>
        /// Returns true only when the newest row's EstatMaquina is 1, and outputs that state's
        /// display name; the machine-state lookup is reloaded first so the name follows the current
        /// language. With no rows, the name stays empty and the result is false.
        /// </summary>
        public bool ObtenirUltimEstat(out string nomUltimEstat)
        {
            int idEstat = 0;
            nomUltimEstat = "";

            string query = "SELECT TOP (1) EstatMaquina FROM " + Identificador(Nom) + " ORDER BY Inici DESC";

            ObtenirInfoEstats("EstatsMaquina", InfosEstatsMaquina);

            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            {
                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        if (reader["EstatMaquina"] != DBNull.Value)
                        {
                            // The column is unboxed as byte, so it must be a tinyint; a null
                            // leaves the id at 0, which is still looked up.
                            idEstat = (byte)reader["EstatMaquina"];
                        }
                        if (InfosEstatsMaquina.ContainsKey(idEstat))
                        {
                            nomUltimEstat = InfosEstatsMaquina[idEstat].Nom;
                        }
                    }
                }
            }

            if (idEstat == 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Averages the cadences recorded in the 24 hours before the server's local time, rounded
        /// to two decimals, or returns 0 when there are none. A null Cadencia counts as 0, so 10,
        /// 12.5 and null average to 7.5.
        /// </summary>
        public double ObtenirCadenciaMitjaInterval()
        {
            //Per si te alguna dada d'una altra sessió
            Cadencies = new List<Cadencia>();

            string query = "SELECT * from " + Identificador(Nom + "_Cadencies") + " WHERE Inici >= " +
                "Convert(datetime, '" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "', 120) AND " +
                "Inici <= Convert(datetime, '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)";

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            using (SqlCommand comand = new SqlCommand(query, conn))
            {
                conn.Open();

                SqlDataReader reader = comand.ExecuteReader();

                while (reader.Read())
                {
                    Cadencia cad = new Cadencia();

                    if (reader["Cadencia"] != DBNull.Value)
                    {
                        cad.Valor = (double)reader["Cadencia"];
                    }
                    Cadencies.Add(cad);
                }
            }

            if (Cadencies.Count() < 1)
            {
                return 0;
            }

            return Math.Round(Cadencies.Average(e => e.Valor), 2);
        }

        /// <summary>
        /// Returns the start of the newest row formatted with the current culture, or the current
        /// time when the table is empty or that value is null.
        /// </summary>
        public string ObtenirDataUltimEstat()
        {
            DateTime temps = DateTime.Now;

            string query = "SELECT TOP (1) Inici FROM " + Identificador(Nom) + " ORDER BY INICI DESC;";

            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            {
                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    while (reader.Read())
                    {
                        if (reader["Inici"] != DBNull.Value)
                        {
                            temps = (DateTime)reader["Inici"];
                        }
                    }
                }
            }
            return temps.ToString();
        }

        /// <summary>
        /// Returns the product name for the id in column nomCamp of the newest row: empty when
        /// there are no rows, "0" when the id has no entry in InfosProjecte. The column is unboxed
        /// as short, so it must be a smallint, and a null is looked up as id 0.
        /// </summary>
        public string ObtenirNomProducteUltimEstat(string nomCamp)
        {
            int id = 0;
            string nom = "";

            string query = "SELECT TOP (1) " + Identificador(nomCamp) + ",Inici FROM " + Identificador(Nom) + " ORDER BY Inici DESC;";

            // Reloads the project lookup so the name matches the current Info table.
            ObtenirInfoProjecte();

            using (SqlConnection conn = new SqlConnection(Sessio.GetConnexio()))
            {
                using (SqlCommand comand = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader reader = comand.ExecuteReader();

                    if (reader.Read())
                    {
                        if (reader[nomCamp] != DBNull.Value)
                        {
                            id = (short)reader[nomCamp];
                        }

                        if (InfosProjecte.ContainsKey(id))
                        {
                            nom = InfosProjecte[id].Nom;
                        }
                        else
                        {
                            nom = "0";
                        }
                    }

                }
            }
            return nom;
        }
        #endregion

        #region "Correcció comptadors"


        // S'utilitza per calcular la informació guardada a la BBDD de l'interval segons el últim comptador guardat fora de l'interval

        public int CorrectorComptadors(ref bool inicialitzar, ref int valorAnterior, int CaixesTotalsActual, int CaixesTotals)
        {
            // Called once per row with that row's cumulative counter (CaixesTotalsActual) and the
            // running total so far (CaixesTotals), returning the new total, while inicialitzar and
            // valorAnterior carry state across calls. The first positive reading only sets the
            // baseline and returns 0; after that a rise adds the difference, an unchanged or zero
            // reading adds nothing, and a drop below the baseline counts as a reset that adds the
            // whole new reading. Example: readings 100, 130, 130, 5, 0, 7 return 0, 30, 30, 35,
            // 35, 42.
            int resultat = 0;

            if (inicialitzar)
            {
                // Zero or negative readings keep waiting for a baseline, returning 0 each time.
                if (CaixesTotalsActual > 0)
                {
                    inicialitzar = false;

                    valorAnterior = CaixesTotalsActual;
                }
            }
            // Condicional pel cas que el comptador sigui 0
            else if (CaixesTotalsActual < 1)
            {
                // With the baseline at zero, the next positive reading is added in full.
                valorAnterior = CaixesTotalsActual;
                resultat = CaixesTotals;

            }
            // No suma si no hi ha hagut canvis
            else if (valorAnterior == CaixesTotalsActual)
            {
                resultat = CaixesTotals;
            }
            else
            {
                // Si s'ha reiniciat el comptador guardat a la BBDD i no hi ha el valor es compta com si fos el primer registre
                resultat = (CaixesTotalsActual < valorAnterior ? CaixesTotalsActual : CaixesTotalsActual - valorAnterior) + CaixesTotals;

                // Guarda el darrer compatdor per fer la resta quan sigui diferent
                valorAnterior = CaixesTotalsActual;
            }

            return resultat;
        }

        #endregion

        #region Comprovació interval

        // Es comprova que l'interval que ha agafat l'user no sigui més gran que el total
        // També comprova que lultim estat agafat no sigui més grans que les dades de la ultima cadencia o l'ultim estat agafat anteriorment
        // Aquests casos passen quan una maquina s'està grabant mentre es graba, per exemple quan l'usuari es mira les dades de l'any actual

        public void ComprovarInterval()
        {
            // Clamping applies only when ObtenirIntervalDB found data; otherwise the bound is
            // still DateTime.MinValue.
            if (DateTime.MinValue != DataMinima)
            {
                if (this.Inici < DataMinima)
                {
                    var val = DataMinima;
                    IniciStr = val.ToString();
                }
            }

            if (DateTime.MinValue != DataMaxima)
            {
                if (this.Final > DataMaxima)
                {
                    var val = DataMaxima;
                    FinalStr = val.ToString();
                }
            }

            // Any range over seven days, measured after clamping, is replaced by the seven days
            // ending now, discarding the clamped bounds; a 30-day request becomes the past week.
            if ((Final - Inici).TotalDays > 7)
            {
                var val = DateTime.Now.AddDays(-7);
                IniciStr = val.ToString();
                val = DateTime.Now;
                FinalStr = val.ToString();
            }
        }

        #endregion

        #region Classes
        /// <summary>
        /// Gathers one history row's three states, cadence and product, keeping each id beside its
        /// resolved name and color, plus two product counters.
        /// </summary>
        public class EstatMaquinaVisio
        {
            public DateTime Inici { get; set; }
            public TimeSpan Duracio { get; set; }
            public DateTime Final { get; set; }
            public string EstatVisio { get; set; }
            public string ColorEstatVisio { get; set; }
            public int EstatVisioId { get; set; }
            public string EstatRebutjador { get; set; }
            public string ColorEstatRebutjador { get; set; }
            public int EstatRebutjadorId { get; set; }
            public string EstatMaquina { get; set; }
            public string ColorEstatMaquina { get; set; }
            public int EstatMaquinaId { get; set; }
            public double Cadencia { get; set; }
            public int ProjecteId { get; set; }
            public string Projecte { get; set; }
            public string ProjecteColor { get; set; }
            public int ProductesTotals { get; set; }
            public int ProductesFabricatsEstat { get; set; }


        }

        /// <summary>
        /// Duracio is computed from Final minus Inici rather than stored, so it is negative if
        /// Final precedes Inici.
        /// </summary>
        public class InfoGraficBarresEstat
        {
            public DateTime Inici { get; set; }
            public DateTime Final { get; set; }
            public TimeSpan Duracio
            {
                get
                {
                    return Final - Inici;
                }
            }
            public string Estat { get; set; }
            public int EstatId { get; set; }
            public string Color { get; set; }
        }

        /// <summary>
        /// Same shape as InfoGraficBarresEstat, keyed by ProjecteId instead of a state id.
        /// </summary>
        public class InfoGraficBarresProjecte
        {
            public DateTime Inici { get; set; }
            public DateTime Final { get; set; }
            public TimeSpan Duracio
            {
                get
                {
                    return Final - Inici;
                }
            }
            public string Estat { get; set; }
            public int ProjecteId { get; set; }
            public string Color { get; set; }
        }

        /// <summary>
        /// One cadence period; Final stays DateTime.MinValue until ObtenirLlistaCadencia closes it,
        /// and ObtenirCadenciaMitjaInterval sets neither Inici nor Final, so Duracio only has
        /// meaning for lists built by the former.
        /// </summary>
        public class Cadencia
        {
            public DateTime Inici { get; set; }
            public DateTime Final { get; set; }
            public TimeSpan Duracio
            {
                get
                {
                    return Final - Inici;
                }
            }
            public double Valor { get; set; }
        }

        /// <summary>
        /// Result row of ObtenirEstatsFrequents: total time in one state, its share of the span in
        /// percent with two decimals, and the looked-up name and color.
        /// </summary>
        public class EstadistiquesEstat
        {
            public int EstatId { get; set; }
            public string Estat { get; set; }
            public TimeSpan Duracio { get; set; }
            public double Percentatge { get; set; }
            public string Color { get; set; }
        }



        /// <summary>
        /// Lookup entry for a state id, with its name in the user's language or English and its
        /// color.
        /// </summary>
        public class InformacioEstat
        {
            public int Id { get; set; }
            public string Nom { get; set; }
            public string Color { get; set; }
        }

        public class InformacioProjecte
        {
            public int Id { get; set; }
            public string Nom { get; set; }
            public string Color { get; set; }
        }

        public class InformacioError
        {
            public int Id { get; set; }
            public string Nom { get; set; }
        }

        #endregion

    }
}
