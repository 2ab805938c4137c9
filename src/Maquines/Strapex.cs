/*
 * Builds a report for one machine from the state rows stored in a database table named after the
 * machine. ObtenirInfoMaquina loads the rows for the Inici–Final window, optionally limited to one
 * shift. It turns the cumulative box and reject counters into per-state increments, then derives
 * alarms, hourly reject totals, the most frequent states and alarms, stop-flag durations, charts,
 * OEE inputs and JSON strings. GenerarPDF and GenerarPDFAPI lay out one PDF from those derived
 * lists, so ObtenirInfoMaquina must have run first and left at least one state. ObtenirStrapex and
 * ObtenirInformacioUltimes24Hores create a fresh instance and drive that load.
 */
using IoT_Web.Charts;
using IoT_Web.Maquines;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using static IoT_Web.Maquines.Maquina;
using IoT_Web.Controllers.Settings;
using System.Drawing;
using static IoT_Web.Models.HomeModel;
using IoT_Web.OEE;
using System.Security.Policy;

namespace IoT_Web.Maquines
{
    /// <summary>
    /// Machine report built on Maquina. Most inputs and outputs (Inici, Final, the Infos* lookups,
    /// Cadencies, OEE results, JSON strings) are base-class members shared by the steps below.
    /// </summary>
    public class Strapex : Maquina
    {
        /// <summary>
        /// One database row per state interval. CaixesTotals and RebuigTotals hold counters rebased
        /// so the window starts at 0. Each of the four stop flags stays false when its column is
        /// null.
        /// </summary>
        public class EstatStrapex : EstatMaquina
        {
            public int CaixesTotals { get; set; }
            public int RebuigTotals { get; set; }
            public int RebuigId { get; set; }
            public int WarningId { get; set; }
            public bool Strappex_Error { get; set; }
            public bool Labeller_App_Error { get; set; }
            public bool PopUpPDB_active { get; set; }
            public bool Transport_Error { get; set; }

        }
        /// <summary>
        /// Total time spent with each stop flag set. A state with several flags set counts toward
        /// each of them.
        /// </summary>
        public class EstadistiquesParades
        {
            public TimeSpan Strappex_Error { get; set; }
            public TimeSpan Labeller_App_Error { get; set; }
            public TimeSpan PopUpPDB_active { get; set; }
            public TimeSpan Transport_Error { get; set; }

        }
        /// <summary>
        /// Filled in query order, so by ascending Inici. Later steps call First, Last, Max and Min
        /// on this list, so they run only when it has items.
        /// </summary>
        public List<EstatStrapex> Estats { get; set; }
        public List<Alarma> Alarmes { get; set; }
        public List<EstadistiquesEstat> EstatsFrequents { get; set; }
        public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
        /// <summary>
        /// Chart of the hourly cadence, built from CadenciesPerHora once that list is filled.
        /// </summary>
        public ConjuntProductesTotalsStrapexCharts ChartCadencies { get; set; }
        /// <summary>
        /// Chart of the hourly reject totals, built from RebuigPerHora.
        /// </summary>
        public ConjuntProductesTotalsStrapexCharts ChartRebuigTotal { get; set; }
        public EstadistiquesParades EstatsParades { get; set; }
        /// <summary>
        /// One bucket per calendar hour that has states, filled by ObtenirRebuigPerHora.
        /// </summary>
        public List<Cadencia> RebuigPerHora { get; set; }

        /// <summary>
        /// Every collection starts empty rather than null, so serializers and PDF code that read an
        /// unloaded instance get empty lists.
        /// </summary>
        public Strapex()
        {
            Estats = new List<EstatStrapex>();
            Alarmes = new List<Alarma>();
            EstatsFrequents = new List<EstadistiquesEstat>();
            AlarmesFrequents = new List<EstadistiquesAlarma>();
            ChartCadencies = new ConjuntProductesTotalsStrapexCharts();
            ChartRebuigTotal = new ConjuntProductesTotalsStrapexCharts();
            EstatsParades = new EstadistiquesParades();
            RebuigPerHora = new List<Cadencia>();
        }

