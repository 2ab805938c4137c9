/*
 * Holds one machine's query window, lookup dictionaries and computed figures, and fills them from
 * SQL Server tables whose names are built from Nom. A caller sets Nom and the Inici/Final strings,
 * and may call EstablirParametres for the connection and language. It then calls loaders such as
 * ObtenirIntervalDB, ComprovarInterval, ObtenirLlistaCadencia and ObtenirInformacioGenerica, which
 * add to the instance's lists and dictionaries in place. ObtenirCadenciaPerHora and
 * CalcularDadesGenerals aggregate what earlier loaders stored, so their results depend on the
 * order of calls. The CalcularProductesTotals family and CorrectorComptadors turn cumulative
 * counters into running totals, keeping their state in ref arguments that the caller owns. The
 * nested classes are the row and statistics shapes these methods exchange, and the *Json
 * properties serialize several of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using IoT_Web.Controllers.Configuration;
using IoT_Web.InfoSessio;
using IoT_Web.Models.LiniaModel;
using IoT_Web.OEE;
using Newtonsoft.Json;

namespace IoT_Web.Maquines
{
    /// <summary>
    /// Field initializers read the session once, at construction, for the user's language and
    /// connection string. A later change to the session does not reach an existing instance unless
    /// EstablirParametres overwrites them.
    /// </summary>
    public class Maquina
    {
        /// <summary>
        /// Session helper. ObtenirPropietatsMaquina reads the production-line JSON and the video
        /// host from it, and EstablirParametres stores the new connection in it.
        /// </summary>
        internal Sessio sessio = new Sessio();

        /// <summary>
        ///     Id que identifica la màquina en la base de dades.
        /// </summary>
        [Key]
        public int IdMaquina { get; set; }

        public int IdViaPare { get; set; }

        /// <summary>
        ///     Variables que contenen l'estat de la maquina, segons el Fabricant
        /// </summary>
        public enum EstatsMaquina
        {
            Desconegut = 0,
            Esperant = 1,
            Aturat = 2,
            Restablint = 3,
            /// <summary>
            /// ObtenirTempsTotalFuncionament looks up EstatId 4 as a literal, so the value of this
            /// member and that lookup must stay equal.
            /// </summary>
            Funcionament = 4,
            CanviFormat = 5,
            Interromput = 6,
            Retingut = 7
        }

        /// <summary>
        ///     Data máxima de les taules de la màquina
        /// </summary>
        public DateTime DataMaxima { get; set; }

        /// <summary>
        ///     Data minima de les taules de la màquina
        /// </summary>
        public DateTime DataMinima { get; set; }

        /// <summary>
        ///     Llistat de cadencies de la màquina
        /// </summary>
        public List<Cadencia> Cadencies { get; set; }

        /// <summary>
        ///     Llistat de cadencies de la màquina agrupades per hora
        /// </summary>
        public List<Cadencia> CadenciesPerHora { get; set; }

        /// <summary>
        ///     Columnes de la taula de cadencies
        /// </summary>
        public List<string> ColumnesCadencia { get; set; }

        /// <summary>
        ///     Columnes de l'amplada de banda, camp que s'omplira si es un Robot.
        /// </summary>
        public List<string> ColumnesCadenciaRobot { get; set; }

        /// <summary>
        ///     Columnes de la taula d'estats
        /// </summary>
        public List<string> ColumnesEstats { get; set; }

        /// <summary>
        ///     Inici de la consulta respecte la taula principal de la máquina.
        /// </summary>
        public string IniciStr { get; set; }

        /// <summary>
        ///     Conversió string a DateTime del camp Inici
        /// </summary>
        public DateTime Inici => DateTime.Parse(IniciStr);

        /// <summary>
        ///     Final de la consulta respecte la taula principal de la máquina.
        /// </summary>
        public string FinalStr { get; set; }

        /// <summary>
        ///     Conversió string a DateTime del camp Final
        /// </summary>
        public DateTime Final => DateTime.Parse(FinalStr);

        /// <summary>
        ///     Inici de la consulta anterior respecte la taula principal de la máquina.
        /// </summary>
        public string IniciAnteriorStr { get; set; }

        /// <summary>
        ///     Conversió string a DateTime del camp IniciAnterior
        /// </summary>
        public DateTime IniciAnterior => DateTime.Parse(IniciAnteriorStr);

        /// <summary>
        ///     Final de la consulta anterior respecte la taula principal de la máquina.
        /// </summary>
        public string FinalAnteriorStr { get; set; }

        /// <summary>
        ///     Conversió string a DateTime del camp FinalAnterior
        /// </summary>
        public DateTime FinalAnterior => DateTime.Parse(FinalAnteriorStr);

        /// <summary>
        ///     Capacitat productiva de la màquina
        /// </summary>
        public double CapacitatProductiva { get; set; }

        /// <summary>
        ///     Cadencia a la que treballa el robot en intervals molt curts.
        /// </summary>
        public double CadenciaRobot { get; set; }

        /// <summary>
        ///     Cadencia a la que treballa la cadena on es troba el robot.
        /// </summary>
        public double CadenciaLinia { get; set; }

        /// <summary>
        ///     Enllaç mínim per a mostrar el video enregistrat a Axxon
        /// </summary>
        public string EnllacAxxonBase { get; set; }

        /// <summary>
        ///     Enllaç mínim per a mostrar el video en directe a Axxon
        /// </summary>
        public string EnllacAxxonBaseLive { get; set; }

        /// <summary>
        ///     Llistat d'estats de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string EstatsJson { get; set; }

        /// <summary>
        ///     Llistat d'alarmes de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string AlarmesJson { get; set; }

        /// <summary>
        ///     Llistat de warnings de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string WarningsJson { get; set; }

        /// <summary>
        ///     Llistat de cadencies de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string CadenciesJson { get; set; }

        /// <summary>
        ///     Llistat de cadencies per hora de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string CadenciesPerHoraJson { get; set; }

        /// <summary>
        ///     Diccionari que contindrà els estats de la màquina
        /// </summary>
        public Dictionary<int, InformacioEstat> InfosEstats { get; set; }

        /// <summary>
        ///     Llistat d'estats de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string InfosEstatsJson => JsonConvert.SerializeObject(InfosEstats);

        /// <summary>
        ///     Diccionari que contindrà la información de la descripció dels estats
        /// </summary>
        public Dictionary<int, InformacioDescripcioEstat> InfosDescripcions { get; set; }

        /// <summary>
        ///     Llistat de descripcions dels estats per a poder ser enviats via Json.
        /// </summary>
        public string InfosDescripcionsJson => JsonConvert.SerializeObject(InfosDescripcions);

        /// <summary>
        ///     Llistat d'alarmes de la màquina per a poder ser enviats via Json.
        /// </summary>
        public string InfosAlarmesJson => JsonConvert.SerializeObject(InfosAlarmes);

        /// <summary>
        ///     Diccionari que contindrà la información de la descripció de les alarmes
        /// </summary>
        public Dictionary<int, InformacioAlarma> InfosAlarmes { get; set; }

        /// <summary>
        ///     Diccionari que contindrà la información de la descripció dels warnings
        /// </summary>
        public Dictionary<int, InformacioWarning> InfosWarnings { get; set; }

        /// <summary>
        ///     Diccionari que contindrà la información dels productes
        /// </summary>
        public Dictionary<string, InformacioProducte> InfosProductes { get; set; }

        /// <summary>
        ///     Idioma que l'usuari vol visualitzar.
        /// </summary>
        internal string Idioma { get; set; } = Sessio.getLanguageCurrentUser();


        /// <summary>
        ///     Nom de la màquina
        /// </summary>
        public string Nom { get; set; }

        /// <summary>
        ///     Nom de la màquina traduit
        /// </summary>
        public string NomTraduit { get; set; }

        /// <summary>
        ///     tipus de la màquina, obtinguda des de la taula base de dades
        /// </summary>
        public string TipusMaquina { get; set; }

        /// <summary>
        ///     Identificador del número de cèl·lula (Via)
        /// </summary>
        public int IdVia { get; set; }

        /// <summary>
        ///     Nom de la cèl·lula (Via)
        /// </summary>
        public string NomVia { get; set; }

        /// <summary>
        ///     Llistat de les cameres que teniu segons la màquina
        /// </summary>
        public List<string> Cameres { get; set; }

        /// <summary>
        ///     Connexió amb la màquina
        /// </summary>
        internal string ConexioStr { get; set; } = Sessio.GetConnexio();

        /// <summary>
        ///     Llistat de colors que s'assignaran a les alarmes de la màquina.
        /// </summary>
        public List<string> LlistaColorsAlarmes { get; set; } = new List<string>
        {
            "#d35400",
            "#f39c12",
            "#ba4a00",
            "#d68910",
            "#a04000",
            "#b9770e ",
            "#9b59b6 ",
            "#e74c3c",
            "#76448a",
            "#b03a2e",
            "#512e5f",
            "#78281f",
            "#f39c12",
            "#f39c12",
            "#f4d03f",
            "#d4ac0d"
        };

        /// <summary>
        ///     Llistat de colors que s'assignaran als warnings de la màquina.
        /// </summary>
        public List<string> LlistaColorsWarnings { get; set; } = new List<string>
        {
            "#018BFD",
            "#01E5FD",
            "#c06c84",
            "#6c5b7b",
            "#355c7d",
            "#dcecd2",
            "#a7efe9",
            "#fbac91",
            "#7fdfd4",
            "#fbe1b6",
            "#2794eb",
            "#fffdbb",
            "#211572",
            "#f4f4f4",
            "#bb5a5a",
            "#b4e9e2",
            "#f2e9d0",
            "#ebefd0",
            "#ffaaa5",
            "#a8e6cf",
            "#ffd3b6"
        };

        /// <summary>
        /// A general palette. Product colours do not come from here: AssignarColorProducte takes
        /// them from Constants.LlistaColorsProducte.
        /// </summary>
        public List<string> LlistaColors { get; set; } = new List<string>
        {
            "#f8b195",
            "#f67280",
            "#c06c84",
            "#6c5b7b",
            "#355c7d",
            "#dcecd2",
            "#ff7dd8",
            "#f86f6f",
            "#645CAA",
            "#A084CA",
            "#EBC7E8"
        };

        /// <summary>
        ///     Llistat de colors que s'assignaran als estats de la màquina.
        /// </summary>
        public List<string> LlistaColorsEstats { get; set; } = new List<string>
        {
            "#A9FF33",
            "#5EFF33",
            "#33FF4D",
            "#33FF82",
            "#33FFEF",
            "#33FFCE"
        };

        /// <summary>
        ///     Informes a descarregar en format PDF
        /// </summary>
        public CreadorPDF CreadorPDF { get; set; }

        /// <summary>
        ///     Informació Oee General
        /// </summary>
        public ResultOEE OeeGeneral { get; set; }

        /// <summary>
        ///     Informació Oee Intern
        /// </summary>
        public ResultOEE OeeIntern { get; set; }

        /// <summary>
        ///     Instància que calcula el OEE
        /// </summary>
        internal ICalculOEE _calculOEE;

        /// <summary>
        ///     Dades generals de la màquina
        /// </summary>
        public DadesGenerals DadesGeneriques { get; set; }

        /// <summary>
        ///     Constructor de la màquina
        ///     Inicialitza les col·leccions i els resultats d'OEE
        /// </summary>
        public Maquina()
        {
            // Every collection starts empty rather than null, so the loaders can add to it without
            // checks and the Json properties serialize an empty object before anything is loaded.
            InfosEstats = new Dictionary<int, InformacioEstat>();
            InfosDescripcions = new Dictionary<int, InformacioDescripcioEstat>();
            InfosAlarmes = new Dictionary<int, InformacioAlarma>();
            InfosWarnings = new Dictionary<int, InformacioWarning>();
            InfosProductes = new Dictionary<string, InformacioProducte>();
            Cadencies = new List<Cadencia>();
            CadenciesPerHora = new List<Cadencia>();
            DadesGeneriques = new DadesGenerals();
            // DadesGenerals does not create this dictionary itself.
            // ObtenirNumeroProductesFabricats adds to it without a null check, so it must be set
            // here.
            DadesGeneriques.ProductesFabricats = new Dictionary<string, InformacioProducte>();
            OeeGeneral = new ResultOEE();
            OeeIntern = new ResultOEE();
            Cameres = new List<string>();
            // The column lists are only ever appended to, from the reader schema. Calling
            // ObtenirLlistaCadencia twice lists each name twice, which the Contains checks
            // tolerate.
            ColumnesCadencia = new List<string>();
            ColumnesCadenciaRobot = new List<string>();
            ColumnesEstats = new List<string>();
        }

        /// <summary>
        ///     Retorna el nom de la taula delimitat per a poder-lo usar a les consultes.
        /// </summary>
        private static string NomTaula(string nom)
        {
            // Wraps a name in square brackets and doubles any closing bracket inside it, so
            // Linia]1 becomes [Linia]]1]. A null name becomes [].
            return "[" + (nom ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        ///     Mètode que obté el valor d'un comptador del darrer registre anterior a l'inici de la consulta.
        /// </summary>
        internal int ObtenirComptadorAnterior(string nomComptador)
        {
            // Collects the column names from the reader schema, so a counter the table lacks
            // yields 0 instead of an exception from the reader indexer.
            var columnesProducte = new List<string>();
            var retorn = 0;
            // Selects the latest row that both starts and ends before Inici, which is the last
            // record lying wholly before the query window. Dates are sent as yyyy-MM-dd HH:mm:ss
            // with style 120, so the server parses them the same way whatever its language
            // setting. TOP 1 means the loop reads at most one row.
            var cadenaConsulta = "select top 1 * from " + NomTaula(Nom) +
                                 " where (Inici < Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)" +
                                 " AND Final < Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") +
                                 "', 120)) order by Inici desc";
            using (var conn = new SqlConnection(ConexioStr))
            {
                using (var cmd = new SqlCommand(cadenaConsulta, conn))
                {
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    for (var i = 0; i < reader.FieldCount; i++) columnesProducte.Add(reader.GetName(i));
                    // With no earlier row the loop never runs and 0 is returned, and a DBNull
                    // counter also gives 0. The cast requires an int column; a column of another
                    // numeric type throws InvalidCastException.
                    while (reader.Read())
                        if (columnesProducte.Contains(nomComptador) && reader[nomComptador] != DBNull.Value)
                            retorn = (int) reader[nomComptador];
                        else retorn = 0;
                }
            }

            return retorn;
        }

        /// <summary>
        ///     Mètode que comprova la existencia de la màquina a la base de dades.
        /// </summary>
        public bool ExisteixMaquina()
        {
            bool retorn;
            using (var conn = new SqlConnection(ConexioStr))
            {
                // Looks up a table named exactly Nom in information_schema.tables of the
                // connection's database. Because the name is a parameter, it needs no bracket
                // escaping.
                var cadenaComprovacio =
                    "select case when exists((select * from information_schema.tables where table_name = @Nom)) then 1 else 0 end";
                using (var cmd = new SqlCommand(cadenaComprovacio, conn))
                {
                    // A null Nom is sent as DBNull, and an equality test against NULL is never
                    // true, so the method returns false.
                    cmd.Parameters.AddWithValue("@Nom", (object) Nom ?? DBNull.Value);
                    conn.Open();
                    // The CASE expression always produces one row holding 1 or 0, so ExecuteScalar
                    // never returns null here and the cast to int is safe.
                    retorn = (int) cmd.ExecuteScalar() == 1;
                    conn.Close();
                }
            }

            return retorn;
        }


        /// <summary>
        ///     Mètode que obté els rangs disponibles que poden ser consultats d'una màquina
        /// </summary>
        public void ObtenirIntervalDB()
        {
            //Aquestes dates en les quals es poden fer consultes s'obten dels estats ja existents a la DB
            using (var conn = new SqlConnection(ConexioStr))
            {
                // MAX and MIN over the whole table return a single row. On an empty table both are
                // NULL and the properties keep their previous values. On a fresh instance that
                // value is DateTime.MinValue, which ComprovarInterval reads as "no bound".
                var cadenaConsulta = "SELECT MAX(Final) as maxim, MIN(Inici) as minim from " + NomTaula(Nom);
                using (var cmd = new SqlCommand(cadenaConsulta, conn))
                {
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        if (reader["maxim"] != DBNull.Value) DataMaxima = (DateTime) reader["maxim"];

                        if (reader["minim"] != DBNull.Value) DataMinima = (DateTime) reader["minim"];
                    }
                }
            }
        }

        /// <summary>
        ///     Mètode que obte la capacitat productiva del tipus de màquina amb la que s'esta operant
        /// </summary>
        public void ObtenirCapacitatProductiva()
        {
            // Runs against the database in Constants.CONNECTION_USUARIS, not the machine
            // connection in ConexioStr. If several rows share the type name, the last row read
            // wins; if none matches, CapacitatProductiva keeps its previous value.
            var cadenaConsulta = "SELECT * from Tipus_Maquines WHERE Nom = @TipusMaquina";
            using (var conn = new SqlConnection(Constants.CONNECTION_USUARIS))
            {
                using (var cmd = new SqlCommand(cadenaConsulta, conn))
                {
                    // A null TipusMaquina is sent as an empty string rather than DBNull.
                    cmd.Parameters.AddWithValue("@TipusMaquina", (object) TipusMaquina ?? string.Empty);
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    // The column is read as int and widened to the double property, so it must be
                    // stored as an int column.
                    while (reader.Read())
                        if (reader["CapacitatProductiva"] != DBNull.Value)
                            CapacitatProductiva = (int) reader["CapacitatProductiva"];
                }
            }
        }

        /// <summary>
        ///     Mètode que procedeix a obtenir la llista de les cadencies de l'interval consultat
        /// </summary>
        public void ObtenirLlistaCadencia()
        {
            // Reads from <Nom>_Cadencies the rows whose Inici lies between Inici and Final, both
            // ends inclusive. Rows are ordered by Id, so the chaining below takes Id order as time
            // order.
            var cadenaConsulta = "SELECT * from " + NomTaula(Nom + "_Cadencies") + " WHERE Inici >= Convert(datetime, '" +
                                 Inici.ToString("yyyy-MM-dd HH:mm:ss") +
                                 "', 120) AND Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") +
                                 "', 120) ORDER BY Id";
            using (var conn = new SqlConnection(ConexioStr))
            {
                using (var cmd = new SqlCommand(cadenaConsulta, conn))
                {
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    // This schema list lets the loop choose a value column without failing on
                    // tables that lack one. CalcularDadesGenerals later checks the same list to
                    // choose its averaging method.
                    for (var i = 0; i < reader.FieldCount; i++) ColumnesCadencia.Add(reader.GetName(i));

                    while (reader.Read())
                    {
                        var c = new Cadencia();
                        if (reader["Inici"] != DBNull.Value) c.Inici = (DateTime) reader["Inici"];

                        // Prefers CadenciaInstantania, then Cadencia, and otherwise uses 0. Both
                        // are cast to double, so these must be float columns.
                        if (ColumnesCadencia.Contains("CadenciaInstantania") &&
                            reader["CadenciaInstantania"] != DBNull.Value)
                            c.Valor = (double) reader["CadenciaInstantania"];
                        else if (ColumnesCadencia.Contains("Cadencia") && reader["Cadencia"] != DBNull.Value)
                            c.Valor = (double) reader["Cadencia"];
                        else c.Valor = 0;

                        // Each new row closes the previous one: the previous Final becomes this
                        // row's Inici. Rows at 10:00, 10:05 and 10:12 give the intervals
                        // 10:00–10:05 and 10:05–10:12, and the last interval is closed after the
                        // loop.
                        if (Cadencies.Count() > 0) Cadencies.LastOrDefault().Final = c.Inici;

                        Cadencies.Add(c);
                    }

                    if (Cadencies.Count() > 0)
                    {
                        // The last interval ends at the query's Final. With Final at 10:30, the
                        // 10:12 row above lasts 18 minutes.
                        Cadencies.Last().Final = Final;
                        return;
                    }

                    // With no rows, one entry of zero length and zero value, stamped with the
                    // current time, is added, so this method never leaves the list empty.
                    // ObtenirCadenciaMitja filters out zero values, so that entry adds no active
                    // time.
                    var c2 = new Cadencia();
                    c2.Inici = DateTime.Now;
                    c2.Final = DateTime.Now;
                    c2.Valor = 0;
                    Cadencies.Add(c2);
                }
            }
        }

        /// <summary>
        ///     Mètode que configura la Cadència Per Hora en base a la Llista de cadencies
        /// </summary>
        public void ObtenirCadenciaPerHora()
        {
            // Groups Cadencies by calendar day and hour of Inici. An entry starting at 10:59
            // counts wholly in the 10:00 bucket even if it runs past 11:00. Run this after
            // ObtenirLlistaCadencia, or only the empty fallback is produced.
            var porductesAgrupatsPerDia =
                Cadencies.ToLookup(x => new Tuple<DateTime, int>(x.Inici.Date, x.Inici.Hour));

            // Buckets are added in the order in which their first entry appears in Cadencies, so a
            // time-ordered input gives time-ordered buckets.
            foreach (var producte in porductesAgrupatsPerDia)
            {
                // Every lookup group has at least one element, so FirstOrDefault cannot return
                // null here. The minutes and seconds are dropped to build the bucket start.
                var data = producte.FirstOrDefault().Inici;
                var inici = new DateTime(data.Year, data.Month, data.Day, data.Hour, 0, 0);
                // The bucket holds the sum of the values, not their average. Entries of 12, 15 and
                // 9 in the 10:00 hour give Valor 36, spanning 10:00 to 11:00.
                var c = new Cadencia
                {
                    Inici = inici, Valor = producte.Sum(x => x.Valor), Final = inici.AddHours(1)
                };
                CadenciesPerHora.Add(c);
            }

            // Reached only when Cadencies is empty. One zero entry is added so that the hourly
            // list is not left empty.
            if (CadenciesPerHora.Count() < 1)
                CadenciesPerHora.Add(new Cadencia {Inici = DateTime.Now, Final = DateTime.Now, Valor = 0});
        }

        /// <summary>
        ///     Mètode que dona valor a les propietats generals per a tothom.
        /// </summary>
        public void ObtenirInformacioGenerica()
        {
            // The three dictionary loaders do nothing when Nom is null, but
            // ObtenirPropietatsMaquina still runs and sets NomTraduit and the video links. Unlike
            // the New variant, this method does not load CapacitatProductiva.
            ObtenirNomsColorsEstats();
            ObtenirDespcripcioEstats();
            ObtenirInfoAlarmes();
            ObtenirPropietatsMaquina();
        }

        /// <summary>
        /// Loads the same data, but the description and alarm tables are named from the argument
        /// nom rather than from Nom, and CapacitatProductiva is loaded as well. Info_Estats is
        /// shared and depends on neither name.
        /// </summary>
        public void ObtenirInformacioGenericaNew(string nom)
        {
            ObtenirNomsColorsEstats();
            ObtenirDespcripcioEstatsNew(nom);
            ObtenirInfoAlarmesMXP(nom);
            ObtenirCapacitatProductiva();
            ObtenirPropietatsMaquina();
        }

        /// <summary>
        ///     Mètode que procedeix a posar el nom i color dels estat de la màquina
        /// </summary>
        private void ObtenirNomsColorsEstats()
        {
            // Info_Estats is one shared table, not a per-machine table; the Nom check only decides
            // whether it is read. Ids already in InfosEstats are kept, so a repeated call adds
            // nothing and, for a duplicate Id in the table, the first row wins.
            using (var conn = new SqlConnection(ConexioStr))
            {
                if (Nom != null)
                {
                    var cadenaConsulta = "SELECT * FROM Info_Estats";
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            var infoEstat = new InformacioEstat
                            {
                                Id = (int) reader["Id"],
                                Color = (string) reader["color"]
                            };
                            // The label column is chosen by the user's language code. A null value
                            // falls back to the en column, and if both are null Nom stays null.
                            // The reader indexer throws when the table has no column named after
                            // the language code.
                            if (reader[Idioma] != DBNull.Value)
                                infoEstat.Nom = (string) reader[Idioma];
                            else if (reader["en"] != DBNull.Value)
                                infoEstat.Nom = (string) reader["en"];

                            if (!InfosEstats.ContainsKey(infoEstat.Id))
                                InfosEstats.Add(infoEstat.Id, infoEstat);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Métode que procedeix a obtenir la descripció dels estats
        /// </summary>
        public void ObtenirDespcripcioEstats()
        {
            using (var conn = new SqlConnection(ConexioStr))
            {
                if (Nom != null)
                {
                    // The whole name Info_<Nom>_Info is bracket-quoted as one identifier, so the
                    // name must match the table exactly, including any spaces.
                    var cadenaConsulta = "SELECT * FROM " + NomTaula("Info_" + Nom + "_Info");
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Uses the same language fallback and the same first-row-wins rule as
                            // the state names.
                            var infoEstat = new InformacioDescripcioEstat {Id = (int) reader["Id"]};
                            if (reader[Idioma] != DBNull.Value)
                                infoEstat.Descripcio = (string) reader[Idioma];
                            else if (reader["en"] != DBNull.Value)
                                infoEstat.Descripcio = (string) reader["en"];

                            if (!InfosDescripcions.ContainsKey(infoEstat.Id))
                                InfosDescripcions.Add(infoEstat.Id, infoEstat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Identical to ObtenirDespcripcioEstats except that the table comes from nom. The guard
        /// still tests the Nom property, so a null Nom skips the load even when nom is given.
        /// </summary>
        public void ObtenirDespcripcioEstatsNew(string nom)
        {
            using (var conn = new SqlConnection(ConexioStr))
            {
                if (Nom != null)
                {
                    var cadenaConsulta = "SELECT * FROM " + NomTaula("Info_" + nom + "_Info");
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            var infoEstat = new InformacioDescripcioEstat {Id = (int) reader["Id"]};
                            if (reader[Idioma] != DBNull.Value)
                                infoEstat.Descripcio = (string) reader[Idioma];
                            else if (reader["en"] != DBNull.Value)
                                infoEstat.Descripcio = (string) reader["en"];

                            if (!InfosDescripcions.ContainsKey(infoEstat.Id))
                                InfosDescripcions.Add(infoEstat.Id, infoEstat);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Mètode que procedeix a obtenir la informació dels productes
        /// </summary>
        public void ObtenirInfoProductes()
        {
            // Rows are read newest Inici first. Only the first row per Id is kept, so the most
            // recent name of a product wins.
            if (Nom != null)
            {
                var cadenaConsulta = "SELECT * FROM " + NomTaula("Info_" + Nom + "_Productes") + " order by Inici desc";
                using (var conn = new SqlConnection(ConexioStr))
                {
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // The Id column may be int, smallint or text, and each is normalized
                            // to a string key. Any other type, or DBNull, yields "-", the same
                            // default as EstatMaquina.ProducteId, so all such rows collapse onto
                            // the first "-" entry.
                            var id = "-";
                            if (reader["Id"] is int)
                                id = ((int) reader["Id"]).ToString();
                            else if (reader["Id"] is short)
                                id = ((short) reader["Id"]).ToString();
                            else if (reader["Id"] is string) id = (string) reader["Id"];

                            var infoEstat = new InformacioProducte {Id = id};
                            // An empty name falls back to the Id string. The cast requires nom to
                            // be non-null text.
                            infoEstat.Nom = (string) reader["nom"];
                            if (infoEstat.Nom.Equals(""))
                                infoEstat.Nom = infoEstat.Id;

                            if (!InfosProductes.ContainsKey(infoEstat.Id))
                                InfosProductes.Add(infoEstat.Id, infoEstat);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Mètode que procedeix a obtenir la descripció de les alarmes
        /// </summary>
        public void ObtenirInfoAlarmes()
        {
            // Unlike the state loaders, the indexer assignment below overwrites, so for a
            // duplicate Id the last row read wins, and a repeated call refreshes the entries.
            if (Nom != null)
                using (var conn = new SqlConnection(ConexioStr))
                {
                    var cadenaConsulta = "SELECT * FROM " + NomTaula("Info_" + Nom + "_Alarmes");
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            var infoAlarma = new InformacioAlarma {Id = (int) reader["Id"]};
                            // The component label reads grup_<language>, then grup_en, the same
                            // fallback order as the alarm name below. Both columns must exist, or
                            // the indexer throws.
                            if (reader["grup_" + Idioma] != DBNull.Value)
                                infoAlarma.Component = (string) reader["grup_" + Idioma];
                            else if (reader["grup_en"] != DBNull.Value)
                                infoAlarma.Component = (string) reader["grup_en"];

                            if (reader[Idioma] != DBNull.Value)
                                infoAlarma.Nom = (string) reader[Idioma];
                            else if (reader["en"] != DBNull.Value)
                                infoAlarma.Nom = (string) reader["en"];

                            InfosAlarmes[infoAlarma.Id] = infoAlarma;
                        }
                    }
                }
        }

        /// <summary>
        /// Same as ObtenirInfoAlarmes but with the table named from nom. It is private and runs
        /// only through ObtenirInformacioGenericaNew.
        /// </summary>
        private void ObtenirInfoAlarmesMXP(string nom)
        {
            if (Nom != null)
                using (var conn = new SqlConnection(ConexioStr))
                {
                    var cadenaConsulta = "SELECT * FROM " + NomTaula("Info_" + nom + "_Alarmes");
                    using (var cmd = new SqlCommand(cadenaConsulta, conn))
                    {
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            var infoAlarma = new InformacioAlarma {Id = (int) reader["Id"]};
                            if (reader["grup_" + Idioma] != DBNull.Value)
                                infoAlarma.Component = (string) reader["grup_" + Idioma];
                            else if (reader["grup_en"] != DBNull.Value)
                                infoAlarma.Component = (string) reader["grup_en"];

                            if (reader[Idioma] != DBNull.Value)
                                infoAlarma.Nom = (string) reader[Idioma];
                            else if (reader["en"] != DBNull.Value)
                                infoAlarma.Nom = (string) reader["en"];

                            InfosAlarmes[infoAlarma.Id] = infoAlarma;
                        }
                    }
                }
        }

        /// <summary>
        ///     Mètode de la cadencia mitja d'uns estats; actualment sempre retorna 0
        /// </summary>
        public double CalcularCadenciaMitjanaPerCaixesHora(List<EstatMaquina> estats)
        {
            double acumulat = 0;
            var files = estats.Count;
            return acumulat;
        }

        /// <summary>
        ///     Mètode que procedeix a assignar els colors dels productes
        /// </summary>
        public void AssignarColorProducte(List<string> list)
        {
            // The colour index follows each product's position in list, not its id, so the same
            // product can get different colours from lists in a different order. The list must be
            // no longer than Constants.LlistaColorsProducte, because j indexes it without
            // wrapping. Ids not yet known are added with a placeholder name so later lookups
            // succeed, and a duplicate id takes the colour of its later position.
            var j = 0;
            foreach (var prd in list)
            {
                if (InfosProductes.ContainsKey(prd))
                    InfosProductes[prd].Color = Constants.LlistaColorsProducte[j];
                else
                    InfosProductes.Add(prd, new InformacioProducte
                    {
                        Id = prd, Nom = "producte no entrat", Color = Constants.LlistaColorsProducte[j]
                    });
                j++;
            }
        }

        /// <summary>
        ///     Metode que procedeix a obtenir la suma de temps de cada estat de la maquina
        /// </summary>
        public double ObtenirTempsEstatMaquina(List<EstatMaquina> llistaEstatMaquina)
        {
            // Returns the total seconds of the states that overlap working hours. Only time of day
            // is compared, so the window applies to every day alike and the dates are ignored.
            if (llistaEstatMaquina.Count() > 0)
            {
                var horariLaboral = ConfigurationController.ObtenirHorariLaboral();

                // A state is kept when it ends at or after the start of working hours and begins
                // at or before their end. With hours 06:00–22:00, a state from 05:30 to 06:20 is
                // kept and one from 22:10 to 22:40 is dropped.
                var listaEstatMaquinaFiltrada = llistaEstatMaquina
                    .Where(e => e.Final.TimeOfDay >= horariLaboral.Inici && e.Inici.TimeOfDay <= horariLaboral.Final)
                    .ToList();

                if (listaEstatMaquinaFiltrada.Count() > 0)
                {
                    // Only the first kept state is clipped at the start: 05:30–06:20 counts 20
                    // minutes instead of 50. This writes Duracio on the caller's object, so the
                    // list passed in is changed.
                    if (listaEstatMaquinaFiltrada.First().Inici.TimeOfDay < horariLaboral.Inici)
                        listaEstatMaquinaFiltrada.First().Duracio =
                            listaEstatMaquinaFiltrada.First().Final.TimeOfDay - horariLaboral.Inici;

                    // Likewise, only the last kept state is clipped at the end: 21:50–22:30 counts
                    // 10 minutes. States in between are summed with their stored Duracio, which is
                    // not recomputed from Inici and Final.
                    if (listaEstatMaquinaFiltrada.Last().Final.TimeOfDay > horariLaboral.Final)
                        listaEstatMaquinaFiltrada.Last().Duracio =
                            horariLaboral.Final - listaEstatMaquinaFiltrada.Last().Inici.TimeOfDay;

                    if (listaEstatMaquinaFiltrada.Count() < 1) return 0;

                    return listaEstatMaquinaFiltrada.Sum(e => e.Duracio.TotalSeconds);
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        ///     Mètode que verifica que l'interval solicitat per la consulta sigui correcte.
        /// </summary>
        public void ComprovarInterval()
        {
            // Needs ObtenirIntervalDB first. A DataMinima or DataMaxima still at MinValue means no
            // bound was loaded, and that side is not clamped. A start earlier than the first
            // stored record is moved up to it.
            if (DateTime.MinValue != DataMinima && Inici < DataMinima)
            {
                var data = DataMinima;
                // The string is written in the current culture's default format, and Inici
                // reparses it with DateTime.Parse, which also uses the current culture. The round
                // trip holds as long as the culture stays the same between the two.
                IniciStr = data.ToString();
            }

            if (DateTime.MinValue != DataMaxima && Final > DataMaxima)
            {
                var data = DataMaxima;
                FinalStr = data.ToString();
            }

            // After clamping, a span longer than seven days is replaced by the seven days ending
            // now. A 10-day request therefore loses its own dates entirely instead of being
            // shortened.
            if ((Final - Inici).TotalDays > 7)
            {
                var data = DateTime.Now;
                data = data.AddDays(-7);
                IniciStr = data.ToString();
                data = DateTime.Now;
                FinalStr = data.ToString();
            }
        }

        /// <summary>
        ///     Mètode que calcula la quantitat de productes totals
        ///     Aquesta dada es important pel seu calcul ja que si utilitzem DistinctY(pkCaixa) també tindrem les caixes que han
        ///     estat descartades o dolentes
        ///     i això no és la funcionalitat que es vol obtenir, a més, d'aquesta manera també ens protegim d'aquells estats om
        ///     que no es modifica el valor
        ///     de ProductesTotals.
        /// </summary>
        public int CalcularProductesTotals(int ProductesEntratsAnt, int ProductesActuals, ref bool inicialitzat,
            ref int ProdTotalsInici)
        {
            // Turns a cumulative counter, sampled row by row, into a running total that survives
            // counter resets. The caller keeps inicialitzat and ProdTotalsInici between calls and
            // passes the previous result back as ProductesEntratsAnt. Until a positive reading
            // arrives, 0 is returned; the first positive reading only sets the baseline.
            if (!inicialitzat)
            {
                if (ProductesActuals > 0)
                {
                    inicialitzat = true;
                    ProdTotalsInici = ProductesActuals;
                }

                return 0;
            }

            // The usual case adds the increase since the baseline. With baseline 100 and total 0,
            // a reading of 130 gives 0+(130-100)=30 and baseline 130; a following reading of 150
            // gives 30+20=50.
            if (ProductesEntratsAnt <= ProductesActuals || ProdTotalsInici <= ProductesActuals)
            {
                var prodEntrats = ProductesEntratsAnt + (ProductesActuals - ProdTotalsInici);
                ProdTotalsInici = ProductesActuals;
                // The result goes negative when the counter has fallen below the baseline but is
                // still at least the running total; the reading is then added whole. With total 5,
                // baseline 100 and reading 10, the sum is 5+(10-100)=-85, so 15 is returned and
                // the baseline becomes 10.
                if (prodEntrats < 0)
                    return ProductesEntratsAnt + ProductesActuals;
                return prodEntrats;
            }

            // Reached only when the reading is below both the running total and the baseline. The
            // counter is taken to have restarted and the whole reading is added: total 50,
            // baseline 150 and reading 20 give 70, with baseline 20.
            if (ProductesActuals > 0)
            {
                ProdTotalsInici = ProductesActuals;
                return ProductesEntratsAnt + ProductesActuals;
            }

            // A zero reading returns the total unchanged and keeps the old baseline. A negative
            // reading returns 0.
            if (ProductesActuals == 0)
                return ProductesEntratsAnt;
            return 0;
        }

        /// <summary>
        /// Same body as CalcularProductesTotals; see the traces there. Each counter needs its own
        /// inicialitzat and ProdTotalsInici pair, because sharing them would mix the baselines of
        /// different counters.
        /// </summary>
        public int CalcularProductesTotalsLinia(int ProductesEntratsAnt, int ProductesActuals, ref bool inicialitzat,
            ref int ProdTotalsInici)
        {
            if (!inicialitzat)
            {
                if (ProductesActuals > 0)
                {
                    inicialitzat = true;
                    ProdTotalsInici = ProductesActuals;
                }

                return 0;
            }

            if (ProductesEntratsAnt <= ProductesActuals || ProdTotalsInici <= ProductesActuals)
            {
                var prodEntrats = ProductesEntratsAnt + (ProductesActuals - ProdTotalsInici);
                ProdTotalsInici = ProductesActuals;
                if (prodEntrats < 0)
                    return ProductesEntratsAnt + ProductesActuals;
                return prodEntrats;
            }

            if (ProductesActuals > 0)
            {
                ProdTotalsInici = ProductesActuals;
                return ProductesEntratsAnt + ProductesActuals;
            }

            if (ProductesActuals == 0)
                return ProductesEntratsAnt;
            return 0;
        }

        /// <summary>
        /// Same body as CalcularProductesTotals. Its ref state must be kept separate from the state
        /// of the other counters handled by the sibling methods.
        /// </summary>
        public int CalcularProductesTotalsRebuigLinia(int ProductesEntratsAnt, int ProductesActuals, ref bool inicialitzat,
            ref int ProdTotalsInici)
        {
            if (!inicialitzat)
            {
                if (ProductesActuals > 0)
                {
                    inicialitzat = true;
                    ProdTotalsInici = ProductesActuals;
                }

                return 0;
            }

            if (ProductesEntratsAnt <= ProductesActuals || ProdTotalsInici <= ProductesActuals)
            {
                var prodEntrats = ProductesEntratsAnt + (ProductesActuals - ProdTotalsInici);
                ProdTotalsInici = ProductesActuals;
                if (prodEntrats < 0)
                    return ProductesEntratsAnt + ProductesActuals;
                return prodEntrats;
            }

            if (ProductesActuals > 0)
            {
                ProdTotalsInici = ProductesActuals;
                return ProductesEntratsAnt + ProductesActuals;
            }

            if (ProductesActuals == 0)
                return ProductesEntratsAnt;
            return 0;
        }

        /// <summary>
        /// Same body as CalcularProductesTotals, including the reset handling, for a reject counter
        /// with its own ref state.
        /// </summary>
        public int CalcularProductesTotalsRebuig(int ProductesEntratsAnt, int ProductesActuals, ref bool inicialitzat,
            ref int ProdTotalsInici)
        {
            if (!inicialitzat)
            {
                if (ProductesActuals > 0)
                {
                    inicialitzat = true;
                    ProdTotalsInici = ProductesActuals;
                }

                return 0;
            }

            if (ProductesEntratsAnt <= ProductesActuals || ProdTotalsInici <= ProductesActuals)
            {
                var prodEntrats = ProductesEntratsAnt + (ProductesActuals - ProdTotalsInici);
                ProdTotalsInici = ProductesActuals;
                if (prodEntrats < 0)
                    return ProductesEntratsAnt + ProductesActuals;
                return prodEntrats;
            }

            if (ProductesActuals > 0)
            {
                ProdTotalsInici = ProductesActuals;
                return ProductesEntratsAnt + ProductesActuals;
            }

            if (ProductesActuals == 0)
                return ProductesEntratsAnt;
            return 0;
        }

        /// <summary>
        /// Adds the increase of a cumulative counter to CaixesTotals, a running total the caller
        /// passes in and stores back. Here inicialitzar is true while still waiting for the first
        /// positive reading, the opposite sense of the flag in the methods above. The call that
        /// sets the baseline returns 0, not CaixesTotals.
        /// </summary>
        public int CorrectorComptadors(ref bool inicialitzar, ref int valorAnterior, int CaixesTotalsActual, int CaixesTotals)
        {
            var retorn = 0;
            if (inicialitzar)
            {
                if (CaixesTotalsActual>0)
                {
                    inicialitzar = false;
                    valorAnterior = CaixesTotalsActual;
                }
            }
            else if (CaixesTotalsActual < 1)
            {
                // A reading below 1 is treated as a reset: the baseline drops to that reading and
                // the total is returned unchanged, so the next positive reading is counted in
                // full.
                valorAnterior = CaixesTotalsActual;
                retorn = CaixesTotals;
            }
            else if (valorAnterior == CaixesTotalsActual)
            {
                retorn = CaixesTotals;
            }
            else
            {
                // With baseline 40, total 12 and reading 55, the result is 55-40+12=27 and the
                // baseline becomes 55. A reading that falls but stays positive, such as 30 after
                // 55, gives 30-55+27=2.
                retorn = CaixesTotalsActual - valorAnterior + CaixesTotals;
                valorAnterior = CaixesTotalsActual;
            }

            return retorn;
        }

        /// <summary>
        ///     Mètode que calcula les dades generals d'una màquina
        /// </summary>
        public void CalcularDadesGenerals(List<EstatMaquina> llistaEstats, List<EstadistiquesEstat> llistaEstatsFrequents,
            double produccioTotal, List<Cadencia> llistaCadencies = null)
        {
            // Fills DadesGeneriques from data already loaded: product counts from the states, then
            // the mean cadence, then the running time. The cadence path depends on
            // ColumnesCadencia, which only ObtenirLlistaCadencia fills. A column named exactly
            // CadenciaInst switches to the database average; otherwise the in-memory list is used.
            ObtenirNumeroProductesFabricats(llistaEstats);
            if (ColumnesCadencia.Contains("CadenciaInst"))
                ObtenirCadenciaMitja();
            else
                ObtenirCadenciaMitja(llistaEstatsFrequents, produccioTotal, llistaCadencies);

            ObtenirTempsTotalFuncionament(llistaEstatsFrequents);
        }

        private void ObtenirNumeroProductesFabricats(List<EstatMaquina> llistaEstats)
        {
            // Products already in ProductesFabricats are skipped, so a second call with other
            // states does not update their quantities. A new product's quantity is the sum of
            // ProductesFabricatsEstat over its states, and its name comes from its first state. A
            // state whose ProducteId was set to null makes ContainsKey throw.
            foreach (var producte in llistaEstats.GroupBy(e => e.ProducteId).ToList())
            {
                if (!DadesGeneriques.ProductesFabricats.ContainsKey(producte.Key))
                    DadesGeneriques.ProductesFabricats.Add(
                        producte.Key,
                        new InformacioProducte
                        {
                            Quantitat = llistaEstats
                                .Where(e => e.ProducteId == producte.Key)
                                .Sum(j => j.ProductesFabricatsEstat),
                            Nom = llistaEstats.Where(e => e.ProducteId == producte.Key).FirstOrDefault().Producte
                        });
            }
        }

        private void ObtenirCadenciaMitja(List<EstadistiquesEstat> llistaEstatsFrequents, double produccioTotal, List<Cadencia> llistaCadencies)
        {
            // Computes mean units per minute of active time: the sum of all values divided by the
            // minutes of the intervals with a non-zero value. Intervals of 10 min at 12, 5 min at
            // 0 and 5 min at 8 give 20/15 = 1.33.
            if (llistaCadencies != null && llistaCadencies.Count() > 0)
            {
                var teCadencia = llistaCadencies.Where(x => !x.Valor.Equals(0)).Sum(x => x.Duracio.TotalMinutes);
                var produccioMitja = llistaCadencies.Sum(x => x.Valor);
                if (!teCadencia.Equals(0))
                {
                    DadesGeneriques.CadenciaMitja = Math.Round(produccioMitja / teCadencia, 2).ToString();
                    DadesGeneriques.CadenciaMitjaDouble = Math.Round(produccioMitja / teCadencia, 2);
                }
                else
                {
                    DadesGeneriques.CadenciaMitja = "0";
                    DadesGeneriques.CadenciaMitjaDouble = 0;
                }
            }

            // The suffix is appended even when llistaCadencies is null or empty. CadenciaMitja is
            // then not set here and becomes its earlier text plus "/min", which is just "/min" on
            // a fresh instance, while CadenciaMitjaDouble keeps its earlier value.
            DadesGeneriques.CadenciaMitja += "/min";
        }

        private void ObtenirCadenciaMitja()
        {
            // Averages the CadenciaMitja column of <Nom>_Cadencies over the same inclusive window
            // as ObtenirLlistaCadencia. The result is rounded to whole units and gets no "/min"
            // suffix. AVG over no rows is NULL, which leaves 0. The cast requires a float column.
            var cadenaConsulta = "SELECT AVG(CadenciaMitja) AS CadenciaMitja from " + NomTaula(Nom + "_Cadencies") +
                                 " WHERE Inici >= Convert(datetime, '" +
                                 Inici.ToString("yyyy-MM-dd HH:mm:ss") +
                                 "', 120) AND Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") +
                                 "', 120)";
            double cadenciaMitja = 0;
            using (var conn = new SqlConnection(ConexioStr))
            {
                using (var cmd = new SqlCommand(cadenaConsulta, conn))
                {
                    conn.Open();
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                        if (reader["CadenciaMitja"] != DBNull.Value)
                            cadenciaMitja = (double) reader["CadenciaMitja"];
                }
            }

            DadesGeneriques.CadenciaMitja = Math.Round(cadenciaMitja, 0).ToString();
            DadesGeneriques.CadenciaMitjaDouble = Math.Round(cadenciaMitja, 0);
        }

        private void ObtenirTempsTotalFuncionament(List<EstadistiquesEstat> llistaEstatsFrequents)
        {
            // Uses the statistics entry with EstatId 4 and formats its time with whole days folded
            // into hours, so 1 day 02:05:09 becomes "26h 5min 9s". With no such entry, or no
            // statistics at all, the text is "0".
            if (llistaEstatsFrequents.Count() > 0)
            {
                if (llistaEstatsFrequents.Any(e => e.EstatId == 4))
                {
                    var duracio = llistaEstatsFrequents.Find(e => e.EstatId == 4).Duracio;
                    DadesGeneriques.TempsTotalFuncionament = duracio.Days * 24 + duracio.Hours + "h " +
                                                             duracio.Minutes +
                                                             "min " + duracio.Seconds + "s";
                    return;
                }

                DadesGeneriques.TempsTotalFuncionament = "0";
            }
            else
            {
                DadesGeneriques.TempsTotalFuncionament = "0";
            }
        }
        
        /// <summary>
        /// Loads the translated name and the camera list from the configuration tables, then builds
        /// the two video-player links. The line description comes from the session as JSON; without
        /// it the name is not translated and no cameras are read.
        /// </summary>
        public void ObtenirPropietatsMaquina()
        {
            var cadena = "";
            var cameres = "";
            var jsonLinia = sessio.GetJsonLinia();
            var idioma = Sessio.getLanguageCurrentUser();

            List<LiniaProduccio> lineaproduccion = new List<LiniaProduccio>();

            if (jsonLinia != null)
            {
                lineaproduccion = JsonConvert.DeserializeObject<List<LiniaProduccio>>(jsonLinia);

                // A machine listed in the first production line with the same Nom and IdMaquina is
                // read from CFG_Maquines by name and id. Anything else is read from
                // CFG_SubMaquines by id alone. Only element 0 of the list is checked, so the JSON
                // must hold at least one line.
                if (lineaproduccion[0].listMaquines.Any(m => m.Nom == Nom && m.IdMaquina == IdMaquina))
                {
                    cadena = "SELECT * FROM CFG_Maquines WHERE Nom=@Nom AND Id=@Id";
                }
                else
                {
                    cadena = "SELECT * FROM CFG_SubMaquines WHERE Id=@Id";
                }

                using (var conn = new SqlConnection(ConexioStr))
                {
                    using (var cmd = new SqlCommand(cadena, conn))
                    {
                        cmd.Parameters.AddWithValue("@Nom", (object) Nom ?? string.Empty);
                        cmd.Parameters.AddWithValue("@Id", IdMaquina);
                        conn.Open();
                        var reader = cmd.ExecuteReader();
                        // Only the first matching row is used. NomTraduit falls back from the
                        // language column to en and then to Nom, and a missing row also leaves it
                        // as Nom.
                        if (reader.Read())
                        {
                            if (reader["Cameres"] != DBNull.Value)
                            {
                                cameres = (string) reader["Cameres"];
                                // Cameras are stored as one semicolon-separated string, so "a;b"
                                // gives the list ["a","b"]. The raw string is also passed
                                // unchanged into the links below.
                                Cameres = cameres.Split(';').ToList();
                            }

                            if (reader[idioma] != DBNull.Value)
                                NomTraduit = (string)reader[idioma];
                            else if (reader["en"] != DBNull.Value)
                                NomTraduit = (string)reader["en"];
                            else
                                NomTraduit = Nom;
                        }
                        else
                        {
                            NomTraduit = Nom;
                        }

                        reader.Close();
                    }
                }
            }
            else
            {
                NomTraduit = Nom;
            }

            // Both links are built even when no configuration was read, and the camera part is
            // then empty. Each link ends at the data parameter, ready for a value to be appended.
            EnllacAxxonBase = "http://" + sessio.GetIpAxxonLinia() + "/player.html?mode=archive&cam=" + cameres + "&data=";
            EnllacAxxonBaseLive = "http://" + sessio.GetIpAxxonLinia() + "/player.html?mode=live&cam=" + cameres + "&data=";
        }

        /// <summary>
        ///     Mètode que estableix la connexió i l'idioma de la màquina i desa l'idioma a l'usuari
        /// </summary>
        public void EstablirParametres(string connexio, string idioma)
        {
            // A null connection changes nothing, not even the language. Otherwise the connection
            // is stored on this instance and in the session, the language is saved to the user
            // table, and it becomes the UI culture.
            if (connexio != null) ConexioStr = connexio;
            if (connexio != null) sessio.SetConnexio(connexio);

            if (connexio != null)
            {
                Idioma = idioma;
                using (var conn = new SqlConnection(Constants.CONNECTION_USUARIS))
                {
                    // The language is written to the AspNetUsers rows matched by the fixed pattern
                    // in the WHERE clause, not to a user taken from the session.
                    var cadena = "UPDATE AspNetUsers SET Language=@Language WHERE Email LIKE 'iot@company.example' ";
                    using (var cmd = new SqlCommand(cadena, conn))
                    {
                        conn.Open();
                        cmd.Parameters.AddWithValue("@Language", idioma);
                        cmd.ExecuteNonQuery();
                    }
                }

                // DefaultThreadCurrentUICulture applies to threads started afterwards, and
                // CurrentUICulture changes the current thread. An unknown language code makes the
                // CultureInfo constructor throw CultureNotFoundException, after the database
                // update has already run.
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(idioma);
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
            }
        }

        /// <summary>
        /// One machine-state interval. ObtenirTempsEstatMaquina sums its Duracio and may overwrite
        /// it, and ObtenirNumeroProductesFabricats groups these by ProducteId and sums
        /// ProductesFabricatsEstat.
        /// </summary>
        public class EstatMaquina
        {
            [Key]
            public DateTime Inici { get; set; }

            /// <summary>
            /// Duracio is stored rather than computed from Inici and Final, so the two can disagree
            /// after ObtenirTempsEstatMaquina clips an entry.
            /// </summary>
            public TimeSpan Duracio { get; set; }

            public DateTime Final { get; set; }

            public string Estat { get; set; }

            public string Color { get; set; }

            public int EstatId { get; set; }

            public string Info { get; set; }

            public int InfoId { get; set; }

            public string Alarma { get; set; }

            public string Warning { get; set; }

            public int AlarmaId { get; set; }

            public int WarningId { get; set; }

            public string ColorAlarma { get; set; }

            public string ColorWarning { get; set; }

            public string InfoAlarma { get; set; }

            public string InfoWarning { get; set; }

            public string Producte { get; set; }

            public string ProducteId { get; set; }

            public string ColorProducte { get; set; }

            public double Cadencia { get; set; }

            public string EnllacVideo { get; set; }

            public int ProductesFabricatsEstat { get; set; }

            public int PaletsFabricatsEstat { get; set; }

            public int ProductesRebuigEstat { get; set; }

            public bool Visible { get; set; }

            public EstatMaquina()
            {
                // Starts as "-", the same placeholder ObtenirInfoProductes uses for unreadable
                // ids, so states without a product group under "-" instead of a null key, which
                // Dictionary rejects.
                ProducteId = "-";
            }
        }

        public class EstatProducte
        {
            public DateTime Inici { get; set; }

            /// <summary>
            /// This product id is an int, unlike the string ids used as InfosProductes keys, so it
            /// must be converted before such a lookup.
            /// </summary>
            public int ProducteId { get; set; }
        }

        public class Alarma
        {
            public DateTime Inici { get; set; }

            public TimeSpan Duracio { get; set; }

            public DateTime Final { get; set; }

            public string EnllacVideo { get; set; }

            public string Descripcio { get; set; }

            public int AlarmaId { get; set; }

            public string Producte { get; set; }

            public string ProducteId { get; set; }

            public int MagatzemFRM { get; set; }

            public bool Avis { get; set; }

            public bool Visible { get; set; }

            public string Color { get; set; }
        }

        public class Producte
        {
            public DateTime Inici { get; set; }

            public TimeSpan Duracio { get; set; }

            public DateTime Final { get; set; }

            public string EnllacVideo { get; set; }

            public string Descripcio { get; set; }

            public string NomMaquina { get; set; }

            public string NomMaquina2 { get; set; }

            public string ProducteId { get; set; }

            public double Cadencia { get; set; }

            public int CaixesTotals { get; set; }

            public int PaletsTotals { get; set; }

            public int AlarmaId { get; set; }

            public int nAlarmes { get; set; }
        }

        public class Warning
        {
            public DateTime Inici { get; set; }

            public TimeSpan Duracio { get; set; }

            public DateTime Final { get; set; }

            public int WarningId { get; set; }

            public string Descripcio { get; set; }

            public string EnllacVideo { get; set; }

            public string Producte { get; set; }

            public string ProducteId { get; set; }

            public int MagatzemFRM { get; set; }

            public bool Avis { get; set; }

            public bool Visible { get; set; }

            public string Color { get; set; }
        }

        /// <summary>
        /// One cadence interval. ObtenirLlistaCadencia chains these so that each Final is the next
        /// Inici.
        /// </summary>
        public class Cadencia
        {
            [Key]
            public DateTime Inici { get; set; }

            public DateTime Final { get; set; }

            /// <summary>
            /// Computed on every read, so it is meaningful only once Final is set. A Final left at
            /// its default MinValue gives a large negative span.
            /// </summary>
            public TimeSpan Duracio => Final - Inici;

            public double Valor { get; set; }
        }

        public class Parada
        {
            public DateTime Inici { get; set; }

            public TimeSpan Duracio { get; set; }

            public DateTime Final { get; set; }

            public string EnllacVideo { get; set; }

            public string Descripcio { get; set; }

            public int ParadaId { get; set; }

            public string Producte { get; set; }

            public string ProducteId { get; set; }

            public int MagatzemFRM { get; set; }

            public bool Avis { get; set; }

            public bool Visible { get; set; }

            public string Color { get; set; }
        }

        /// <summary>
        /// Time totals per state. ObtenirTempsTotalFuncionament reads Duracio from the first entry
        /// with EstatId 4.
        /// </summary>
        public class EstadistiquesEstat
        {
            [Key]
            public int EstatId { get; set; }

            public string Estat { get; set; }

            public TimeSpan Duracio { get; set; }

            public double Percentatge { get; set; }

            public string Color { get; set; }
        }

        public class EstadistiquesAlarma
        {
            [Key]
            public int AlarmaId { get; set; }

            public string Estat { get; set; }

            public string Descripcio { get; set; }

            public int Quantitat { get; set; }

            public double Percentatge { get; set; }

            public string Color { get; set; }
        }

        public class EstadistiquesParada
        {
            [Key]
            public int ParadaId { get; set; }

            public string Estat { get; set; }

            public string Descripcio { get; set; }

            public int Quantitat { get; set; }

            public double Percentatge { get; set; }

            public string Color { get; set; }

            public TimeSpan Duracio { get; set; }

            public double PercentatgeDuracio { get; set; }
        }

        public class EstadistiquesProducte
        {
            [Key]
            public string ProducteId { get; set; }

            public string Descripcio { get; set; }

            public int Quantitat { get; set; }

            public double Percentatge { get; set; }

            public string Color { get; set; }

            public int Alarmes { get; set; }

            public double Cadencia { get; set; }

            public int CaixesTotals { get; set; }

            public int PaletsTotals { get; set; }

            public string maquina { get; set; }

            public TimeSpan Duracio { get; set; }
        }

        public class EstadistiquesWarning
        {
            [Key]
            public int WarningId { get; set; }

            public string Estat { get; set; }

            public string Descripcio { get; set; }

            public int Quantitat { get; set; }

            public double Percentatge { get; set; }

            public string Color { get; set; }
        }

        public class InformacioEstat
        {
            public int Id { get; set; }

            public string Nom { get; set; }

            public string Color { get; set; }
        }

        /// <summary>
        /// Serves both as a catalogue entry in InfosProductes (Id, Nom, Color) and as a per-product
        /// tally in DadesGenerals.ProductesFabricats, where only Quantitat and Nom are set.
        /// </summary>
        public class InformacioProducte
        {
            public string Id { get; set; }

            public string Nom { get; set; }

            public string Color { get; set; }

            public int Quantitat { get; set; }
        }

        public class InformacioDescripcioEstat
        {
            public int Id { get; set; }

            public string Descripcio { get; set; }
        }

        public class CaixaTotalPayload
        {
            public DateTime dataFinal { get; set; }

            public int caixesTotals { get; set; }

            public double cadencia { get; set; }

            public int id { get; set; }

            public int total { get; set; }

            public string nom { get; set; }

            public TimeSpan Duracio { get; set; }
        }

        public class InformacioAlarma
        {
            public int Id { get; set; }

            public string Nom { get; set; }

            public string Component { get; set; }

            public bool Avis { get; set; }
        }

        public class InformacioWarning
        {
            public int Id { get; set; }

            public string Nom { get; set; }

            public string Component { get; set; }

            public bool Avis { get; set; }
        }

        /// <summary>
        /// CadenciaMitja holds display text and CadenciaMitjaDouble the number. The two
        /// ObtenirCadenciaMitja overloads differ in rounding (2 decimals against 0) and in whether
        /// "/min" is appended. The per-hour fields are not set by any method in this class.
        /// </summary>
        public class DadesGenerals
        {
            public double CadenciaMitjaDouble { get; set; }

            public string CadenciaMitja { get; set; }

            public double CadenciaMitjaPerHoraDouble { get; set; }

            public string CadenciaMitjaPerHora { get; set; }

            public Dictionary<string, InformacioProducte> ProductesFabricats { get; set; }

            public string TempsTotalFuncionament { get; set; }
        }
    }
}