        /// <summary>
        /// Guardem les dades de l'estat de la màquina en una llista de EstatStrapex
        /// Guardem les dades de les alarmes que s'han generat en la màquina en una llista de Alarma
        /// </summary>
        /// <param name="torn">Torn per filtrar la consulta a la base de dades (0 sense filtre de torn)</param>
        public void ObtenirInfoMaquina(int torn)
        {
            // These base-class loaders run before the state query because the row loader reads
            // InfosEstats, InfosDescripcions and InfosProductes for every row. The later steps
            // read InfosAlarmes and CapacitatProductiva, so those values must also be in place.
            ObtenirInformacioGenerica();
            ObtenirInfoAlarmes();
            ObtenirCapacitatProductiva();
            ObtenirInfoProductes();
            ObtenirPropietatsMaquina();
            ObtenirPropietatsMaquina();
            // CrearQuery fills this list while building the SQL text. The text and its parameters
            // are then passed together to the loader.
            List<SqlParameter> parametres = new List<SqlParameter>();
            ObtenirLlistaEstatsBD(CrearQuery(torn, parametres), parametres);

            // Every derived step uses First, Last or Max on Estats, and these throw on an empty
            // list. With no rows, the charts and JSON strings keep the values set by the
            // constructor or the base class.
            if (Estats.Count > 0)
            {
                // Clipping runs first so the durations used by the alarm, cadence, frequency, stop
                // and OEE steps all fall inside the window.
                CorregirEstatsTallats();
                ObtenirColorProductes();
                ObtenirAlarmes();
                ObtenirLlistaCadencia();
                ObtenirCadenciaPerHora();
                ObtenirRebuigPerHora();
                ObtenirEstatsFrequents();
                ObtenirAlarmesFrequents();
                CalcularEstadistiquesParades();
                // The chart constructors run after CadenciesPerHora and RebuigPerHora are filled,
                // because they take those lists as input.
                ChartCadencies = new ConjuntProductesTotalsStrapexCharts(CadenciesPerHora, Inici, Final, NomTraduit);
                ChartRebuigTotal = new ConjuntProductesTotalsStrapexCharts(RebuigPerHora, Inici, Final, NomTraduit);
                // The window's total box count comes from the last state's rebased counter, which
                // is 0 for the first row and grows from there.
                CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x), Estats.Last().CaixesTotals, Cadencies.ConvertAll(x => x));
                ObtenirOEE();
                // Serialization runs last so the JSON reflects the clipped durations, colours and
                // rebased counters.
                EstatsJson = JsonConvert.SerializeObject(Estats);
                AlarmesJson = JsonConvert.SerializeObject(Alarmes);
                CadenciesJson = JsonConvert.SerializeObject(Cadencies);
                CadenciesPerHoraJson = JsonConvert.SerializeObject(CadenciesPerHora);
            }

        }
        /// <summary>
        /// Groups the states by calendar date, then by the hour of Inici, and sums each group's
        /// reject increments. A bucket starts at the Inici of its first state, not at the top of
        /// the hour, and ends where the next bucket starts. Example: states at 10:05 with 2
        /// rejects, 10:40 with 1 and 11:10 with 0 give {10:05, 3, ending 11:10} and {11:10, 0,
        /// ending Final}.
        /// </summary>
        private void ObtenirRebuigPerHora()
        {
            var agrupacioMaquinaPerDia = Estats.GroupBy(x => x.Inici.Date);
            foreach (var dia in agrupacioMaquinaPerDia)
            {
                var agrupacioMaquinaPerDiaHora = dia.GroupBy(x => x.Inici.Hour);
                foreach (var hora in agrupacioMaquinaPerDiaHora)
                {
                    Cadencia rebuigPerHora = (new Cadencia()
                    { Inici = hora.FirstOrDefault().Inici, Valor = hora.Sum(x => x.ProductesRebuigEstat) });

                    // Closes the previous bucket at this bucket's start, so the buckets form a
                    // continuous sequence with no gaps.
                    if (RebuigPerHora.Count() > 0)
                        RebuigPerHora.LastOrDefault().Final = rebuigPerHora.Inici;

                    RebuigPerHora.Add(rebuigPerHora);
                }
            }

            // The last bucket ends at the window's Final. With no states, a single zero bucket
            // stamped with the current time is added so the chart still has a point.
            if (RebuigPerHora.Count() > 0)
                RebuigPerHora.Last().Final = Final;
            else
                RebuigPerHora.Add(new Cadencia() { Inici = DateTime.Now, Final = DateTime.Now, Valor = 0 });
        }

        /// <summary>
        /// Calcular el total de temps que han durat els diferents estat de parada
        /// </summary>
        private void CalcularEstadistiquesParades()
        {
            // Durations are summed as Ticks so the totals stay exact. Example: two Transport_Error
            // states of 90 s and 30 s give a Transport_Error total of 2 min.
            EstatsParades.Labeller_App_Error = new TimeSpan(Estats.Where(e => e.Labeller_App_Error == true).Sum(x => x.Duracio.Ticks));
            EstatsParades.Transport_Error = new TimeSpan(Estats.Where(e => e.Transport_Error == true).Sum(x => x.Duracio.Ticks));
            EstatsParades.Strappex_Error = new TimeSpan(Estats.Where(e => e.Strappex_Error == true).Sum(x => x.Duracio.Ticks));
            EstatsParades.PopUpPDB_active = new TimeSpan(Estats.Where(e => e.PopUpPDB_active == true).Sum(x => x.Duracio.Ticks));
        }

        /// <summary>
        /// Runs two independent calculations on different input data. _calculOEE is reassigned for
        /// the second one, so the first result is copied into OeeGeneral before that happens.
        /// </summary>
        public void ObtenirOEE()
        {
            _calculOEE = new CalculOEE(ObtenirDadesOEE());
            _calculOEE.CalcularOEE();
            OeeGeneral = _calculOEE.Resultats;

            _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
            _calculOEE.CalcularOEEIntern();
            OeeIntern = _calculOEE.Resultats;
        }

        /// <summary>
        /// The available time is the summed seconds of states with EstatId 3, 4, 5 or 6.
        /// TempsExecute sums the minutes of EstatId 4 states. Produced units are the highest
        /// rebased box counter, and rejected units are passed as 0.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEE()
        {
            DadesCalculOEE dadesCalculOEE = new DadesCalculOEE();
            dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds;
            dadesCalculOEE.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dadesCalculOEE.NAlarmes = Alarmes.Count();
            dadesCalculOEE.ProductesTotals = Estats.Max(e => e.CaixesTotals);
            dadesCalculOEE.ProductesRebutjats = 0;
            dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;
            return dadesCalculOEE;
        }

        /// <summary>
        /// The available time is the whole window minus the seconds spent in EstatId 6. Example: an
        /// 8 h window is 28800 s; with 1800 s in state 6 the available time is 27000 s. The other
        /// inputs match ObtenirDadesOEE.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEEIntern()
        {
            DadesCalculOEE dadesCalculOEE = new DadesCalculOEE();
            dadesCalculOEE.DuracioTotal = (Final - Inici).TotalSeconds;
            dadesCalculOEE.TempsDisponible = dadesCalculOEE.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dadesCalculOEE.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dadesCalculOEE.NAlarmes = Alarmes.Count();
            dadesCalculOEE.ProductesTotals = Estats.Max(e => e.CaixesTotals);
            dadesCalculOEE.ProductesRebutjats = 0;
            dadesCalculOEE.CapaitatProductiva = CapacitatProductiva;
            return dadesCalculOEE;
        }

        /// <summary>
        /// Guardem el color del producte a la classe de l'estat
        /// </summary>
        private void ObtenirColorProductes()
        {
            // AssignarColorProducte receives each distinct ProducteId once. The loop then reads
            // InfosProductes by indexer, which throws if any state's id has no entry, so each id
            // passed must end up in that dictionary.
            AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
            foreach (EstatStrapex estat in Estats)
            {
                estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
            }
        }
        /// <summary>
        /// The window bounds are sent as "yyyy-MM-dd HH:mm:ss" strings and turned back into
        /// datetime in SQL with style 120. The date filter keeps rows that start or end around the
        /// window's edges, including one that starts before Inici. CorregirEstatsTallats later
        /// trims such rows to the window.
        /// </summary>
        private string CrearQuery(int torn, List<SqlParameter> parametres)
        {
            string query;
            parametres.Add(new SqlParameter("@inici", SqlDbType.NVarChar) { Value = Inici.ToString("yyyy-MM-dd HH:mm:ss") });
            parametres.Add(new SqlParameter("@final", SqlDbType.NVarChar) { Value = Final.ToString("yyyy-MM-dd HH:mm:ss") });
            if (torn != 0)
            {
                // IntervalTorn gives the shift's start and end as times of day. If the start is
                // not after the end, a row's time must lie between them (AND). Otherwise the shift
                // crosses midnight and either side is enough (OR). Example: 22:00–06:00 keeps rows
                // at 23:30 and at 02:00.
                TimeSpan inici = sessio.IntervalTorn(torn, out TimeSpan final);
                parametres.Add(new SqlParameter("@iniciTorn", SqlDbType.NVarChar) { Value = inici.ToString() });
                parametres.Add(new SqlParameter("@finalTorn", SqlDbType.NVarChar) { Value = final.ToString() });
                query = @"WITH CTE AS (SELECT *, cast(Inici as time)[temps] FROM " + Nom + " WHERE (Inici >= Convert(datetime, @inici, 120) OR Final >= Convert(datetime, @inici, 120)) AND (Inici <= Convert(datetime, @final, 120) OR Final <= Convert(datetime, @final, 120))) SELECT *, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= @iniciTorn " + (inici <= final ? "AND" : "OR") + " [temps] <= @finalTorn ORDER BY Inici";
            }
            else
            {
                query = "SELECT * FROM " + Nom + " WHERE (Inici >= Convert(datetime, @inici, 120) OR Final >= Convert(datetime, @inici, 120)) AND (Inici <= Convert(datetime, @final, 120) OR Final <= Convert(datetime, @final, 120)) ORDER BY Inici";
            }

            return query;
        }

        /// <summary>
        /// Reads the whole result into a DataTable and maps each row to an EstatStrapex. Names,
        /// colours and the video link are resolved from the lookups, and the cumulative counters
        /// are rebased against the first row. The Field&lt;T&gt; casts need non-null columns of
        /// exactly those types: tinyint for EstatId, smallint for the ids and int for the counters.
        /// Otherwise the cast throws.
        /// </summary>
        private void ObtenirLlistaEstatsBD(string query, List<SqlParameter> parametres)
        {
            // The first row sets these flags and baselines. They are then passed by ref to
            // CalcularProductesTotals so it can carry them from one row to the next.
            bool iniciTallatProdCaixesTotals = false;
            bool iniciTallatProdRebuigTotals = false;

            int ultimCaixesTotals = 0; //Iniciem la primera a 0
            int ultimRebuigTotals = 0; //Iniciem la primera a 0


            using (SqlConnection connection = new SqlConnection(ConexioStr))
            {
                connection.Open();
                using (SqlDataAdapter sda = new SqlDataAdapter(query, connection))
                {
                    sda.SelectCommand.Parameters.AddRange(parametres.ToArray());
                    DataTable dt = new DataTable();
                    sda.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        EstatStrapex estatStrapex = new EstatStrapex()
                        {
                            Inici = dr.Field<DateTime>("Inici"),
                            Duracio = dr.Field<TimeSpan>("Duracio"),
                            Final = dr.Field<DateTime>("Final"),
                            EstatId = dr.Field<byte>("EstatId"),
                            InfoId = dr.Field<Int16>("InfoId"),
                            RebuigId = dr.Field<Int16>("RebuigId"),
                            AlarmaId = dr.Field<Int16>("AlarmaId"),
                            WarningId = dr.Field<Int16>("WarningId"),
                            CaixesTotals = dr.Field<int>("CaixesTotals"),
                            RebuigTotals = dr.Field<int>("RebuigTotal"),
                            Visible = true
                        };
                        // The four flag columns may be null. A null leaves the flag at its default
                        // of false.
                        if (dr["Strappex_Error"] != DBNull.Value)
                        {
                            estatStrapex.Strappex_Error = (Boolean)dr["Strappex_Error"];
                        }
                        if (dr["Labeller_App_Error"] != DBNull.Value)
                        {
                            estatStrapex.Labeller_App_Error = (Boolean)dr["Labeller_App_Error"];
                        }
                        if (dr["PopUpPDB_active"] != DBNull.Value)
                        {
                            estatStrapex.PopUpPDB_active = (Boolean)dr["PopUpPDB_active"];
                        }
                        if (dr["Transport_Error"] != DBNull.Value)
                        {
                            estatStrapex.Transport_Error = (Boolean)dr["Transport_Error"];
                        }
                        // The link starts 30 s before the state so the video shows what led up to
                        // it.
                        estatStrapex.EnllacVideo = EnllacAxxonBase + estatStrapex.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                        if (InfosEstats.ContainsKey(estatStrapex.EstatId))
                        {
                            estatStrapex.Estat = InfosEstats[estatStrapex.EstatId].Nom;
                            estatStrapex.Color = InfosEstats[estatStrapex.EstatId].Color;

                        }
                        if (InfosDescripcions.ContainsKey(estatStrapex.InfoId))
                            estatStrapex.Info = InfosDescripcions[estatStrapex.InfoId].Descripcio;

                        // A product missing from the lookup is still shown, using its raw id as
                        // the name and orange as the colour.
                        if (InfosProductes.ContainsKey(estatStrapex.ProducteId))
                        {
                            estatStrapex.Producte = InfosProductes[estatStrapex.ProducteId].Nom;
                            estatStrapex.ColorProducte = InfosProductes[estatStrapex.ProducteId].Color;
                        }
                        else
                        {
                            estatStrapex.Producte = estatStrapex.ProducteId;
                            estatStrapex.ColorProducte = "orange";
                        }


                        if (Estats.Count() > 0)
                        {
                            // A row with EstatId 0 adds no production. It copies the previous
                            // totals so the cumulative series stays flat across it.
                            if (!estatStrapex.EstatId.Equals(0))
                            {
                                // CalcularProductesTotals combines the previous row's rebased
                                // total with this row's raw counter. The increment is the
                                // difference between the new and previous rebased totals. Example:
                                // previous 120 and new 135 give ProductesFabricatsEstat 15.
                                estatStrapex.CaixesTotals = CalcularProductesTotals(Estats.Last().CaixesTotals, estatStrapex.CaixesTotals, ref iniciTallatProdCaixesTotals, ref ultimCaixesTotals);
                                estatStrapex.RebuigTotals = CalcularProductesTotals(Estats.Last().RebuigTotals, estatStrapex.RebuigTotals, ref iniciTallatProdRebuigTotals, ref ultimRebuigTotals);

                                estatStrapex.ProductesFabricatsEstat = estatStrapex.CaixesTotals - Estats.Last().CaixesTotals;
                                estatStrapex.ProductesRebuigEstat = estatStrapex.RebuigTotals - Estats.Last().RebuigTotals;
                            }
                            else
                            {
                                estatStrapex.ProductesFabricatsEstat = 0;
                                estatStrapex.ProductesRebuigEstat = 0;
                                estatStrapex.CaixesTotals = Estats.Last().CaixesTotals;
                                estatStrapex.RebuigTotals = Estats.Last().RebuigTotals;
                            }
                        }
                        else
                        {
                            // The first row becomes the baseline: its raw counters are stored in
                            // ultimCaixesTotals and ultimRebuigTotals, its flags are set, and its
                            // own totals are zeroed. Example: a raw CaixesTotals of 5400 is
                            // stored, and the row shows 0.
                            if (estatStrapex.CaixesTotals > 0)
                            {
                                iniciTallatProdCaixesTotals = true;
                                ultimCaixesTotals = estatStrapex.CaixesTotals;
                            }
                            if (estatStrapex.RebuigTotals > 0)
                            {
                                iniciTallatProdRebuigTotals = true;
                                ultimRebuigTotals = estatStrapex.RebuigTotals;
                            }
                            estatStrapex.ProductesFabricatsEstat = 0;
                            estatStrapex.CaixesTotals = 0;
                            estatStrapex.ProductesRebuigEstat = 0;
                            estatStrapex.RebuigTotals = 0;
                        }

                        Estats.Add(estatStrapex);
                    }
                }
            }
        }

        /// <summary>
        /// Corregim els estats que han entrant tallats degut als filtres a la base de dades, com que sempre cojiem el última estat anterior i el último que hi hagi, aixo ens pot generar temops d'estats erronis
        /// Per aixo, afegim els dos estats que tenen temps tallats al principi i final i corregim la duración del estat, igualant-lo a la posicio final o la posició inicial on si que hi ha dades
        /// </summary>
        private void CorregirEstatsTallats()
        {
            // Only the first and last rows can stick out of the window, because the rows are
            // ordered by Inici. Each is trimmed to the window and its Duracio recomputed. Example:
            // with a window starting at 08:00, a row from 07:45 to 08:20 becomes 08:00–08:20,
            // lasting 20 min.
            if (Estats.First().Inici < Inici)
            {
                Estats.First().Inici = Inici;
                Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
            }
            if (Estats.Last().Final > Final)
            {
                Estats.Last().Final = Final;
                Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
            }
        }

        /// <summary>
        /// Calcular els estats més frequents que té la màquina
        /// </summary>
        private void ObtenirEstatsFrequents()
        {
            // The denominator is the span from the earliest start to the latest end. If states
            // overlap or leave gaps, the percentages need not add up to 100.
            TimeSpan totalFinal = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);

            var agrupacion = Estats.GroupBy(x => x.EstatId);
            foreach (var grup in agrupacion)
            {
                EstadistiquesEstat estadistiques = new EstadistiquesEstat()
                {
                    Duracio = TimeSpan.FromSeconds(grup.Sum(e => e.Duracio.TotalSeconds)),
                    EstatId = grup.Key
                };
                if (InfosEstats.ContainsKey(estadistiques.EstatId))
                {
                    estadistiques.Estat = InfosEstats[estadistiques.EstatId].Nom;
                    estadistiques.Color = InfosEstats[estadistiques.EstatId].Color;
                }
                else
                    estadistiques.Estat = "";


                // Example: in a 2 h span, a state totalling 90 min gets 75%. The value is rounded
                // to two decimals before ranking.
                estadistiques.Percentatge = (estadistiques.Duracio.TotalMilliseconds / totalFinal.TotalMilliseconds) * 100;
                estadistiques.Percentatge = Math.Round(estadistiques.Percentatge, 2);
                EstatsFrequents.Add(estadistiques);
            }

            // Only the six largest shares are kept. A state id missing from InfosEstats keeps an
            // empty name and no colour.
            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        }
        /// <summary>
        /// Generar la llista de alarmes que s'han detectat a la llista d'estat
        /// </summary>
        private void ObtenirAlarmes()
        {
            // Walks the rows that carry an alarm in time order and merges back-to-back repeats.
            // ultimaAlarma starts at 0, and the filtered rows never have AlarmaId 0. The first row
            // therefore takes the else branch, so Alarmes.Last() has an item whenever the merge
            // branch runs.
            IEnumerable<EstatStrapex> alarmesP = Estats.Where(e => e.AlarmaId != 0);
            int ultimaAlarma = 0;
            foreach (var alarma in alarmesP)
            {
                // The alarm link starts 10 s before the alarm, while state links start 30 s
                // before.
                Alarma alarmaNew = new Alarma() { AlarmaId = alarma.AlarmaId, Inici = alarma.Inici, Duracio = alarma.Duracio, Final = alarma.Final, ProducteId = alarma.ProducteId, Producte = alarma.Producte, EnllacVideo = EnllacAxxonBase + alarma.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"), Visible = true};
                // Merges only when the id repeats and the previous alarm ends exactly where this
                // one starts. Example: id 7 from 10:00 to 10:02, then id 7 from 10:02 to 10:05,
                // gives one alarm from 10:00 to 10:05 lasting 5 min. Any gap or a different id
                // starts a new entry.
                if (alarmaNew.AlarmaId == ultimaAlarma && Alarmes.Last().Final == alarmaNew.Inici)
                {
                    Alarmes.Last().Final = alarmaNew.Final;
                    Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarmaNew.Duracio;
                }
                else
                {
                    ultimaAlarma = alarmaNew.AlarmaId;
                    if (InfosAlarmes.ContainsKey(alarmaNew.AlarmaId))
                    {
                        alarmaNew.Descripcio = InfosAlarmes[alarmaNew.AlarmaId].Nom;
                    }
                    Alarmes.Add(alarmaNew);
                }
            }
        }

        /// <summary>
        /// Calcular les alarmes més freqüents
        /// </summary>
        private void ObtenirAlarmesFrequents()
        {
            // Counts the merged alarms per AlarmaId and gives each id its share of all alarms.
            // Example: 3 of 20 is 15%.
            var agrupacio = Alarmes.GroupBy(a => a.AlarmaId);

            foreach (var grup in agrupacio)
            {
                List<Alarma> alarmesGrup = grup.ToList();
                EstadistiquesAlarma estadistiques = new EstadistiquesAlarma()
                {
                    AlarmaId = grup.Key,
                };
                if (InfosAlarmes.ContainsKey(estadistiques.AlarmaId))
                {
                    estadistiques.Descripcio = InfosAlarmes[estadistiques.AlarmaId].Nom;
                    estadistiques.Estat = InfosAlarmes[estadistiques.AlarmaId].Component;
                }

                estadistiques.Quantitat = alarmesGrup.Count();
                estadistiques.Percentatge = Math.Round(((double)estadistiques.Quantitat / Alarmes.Count()) * 100d, 2);

                AlarmesFrequents.Add(estadistiques);
            }
            if (AlarmesFrequents.Count() > 0)
            {
                // Keeps the top six and gives them colours by rank from
                // Constants.LlistaColorsAlarmes, which therefore needs at least as many entries as
                // are kept.
                AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

                for (int i = 0; i < AlarmesFrequents.Count(); i++)
                {
                    AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
                }

                // When there are more than six ids, the rest are folded into one red entry with
                // AlarmaId 0. Its count and percentage are derived by subtraction. Example: with
                // 20 alarms over 8 ids and 17 in the top six, it holds 3 alarms and 100 minus the
                // summed shown percentages.
                if (agrupacio.Count() > 6)
                {
                    EstadistiquesAlarma estadistiques = new EstadistiquesAlarma()
                    {
                        AlarmaId = 0,
                        Descripcio = "*" + Recursos.Idioma.Altres,
                        Estat = "Altres",
                        Color = "red",
                        Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                        Percentatge = Math.Round(100 - AlarmesFrequents.Sum(e => e.Percentatge), 2)
                    };
                    AlarmesFrequents.Add(estadistiques);
                }
            }
        }


        /// <summary>
        /// Generar el PDF en la carpeta especificada
        /// </summary>
        public void GenerarPDF()
        {
            // Builds the report in memory and hands the bytes to CreadorPDF.GuardarPDF under the
            // machine name and window. It reads Estats.Last(), so at least one state must be
            // loaded. Each Add call draws at the vertical position held in linea, passed by ref,
            // and moves it on. The call order therefore sets the page layout that CrearIndex
            // lists.
            SettingsController settingsController = new SettingsController();
            MemoryStream ms = new MemoryStream();
            Document doc = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);

            TimeSpan durada = Final - Inici;
            // Example: a window of 1 day, 2 h and 5 min gives "1d 2h 5m 0s".
            string duradaString = durada.Days.ToString() + "d " + durada.Hours.ToString() + "h " + durada.Minutes.ToString() + "m " + durada.Seconds.ToString() + "s";

            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => x), EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(), duradaString, DadesGeneriques);

            List<CreadorPDF.Linechart> llistaLinecharts = new List<CreadorPDF.Linechart>();


            // Two line charts are drawn in this order: the cadence series, then the rebased
            // cumulative box counter per state.
            llistaLinecharts.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList()
            });
            llistaLinecharts.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList()
            });

            // Content can only be added after the document is opened. The author, cover and index
            // come before the report pages.
            doc.Open();

            doc.AddAuthor("Drabetec");


            PdfContentByte cb = writer.DirectContent;

            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duradaString, settingsController.ObtenirFabrica());

            CrearIndex(doc, cb, writer);

            CreadorPDF.AddLogoText(doc, Inici, Final, duradaString, cb, writer);
            double durada_ms = durada.TotalMilliseconds;


            // Drawing starts at y = 700. The machine title is drawn centred above it at x = 290, y
            // = 730.
            float linea = 700;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, NomTraduit, 290, (720 + 10), 0);
            cb.EndText();

            // The same list from GetDateTimePairs is passed to every time-based chart below.
            List<CreadorPDF.DateTimePair> llistaHores = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            // The summary table receives the last rebased box total and the number of states with
            // EstatId 5.
            CreadorPDF.AddDadesTable(doc, Inici, Final, ref linea, cb, duradaString, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

            //Gràfica de Producte

            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duradaString, durada_ms, ref linea, llistaHores, cb, Recursos.Idioma.Producte, writer);

            //Gràfica de Cadencia

            foreach (CreadorPDF.Linechart linechart in llistaLinecharts)
                CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duradaString, true, false, false, durada_ms, ref linea, llistaHores, cb, linechart.TitolGrafica, writer);

            CreadorPDF.AddBarchart(doc, Inici, Final, duradaString, durada_ms, ref linea, llistaHores, cb, Recursos.Idioma.MaquinaEstats, writer);

            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, Inici, Final, duradaString, ref linea, cb, Recursos.Idioma.PercentatgeEstats, writer);

            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duradaString, ref linea, cb, writer);

            CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada_ms, ref linea, llistaHores, cb, duradaString, Recursos.Idioma.GraficaAlarmes, writer);

            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, duradaString, ref linea, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref linea, cb, duradaString, Recursos.Idioma.LlistatAlarmes, writer);

            // Closing the document finishes writing into the stream before its bytes are read.
            doc.Close();

            byte[] bytes = ms.ToArray();

            CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
        }

        /// <summary>
        /// Lays out the same pages as GenerarPDF but returns the bytes instead of saving them. A
        /// change to the layout in one method has to be made in the other too. Estats must again
        /// hold at least one state.
        /// </summary>
        public byte[] GenerarPDFAPI()
        {
            SettingsController settingsController = new SettingsController();
            MemoryStream ms = new MemoryStream();
            Document doc = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);

            TimeSpan durada = Final - Inici;
            string duradaString = durada.Days.ToString() + "d " + durada.Hours.ToString() + "h " + durada.Minutes.ToString() + "m " + durada.Seconds.ToString() + "s";

            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => x), EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(), duradaString, DadesGeneriques);

            List<CreadorPDF.Linechart> llistaLinecharts = new List<CreadorPDF.Linechart>();


            llistaLinecharts.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList()
            });
            llistaLinecharts.Add(new CreadorPDF.Linechart()
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList()
            });

            doc.Open();

            doc.AddAuthor("Drabetec");


            PdfContentByte cb = writer.DirectContent;

            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duradaString, settingsController.ObtenirFabrica());

            CrearIndex(doc, cb, writer);

            CreadorPDF.AddLogoText(doc, Inici, Final, duradaString, cb, writer);
            double durada_ms = durada.TotalMilliseconds;


            float linea = 700;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, NomTraduit, 290, (720 + 10), 0);
            cb.EndText();

            List<CreadorPDF.DateTimePair> llistaHores = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            CreadorPDF.AddDadesTable(doc, Inici, Final, ref linea, cb, duradaString, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

            //Gràfica de Producte

            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duradaString, durada_ms, ref linea, llistaHores, cb, Recursos.Idioma.Producte, writer);

            //Gràfica de Cadencia

            foreach (CreadorPDF.Linechart linechart in llistaLinecharts)
                CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duradaString, true, false, false, durada_ms, ref linea, llistaHores, cb, linechart.TitolGrafica, writer);

            CreadorPDF.AddBarchart(doc, Inici, Final, duradaString, durada_ms, ref linea, llistaHores, cb, Recursos.Idioma.MaquinaEstats, writer);

            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, Inici, Final, duradaString, ref linea, cb, Recursos.Idioma.PercentatgeEstats, writer);

            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duradaString, ref linea, cb, writer);

            CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada_ms, ref linea, llistaHores, cb, duradaString, Recursos.Idioma.GraficaAlarmes, writer);

            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, Inici, Final, duradaString, ref linea, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref linea, cb, duradaString, Recursos.Idioma.LlistatAlarmes, writer);

            doc.Close();

            // ToArray works on the stream after the document is closed.
            return ms.ToArray();
        }

        /// <summary>
        /// Fem el Index del PDF
        /// </summary>
        /// <param name="doc">Document del PDF</param>
        /// <param name="cb">Fitxer del PDF</param>
        /// <param name="writer">writer del PDF</param>
        private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
        {
            // Page numbers start at 3. The entries are grouped by the pages the report fills: page
            // 3 holds the summary; page 4 the product, cadence and box charts; page 5 the states,
            // percentages and OEE; page 6 the alarm charts and list. These must match the order of
            // the Add calls in the PDF methods.
            int pagina = 3;
            CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 670 + 50, 0);
            float linea = 645;
            // Eight empty lines push the document flow below the index heading, which is drawn
            // directly on the page.
            for (int i = 0; i < 8; i++)
            {

                CreadorPDF.AfegirSaltLinia(doc);
            }

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref linea, pagina, writer);
            pagina++;

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref linea, pagina, writer);
            pagina++;

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref linea, pagina, writer);
            pagina++;

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref linea, pagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref linea, pagina, writer);

            // Starts a new page so the report content does not share the index page.
            doc.NewPage();
        }
        /// <summary>
        /// Builds a fresh instance for the past 24 hours from the current time and returns a status
        /// object with zero values, which is filled only if recent data exists. Each status flag is
        /// true when the last state's EstatId equals the number the code pairs it with, from 0 to
        /// 7.
        /// </summary>
        public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
        {
            Strapex maquina = new Strapex()
            {
                Nom = nomMaquina,
                IniciStr = DateTime.Now.AddDays(-1).ToString(),
                FinalStr = DateTime.Now.ToString(),
                IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
                FinalAnteriorStr = DateTime.Now.ToString(),
                TipusMaquina = "Strapex",
                IdMaquina = idMaquina
            };

            InformacioMaquina24Hores maquina24Hores = new InformacioMaquina24Hores
            {
                Nom = maquina.Nom,
                Cadencia = 0,
                ProductesTotals = 0,
                HoraActualitzacio = "",
                ProducteActual = "",
                Desconegut = false,
                Esperant = false,
                Aturat = false,
                Restablint = false,
                Funcionament = false,
                CanviDeFormat = false,
                Interromput = false,
                Retingut = false,
                Estat = ""
            };

            maquina.ObtenirIntervalDB();
            // Loads only when the newest data reported by ObtenirIntervalDB falls inside the last
            // day. Otherwise the default status object is returned.
            if (maquina.DataMaxima > DateTime.Now.AddDays(-1))
            {
                maquina.ObtenirInfoMaquina(0);

                if (maquina.Estats.Count() > 0)
                {
                    InformacioMaquina24Hores inf = new InformacioMaquina24Hores
                    {
                        Nom = maquina.Nom,
                        Cadencia = maquina.Cadencies.Average(c => c.Valor),
                        ProductesTotals = maquina.Estats.Max(e => e.CaixesTotals),
                        HoraActualitzacio = maquina.Estats.Last().Final.ToString(),
                        ProducteActual = maquina.Estats.Last().Producte,
                        Desconegut = maquina.Estats.Last().EstatId == 0,
                        Esperant = maquina.Estats.Last().EstatId == 1,
                        Aturat = maquina.Estats.Last().EstatId == 2,
                        Restablint = maquina.Estats.Last().EstatId == 3,
                        Funcionament = maquina.Estats.Last().EstatId == 4,
                        CanviDeFormat = maquina.Estats.Last().EstatId == 5,
                        Interromput = maquina.Estats.Last().EstatId == 6,
                        Retingut = maquina.Estats.Last().EstatId == 7,
                        Estat = maquina.Estats.Last().Estat,
                        UrlAxxon = (maquina.Estats.Last().EnllacVideo)
                    };
                    // Replaces the whole default object, so NumeroAlarmes is set afterwards on
                    // whichever object is kept.
                    maquina24Hores = inf;
                }
                else
                    maquina24Hores.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
                
                if (maquina.Alarmes.Count() > 0)
                    maquina24Hores.NumeroAlarmes = maquina.Alarmes.Count();
                else
                    maquina24Hores.NumeroAlarmes = 0;
            }

            return maquina24Hores;
        }

        /// <summary>
        /// Creates an instance from a database row. The table name joins nomMaquina and the row's
        /// Nom with an underscore, and the window comes from the caller's filter. With check set,
        /// ComprovarInterval runs and the load always happens. Otherwise the load is skipped when
        /// DataMaxima is still the default DateTime.
        /// </summary>
        public static Strapex ObtenirStrapex(SqlDataReader reader, string nomMaquina, ref Linia.Filtre filtre, bool check = false)
        {
            Strapex maquina = new Strapex()
            {
                IdMaquina = (int)reader["Id"],
                Nom = nomMaquina + "_" + (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Strapex"
            };

            maquina.ObtenirIntervalDB();
            if (check)
            {
                maquina.ComprovarInterval();
                maquina.ObtenirInfoMaquina(filtre.torn);
            }
            else if (maquina.DataMaxima != new DateTime())
                maquina.ObtenirInfoMaquina(filtre.torn);

            // Rebuilds the caller's filter from the instance's window strings, so any change made
            // to them during the load reaches the caller. DateTime.Parse throws if one of them is
            // not a valid date.
            filtre = new Linia.Filtre(DateTime.Parse(maquina.IniciStr).ToString(), DateTime.Parse(maquina.FinalStr).ToString(), DateTime.Parse(maquina.IniciAnteriorStr).ToString(), DateTime.Parse(maquina.FinalAnteriorStr).ToString(), filtre.torn);
            return maquina;
        }
    }
}
