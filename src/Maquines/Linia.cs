/*
 * Loads the state timeline of a production line from an SQL table named after the line, then turns
 * it into alarms, per-state and per-alarm statistics, OEE figures, JSON strings and a PDF report.
 * ObtenirInfoMaquina drives the main path. It builds a query for the time window, optionally
 * limited to a shift, and reads the rows into Estats while carrying counter state through
 * CorrectorComptadors. It then clips the first and last states to the window and derives colours,
 * alarms, cadences, frequencies and OEE, in an order where each step reads what an earlier one
 * filled. A separate static path reads sub-machines of a parent machine and folds their cadences
 * and box counts into DadesGenerals and CaixesTotalsLinia. ObtenirInformacioUltimes24Hores builds
 * a throwaway Linia to produce a last-day status summary.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using IoT_Web.Controllers.Settings;
using IoT_Web.InfoSessio;
using static IoT_Web.Models.HomeModel;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using static IoT_Web.Constants;
using IoT_Web.Maquines;

namespace IoT_Web
{
    public class Linia : Maquines.Maquina
    {
        /// <summary>
        /// Creates every list and result object up front, so the loaders can call Add and the later
        /// steps can call ConvertAll or Count without a null check.
        /// </summary>
        public Linia()
        {
            Estats = new List<EstatLinia>();
            Alarmes = new List<Alarma>();
            EstatsFrequents = new List<EstadistiquesEstat>();
            AlarmesFrequents = new List<EstadistiquesAlarma>();
            LlistaAlimentacio = new List<Alimentacio>();
            LlistaStrapex = new List<Strapex>();
            DadesGenerals = new DadesLinia();
            CaixesTotalsLinia = new LiniaGeneral.CaixesLinies();
        }

        /// <summary>
        /// Runs the full load for the current Inici–Final window; torn 0 means no shift filter.
        /// When no state rows come back, only the generic info and the empty Estats list are set,
        /// and every derived list and JSON string keeps its prior value.
        /// </summary>
        public void ObtenirInfoMaquina(int torn)
        {

            string tablaLinies = "Linies";

            // Generic machine info is read from the "Linies" table first. It must come before the
            // state query, because the lookups used while reading rows (InfosEstats,
            // InfosDescripcions, EnllacAxxonBase) and the table name Nom are used from here on.
            ObtenirInformacioGenericaNew(tablaLinies);

            ObtenirLlistaEstatsBD(CrearQuery(torn));

            // Every following step uses First, Last, Max or Min on Estats, which throw on an empty
            // list, so they only run when at least one row was read.
            if (Estats.Count > 0)
            {
                // Clipping comes first so that the durations summed by the frequency and OEE steps
                // cover only the requested window.
                CorregirEstatsTallats();

                ObtenirColorProductes();

                // Alarms are derived from the states and must exist before ObtenirAlarmesFrequents
                // and ObtenirOEE, which count them.
                ObtenirAlarmes();

                ObtenirLlistaCadencia();

                ObtenirEstatsFrequents();

                ObtenirAlarmesFrequents();

                // The last state's ProductesTotals is passed as the production figure because the
                // counter accumulates, so the final row holds the running total for the window.
                CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x), Estats.Last().ProductesTotals, Cadencies.ConvertAll(x => (Cadencia)x));

                ObtenirOEE();

                // Serialization runs last so the JSON holds the clipped durations, product colours
                // and looked-up names.
                EstatsJson = JsonConvert.SerializeObject(Estats);
                AlarmesJson = JsonConvert.SerializeObject(Alarmes);
                CadenciesJson = JsonConvert.SerializeObject(Cadencies);
            }
        }

        /// <summary>
        /// Computes two OEE variants from the same states: a general one and an internal one, which
        /// counts the available time differently. The shared _calculOEE field is reused and ends up
        /// holding the internal calculation.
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
        /// Builds the input for the general OEE. TempsDisponible is the seconds spent in states 3,
        /// 4, 5 and 6. TempsExecute is the minutes spent in state 4. The OrderBy does not change
        /// the sum. Product and reject figures take the maximum of the running counters. For
        /// example, a state 4 run of 90 s plus a state 6 run of 30 s gives TempsDisponible 120 and
        /// TempsExecute 1.5.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEE()
        {

            DadesCalculOEE x = new DadesCalculOEE();
            x.DuracioTotal = (Final - Inici).TotalSeconds;
            x.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            x.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            x.NAlarmes = Alarmes.Count();
            x.ProductesTotals = Estats.Max(e => e.ProductesTotals);
            x.ProductesRebutjats = Estats.Max(e => e.RebuigTotal);
            x.CapaitatProductiva = CapacitatProductiva;

            return x;
        }

        /// <summary>
        /// Builds the input for the internal OEE. Unlike the general version, availability is the
        /// whole window minus the time in state 6. For example, a 3600 s window with 600 s in state
        /// 6 gives TempsDisponible 3000.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEEIntern()
        {
            DadesCalculOEE x = new DadesCalculOEE();
            x.DuracioTotal = (Final - Inici).TotalSeconds;
            x.TempsDisponible = x.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            x.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            x.NAlarmes = Alarmes.Count();
            x.ProductesTotals = Estats.Max(e => e.ProductesTotals);
            x.ProductesRebutjats = Estats.Max(e => e.RebuigTotal);
            x.CapaitatProductiva = CapacitatProductiva;

            return x;
        }

        /// <summary>
        /// Asks the base class to assign a colour to each distinct product id, then copies that
        /// colour onto every state. The dictionary lookup expects an entry for each id passed in.
        /// </summary>
        private void ObtenirColorProductes()
        {
            AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());

            foreach (EstatLinia estat in Estats)
            {
                estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
            }
        }

        /// <summary>
        /// Returns SQL that selects the rows of table Nom overlapping the window. A row is kept if
        /// its start or end is on or after Inici, and its start or end is on or before Final. Dates
        /// use the yyyy-MM-dd HH:mm:ss text that SQL Server style 120 parses.
        /// </summary>
        private string CrearQuery(int torn)
        {
            if (torn != 0)
            {
                // IntervalTorn returns the shift's start time of day and, through the out
                // parameter, its end time of day. Rows are then filtered on the time part of
                // Inici.
                TimeSpan diferenciaTorn = sessio.IntervalTorn(torn, out TimeSpan diferenciaTornFinal);
                // If the shift starts before it ends, both bounds must hold (AND). If it wraps
                // past midnight, either bound is enough (OR). For example, a 22:00–06:00 shift
                // keeps rows with temps >= 22:00 or temps <= 06:00, while 06:00–14:00 needs both.
                return "WITH CTE AS (SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, RebuigTotal, CaixesTotals, cast(Inici as time)[temps] FROM " + Nom + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, ProducteId, ProductesTotals, RebuigTotal, CaixesTotals, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= '" + diferenciaTorn.ToString() + "' " + (diferenciaTorn <= diferenciaTornFinal ? "AND" : "OR") + " [temps] <= '" + diferenciaTornFinal.ToString() + "' ORDER BY Inici";

            }
            return "SELECT * FROM " + Nom + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";

        }

        /// <summary>
        /// Reads each row into an EstatLinia, enriches it with names, colours and a video link, and
        /// appends it to Estats in query order. The ORDER BY Inici is what lets each row be
        /// compared with Estats.Last() as its predecessor.
        /// </summary>
        private void ObtenirLlistaEstatsBD(string query)
        {
            // These two locals are passed by ref to CorrectorComptadors on every row, so their
            // values carry over from one row to the next for the whole read.
            bool inici = true;
            int estatAnteriorProductesTotals = 0;
            using (SqlConnection connection = new SqlConnection(ConexioStr))
            {
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    connection.Open();
                    SqlDataReader reader = command.ExecuteReader();

                    // Column names are recorded before reading so that optional columns such as
                    // Conveyor_Status and ProductesActuals are only read when the table has them.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        ColumnesEstats.Add(reader.GetName(i));
                    }

                    while (reader.Read())
                    {
                        // ProductesTotals is filled from the CaixesTotals column, not from the
                        // ProductesTotals column. A DBNull RebuigTotal becomes 0, and optional
                        // columns default to 0 when absent.
                        EstatLinia estat = new EstatLinia
                        {
                            Inici = (DateTime)reader["Inici"],
                            Duracio = (TimeSpan)reader["Duracio"],
                            Final = (DateTime)reader["Final"],
                            EstatId = Convert.ToInt32((byte)reader["EstatId"]),
                            InfoId = (Int16)reader["InfoId"],
                            AlarmaId = (Int16)reader["AlarmaId"],
                            ProductesTotals = (int)reader["CaixesTotals"],
                            ProducteId = reader["ProducteId"].ToString(),
                            RebuigTotal = reader["RebuigTotal"] is DBNull ? 0 : (int)reader["RebuigTotal"],
                            Visible = true,
                            ConveyorStatus = ColumnesEstats.Contains("Conveyor_Status") ? reader["Conveyor_Status"] is DBNull ? 0 : (int)reader["Conveyor_Status"] : 0,
                            ProductesActuals = ColumnesEstats.Contains("ProductesActuals") ? (int)reader["ProductesActuals"] : 0,


                        };

                        // The video link points 30 seconds before the state starts. For example, a
                        // start of 10:15:40 produces the suffix yyyy;MM;dd;10;15;10 with the date
                        // parts filled in.
                        estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                        // States and info ids missing from the lookups keep null names and colours
                        // instead of failing.
                        if (InfosEstats.ContainsKey(estat.EstatId))
                        {
                            estat.Estat = InfosEstats[estat.EstatId].Nom;
                            estat.Color = InfosEstats[estat.EstatId].Color;
                        }

                        if (InfosDescripcions.ContainsKey(estat.InfoId))
                        {
                            estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                        }


                        if (Estats.Count() > 0)
                        {
                            // When more than one minute separates this row from the previous one's
                            // end, CorrectorComptadors is called once with the previous reject
                            // total before the row's own value is processed.
                            if (estat.Inici - Estats.Last().Final > TimeSpan.FromMinutes(1))
                            {
                                estat.RebuigTotal = CorrectorComptadors(ref inici, ref estatAnteriorProductesTotals, Estats.Last().RebuigTotal, Estats.Last().RebuigTotal);
                            }

                            // Reject counters pass through CorrectorComptadors with the previous
                            // row's total. Produced items per state are the difference between
                            // consecutive running totals. For example, totals 120 then 135 give
                            // 15.
                            estat.RebuigTotal = CorrectorComptadors(ref inici, ref estatAnteriorProductesTotals, estat.RebuigTotal, Estats.Last().RebuigTotal);

                            estat.ProductesFabricatsEstat = estat.ProductesTotals - Estats.Last().ProductesTotals;


                        }
                        else
                        {
                            // The first row resets the carried total and primes the corrector with
                            // zeros. It leaves ProductesFabricatsEstat at its default, because
                            // there is no predecessor to subtract.
                            estatAnteriorProductesTotals = 0;

                            estat.RebuigTotal = CorrectorComptadors(ref inici, ref estatAnteriorProductesTotals, 0, 0);
                        }

                        Estats.Add(estat);
                    }
                }
            }
        }

        /// <summary>
        /// The query also returns states that start before Inici or end after Final. Here the first
        /// and last states are trimmed to the window and their durations recomputed. For example,
        /// with Inici 08:00, a state running 07:50–08:10 becomes 08:00–08:10 with Duracio 10 min.
        /// </summary>
        private void CorregirEstatsTallats()
        {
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
        /// Groups states by EstatId and gives each group its total duration and its share of the
        /// span from the earliest start to the latest end. Only the six largest shares are kept.
        /// </summary>
        private void ObtenirEstatsFrequents()
        {
            // The denominator is the overall span, not the sum of durations, so gaps between
            // states lower every percentage. For example, 6 h of state 4 in a 10 h span gives 60.
            TimeSpan durador = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);

            var estatsGroupats = Estats.GroupBy(e => e.EstatId);
            foreach (var estat in estatsGroupats)
            {
                EstadistiquesEstat estatFrequent = new EstadistiquesEstat
                {
                    Duracio = TimeSpan.FromSeconds(estat.Sum(e => e.Duracio.TotalSeconds)),
                    EstatId = estat.Key
                };

                if (InfosEstats.ContainsKey(estatFrequent.EstatId))
                {
                    estatFrequent.Estat = InfosEstats[estatFrequent.EstatId].Nom;
                    estatFrequent.Color = InfosEstats[estatFrequent.EstatId].Color;
                }
                else
                {
                    // Ids missing from InfosEstats get an empty name and no colour, but they still
                    // count toward the ranking.
                    estatFrequent.Estat = "";
                }

                estatFrequent.Percentatge = (estatFrequent.Duracio.TotalMilliseconds / durador.TotalMilliseconds) * 100;
                estatFrequent.Percentatge = Math.Round(estatFrequent.Percentatge, 2);

                EstatsFrequents.Add(estatFrequent);
            }

            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        }

        /// <summary>
        /// Every state with a non-zero AlarmaId becomes one Alarma with the same times and product.
        /// Consecutive states with the same alarm therefore give separate entries.
        /// </summary>
        private void ObtenirAlarmes()
        {
            var alarmes = Estats.Where(e => e.AlarmaId != 0);
            foreach (var alarma in alarmes)
            {
                Alarma alarmaFinal = new Alarma
                {
                    AlarmaId = alarma.AlarmaId,
                    Inici = alarma.Inici,
                    Duracio = alarma.Duracio,
                    Final = alarma.Final,
                    ProducteId = alarma.ProducteId,
                    Producte = alarma.Producte ?? alarma.ProducteId,
                    EnllacVideo = EnllacAxxonBase + alarma.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                    Visible = true
                };

                if (InfosAlarmes.ContainsKey(alarmaFinal.AlarmaId))
                {
                    alarmaFinal.Descripcio = InfosAlarmes[alarmaFinal.AlarmaId].Nom;
                }

                Alarmes.Add(alarmaFinal);
            }
        }

        /// <summary>
        /// Counts alarms per AlarmaId and expresses each count as a percentage of all alarms,
        /// rounded to 2 decimals. It keeps the six most frequent and colours them by rank. If there
        /// were more than six ids, it adds an "Altres" entry for the rest.
        /// </summary>
        private void ObtenirAlarmesFrequents()
        {
            var alarmesGroupades = Alarmes.GroupBy(a => a.AlarmaId);
            foreach (var alarmaGroup in alarmesGroupades)
            {
                List<Alarma> grup = alarmaGroup.ToList();
                EstadistiquesAlarma alarmaFrequent = new EstadistiquesAlarma
                {
                    AlarmaId = alarmaGroup.Key
                };

                if (InfosAlarmes.ContainsKey(alarmaFrequent.AlarmaId))
                {
                    alarmaFrequent.Descripcio = InfosAlarmes[alarmaFrequent.AlarmaId].Nom;
                    alarmaFrequent.Estat = InfosAlarmes[alarmaFrequent.AlarmaId].Component;
                }

                alarmaFrequent.Quantitat = grup.Count();
                // Cannot divide by zero, because a group exists only when Alarmes has at least one
                // item.
                alarmaFrequent.Percentatge = Math.Round((double)alarmaFrequent.Quantitat / (double)Alarmes.Count() * 100, 2);

                AlarmesFrequents.Add(alarmaFrequent);
            }

            if (AlarmesFrequents.Count() > 0)
            {
                AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

                for (int i = 0; i < AlarmesFrequents.Count; i++)
                {
                    // Colours are taken by position 0 to 5 of LlistaColorsAlarmes, so the
                    // top-ranked alarm always gets the first colour.
                    AlarmesFrequents[i].Color = LlistaColorsAlarmes[i];
                }

                // Altres
                if (alarmesGroupades.Count() > 6)
                {
                    EstadistiquesAlarma altres = new EstadistiquesAlarma
                    {

                        AlarmaId = 0,
                        Descripcio = "*" + Recursos.Idioma.Altres,
                        Estat = "Altres",
                        Color = "red"
                    };


                    // The remainder is computed from what was kept. For example, 20 alarms whose
                    // top six total 17 at 85% give Altres 3 alarms and 15%. Because of rounding,
                    // the percentage may differ slightly from 3/20.
                    altres.Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat);
                    altres.Percentatge = 100 - AlarmesFrequents.Sum(e => e.Percentatge);
                    AlarmesFrequents.Add(altres);
                }
            }

        }

        /// <summary>
        /// Fills DadesGenerals from the sub-machines loaded by ObtenirSubmaquines. Position 0 of
        /// LlistaAlimentacio is the infeed and position 1 the outfeed. Positions 0 to 2 of
        /// LlistaStrapex are the three strapex cadences. A missing sub-machine, or one with no
        /// cadences, yields 0.
        /// </summary>
        public void CalcularDadesGeneralsLinia()
        {
            int caixesTotals = 0;
            int caixesRebutjades = 0;
            if (LlistaAlimentacio.Count < 1 || LlistaAlimentacio.First().Cadencies.Count < 1)
            {
                DadesGenerals.CadenciaInfeed = 0;
            }
            else
            {
                // Averages only the positive cadence values (0 if there are none), rounds to 2
                // decimals, then multiplies by 60. For example, values 0, 2 and 3 average 2.5 and
                // give 150. Rounding happens before scaling, so 1.234 gives 1.23 × 60 = 73.8.
                DadesGenerals.CadenciaInfeed = Math.Round(LlistaAlimentacio.First().Cadencies.Where(x => x.Valor > 0).ToList().DefaultIfEmpty(new Cadencia { Valor = 0 }).Average(x => x.Valor), 2) * 60;

                // The box total is the CaixesTotals of the infeed's last state, treated as a
                // running counter.
                caixesTotals = LlistaAlimentacio.FirstOrDefault().Estats.LastOrDefault().CaixesTotals;
            }

            if (LlistaAlimentacio.Count < 2 || LlistaAlimentacio[1].Cadencies.Count < 1)
            {
                DadesGenerals.CadenciaOutfeed = 0;
            }
            else
            {
                DadesGenerals.CadenciaOutfeed = Math.Round(LlistaAlimentacio[1].Cadencies.Where(x => x.Valor > 0).ToList().DefaultIfEmpty(new Cadencia { Valor = 0 }).Average(x => x.Valor), 2) * 60;
            }

            if (LlistaStrapex.Count < 1 || LlistaStrapex.First().Cadencies.Count < 1)
            {
                DadesGenerals.CadenciaStrapex1 = 0;
            }
            else
            {
                DadesGenerals.CadenciaStrapex1 = Math.Round(LlistaStrapex.First().Cadencies.Where(x => x.Valor > 0).ToList().DefaultIfEmpty(new Cadencia { Valor = 0 }).Average(x => x.Valor), 2) * 60;
                // Rejects are summed from the last state of each strapex that has cadences, up to
                // three.
                caixesRebutjades += LlistaStrapex.First().Estats.Last().RebuigTotals;
            }

            if (LlistaStrapex.Count < 2 || LlistaStrapex[1].Cadencies.Count < 1)
            {
                DadesGenerals.CadenciaStrapex2 = 0;
            }
            else
            {
                DadesGenerals.CadenciaStrapex2 = Math.Round(LlistaStrapex[1].Cadencies.Where(x => x.Valor > 0).ToList().DefaultIfEmpty(new Cadencia { Valor = 0 }).Average(x => x.Valor), 2) * 60;
                caixesRebutjades += LlistaStrapex[1].Estats.Last().RebuigTotals;
            }

            if (LlistaStrapex.Count < 3 || LlistaStrapex[2].Cadencies.Count < 1)
            {
                DadesGenerals.CadenciaStrapex3 = 0;
            }
            else
            {
                DadesGenerals.CadenciaStrapex3 = Math.Round(LlistaStrapex[2].Cadencies.Where(x => x.Valor > 0).ToList().DefaultIfEmpty(new Cadencia { Valor = 0 }).Average(x => x.Valor), 2) * 60;
                caixesRebutjades += LlistaStrapex[2].Estats.Last().RebuigTotals;
            }

            DadesGenerals.CaixesTotals = caixesTotals;
            DadesGenerals.RebuigTotals = caixesRebutjades;
            // The mean cadence is simply the infeed cadence; the outfeed and strapex values do not
            // affect it.
            DadesGenerals.CadenciaMitja = DadesGenerals.CadenciaInfeed;
        }

        /// <summary>
        /// Builds the line report as an A4 PDF in memory and saves it through
        /// CreadorPDF.GuardarPDF. It expects ObtenirInfoMaquina to have run with at least one
        /// state, because it calls Last and Max on Estats. GenerarPDFAPI builds the same document
        /// but returns the bytes.
        /// </summary>
        public void GenerarPDF()
        {

            SettingsController contrSettings = new SettingsController();
            //Create memory stream for PDF
            MemoryStream memoryStream = new MemoryStream();
            //set the pages
            Document doc = new Document(PageSize.A4);
            //open memory stream as PDF
            PdfWriter writer = PdfWriter.GetInstance(doc, memoryStream);
            TimeSpan diferenciaTemps = Final - Inici;
            // Shows the window as days, hours, minutes and seconds. For example, 26 h 5 min gives
            // "1d 2h 5m 0s".
            string duracio = diferenciaTemps.Days + "d " + diferenciaTemps.Hours + "h " + diferenciaTemps.Minutes + "m " + diferenciaTemps.Seconds + "s";


            // A new CreadorPDF is built for each report from the current states, alarms and
            // frequency lists, so it reflects whatever the last load produced.
            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, contrSettings.ObtenirFabrica(), duracio, DadesGeneriques);

            // Two line charts are prepared: cadence, with values truncated to int, and the running
            // product total per state.
            var linecharts = new List<CreadorPDF.Linechart>
            {

                new CreadorPDF.Linechart {TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart {Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int) e.Valor}).ToList()},

                new CreadorPDF.Linechart {TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart {Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.ProductesTotals}).ToList()}
            };

            doc.Open();
            doc.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;
            //Crear la portada
            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracio, contrSettings.ObtenirFabrica());
            //Crear indexos
            CrearIndex(doc, cb, writer);
            //Afegir logo
            CreadorPDF.AddLogoText(doc, Inici, Final, duracio, cb, writer);

            // Variable per passar als metodes del creador de PDF
            double duracioTotal = diferenciaTemps.TotalMilliseconds;
            // The vertical cursor starts at 700 and is passed by ref to every section, so each
            // section can move it as it draws. The order of the calls below is the order of the
            // report.
            float height = 700;


            // The machine name is drawn centred at x 290, y 730 in 20-point text, above the first
            // data section.
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            // Fragments de temps 
            var fragmentsTemps = CreadorPDF.GetDateTimePairs(Inici, Final, 10);


            CreadorPDF.AddDadesTable(doc, Inici, Final, ref height, cb, duracio, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Max(e => e.RebuigTotal), Recursos.Idioma.CaixesTotals,
                OeeGeneral, OeeIntern, false);


            // Diagrama de barra
            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duracio, duracioTotal,
                ref height, fragmentsTemps, cb, Recursos.Idioma.Producte, writer);

            // Diagrama de linies amb fragments de temps
            foreach (var linechart in linecharts)
            {
                CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duracio, true, false, false, duracioTotal, ref height, fragmentsTemps, cb, linechart.TitolGrafica, writer);
            }


            // Diagrama de barra
            CreadorPDF.AddBarchart(doc, Inici, Final, duracio, duracioTotal, ref height, fragmentsTemps, cb, Recursos.Idioma.MaquinaEstats, writer);

            // Diagrama de pastis
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
            {
                Estat = e.Estat,
                EstatId = e.EstatId,
                Duracio = e.Duracio,
                Color = e.Color,
                Percentatge = e.Percentatge
            }).ToList(), doc, Inici, Final, duracio, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);

            // Diagrama Dounut OEE

            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracio, ref height, cb, writer, Estats.Max(e => e.ProductesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), Estats.Max(e => e.RebuigTotal), false);


            // Diagrama de barra
            CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracioTotal, ref height, fragmentsTemps, cb, duracio, Recursos.Idioma.GraficaAlarmes, writer);

            // Diagrama Dounut
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
            {
                Estat = e.Estat,
                Descripcio = e.Descripcio,
                AlarmaId = e.AlarmaId,
                Color = e.Color,
                Percentatge = e.Percentatge,
                Quantitat = e.Quantitat
            }).ToList(), doc, Inici, Final, duracio, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            // Taula de temps d'alarmes
            CreadorPDF.AddAlarmesTablePnP(doc, Inici, Final, ref height, cb, duracio, Recursos.Idioma.LlistatAlarmes, writer);

            // The document must be closed before reading the stream, because closing is what makes
            // the writer finish the PDF.
            doc.Close();


            //Create array with the complete document
            byte[] bytes = memoryStream.ToArray();


            CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
        }

        /// <summary>
        /// Same layout as GenerarPDF, but the finished bytes are returned to the caller instead of
        /// saved.
        /// </summary>
        public byte[] GenerarPDFAPI()
        {
            SettingsController contrSettings = new SettingsController();
            //Create memory stream for PDF
            MemoryStream memoryStream = new MemoryStream();
            //set the pages
            Document doc = new Document(PageSize.A4);
            //open memory stream as PDF
            PdfWriter writer = PdfWriter.GetInstance(doc, memoryStream);
            // Shows the window as days, hours, minutes and seconds, for example "1d 2h 5m 0s".
            TimeSpan diferenciaTemps = Final - Inici;
            string duracio = diferenciaTemps.Days + "d " + diferenciaTemps.Hours + "h " + diferenciaTemps.Minutes + "m " + diferenciaTemps.Seconds + "s";


            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, contrSettings.ObtenirFabrica(), duracio, DadesGeneriques);

            var linecharts = new List<CreadorPDF.Linechart>
            {

                new CreadorPDF.Linechart {TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart {Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int) e.Valor}).ToList()},

                new CreadorPDF.Linechart {TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart {Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.ProductesTotals}).ToList()}
            };

            doc.Open();
            doc.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;
            //Crear la portada
            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), duracio, contrSettings.ObtenirFabrica());
            //Crear indexos
            CrearIndex(doc, cb, writer);
            //Afegir logo
            CreadorPDF.AddLogoText(doc, Inici, Final, duracio, cb, writer);

            // Variable per passar als metodes del creador de PDF
            double duracioTotal = diferenciaTemps.TotalMilliseconds;
            // The vertical cursor is shared by ref across all sections, as in GenerarPDF.
            float height = 700;


            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            // Fragments de temps 
            var fragmentsTemps = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            CreadorPDF.AddDadesTable(doc, Inici, Final, ref height, cb, duracio, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().ProductesTotals, Estats.Max(e => e.RebuigTotal), Recursos.Idioma.CaixesTotals,
                OeeGeneral, OeeIntern, false);


            // Diagrama de barra
            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, duracio, duracioTotal,
                ref height, fragmentsTemps, cb, Recursos.Idioma.Producte, writer);

            // Diagrama de linies amb fragments de temps
            foreach (var linechart in linecharts)
            {
                CreadorPDF.AddLinechart(doc, linechart.LlistaLinechart, Inici, Final, duracio, true, false, false, duracioTotal, ref height, fragmentsTemps, cb, linechart.TitolGrafica, writer);
            }


            // Diagrama de barra
            CreadorPDF.AddBarchart(doc, Inici, Final, duracio, duracioTotal, ref height, fragmentsTemps, cb, Recursos.Idioma.MaquinaEstats, writer);

            // Diagrama de pastis
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
            {
                Estat = e.Estat,
                EstatId = e.EstatId,
                Duracio = e.Duracio,
                Color = e.Color,
                Percentatge = e.Percentatge
            }).ToList(), doc, Inici, Final, duracio, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);


            // Diagrama OEE

            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, duracio, ref height, cb, writer, Estats.Max(e => e.ProductesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), Estats.Max(e => e.RebuigTotal), false);



            // Diagrama de barra
            CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracioTotal, ref height, fragmentsTemps, cb, duracio, Recursos.Idioma.GraficaAlarmes, writer);

            // Diagrama Dounut
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
            {
                Estat = e.Estat,
                Descripcio = e.Descripcio,
                AlarmaId = e.AlarmaId,
                Color = e.Color,
                Percentatge = e.Percentatge,
                Quantitat = e.Quantitat
            }).ToList(), doc, Inici, Final, duracio, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            // Taula de temps d'alarmes
            CreadorPDF.AddAlarmesTablePnP(doc, Inici, Final, ref height, cb, duracio, Recursos.Idioma.LlistatAlarmes, writer);

            // Closing the document finishes the PDF in memory before ToArray copies it out.
            doc.Close();


            //Create array with the complete document
            byte[] bytes = memoryStream.ToArray();

            return bytes;
        }

        /// <summary>
        /// Writes the index page. The 8 blank lines push the entries below the title. The entries
        /// follow the order in which the report methods add their sections, and the numbers passed
        /// with them are constants rather than values computed from the layout. NewPage makes the
        /// report content start on a fresh page.
        /// </summary>
        private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
        {
            CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);

            float height = 645;

            for (int i = 0; i < 8; i++)
            {
                CreadorPDF.AfegirSaltLinia(doc);
            }


            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref height, 3, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref height, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref height, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ProductesTotals, ref height, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref height, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref height, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref height, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref height, 6, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref height, 6, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref height, 6, writer);
            doc.NewPage();
        }

        /// <summary>
        /// Returns a status snapshot of one line for the last day. If the table has no data newer
        /// than one day, the defaults (all flags false, zero counts) are returned and no state
        /// query is run.
        /// </summary>
        public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
        {
            InformacioMaquina24Hores informacioMaquina = new InformacioMaquina24Hores
            {
                Nom = nomMaquina,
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

            // Comprovem si la màquina ha enviat informació les últimes 24 hores per agilitzar la crida a les dades a mostrar
            Linia l = new Linia
            {
                Nom = nomMaquina,
                IniciStr = DateTime.Now.AddDays(-1).ToString(),
                FinalStr = DateTime.Now.ToString(),
                IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
                FinalAnteriorStr = DateTime.Now.ToString(),
                TipusMaquina = "Linia",
                IdMaquina = idMaquina
            };

            // ObtenirIntervalDB is called only to learn DataMaxima, which decides whether the
            // heavier ObtenirInfoMaquina call is worth making.
            l.ObtenirIntervalDB();
            if (l.DataMaxima > DateTime.Now.AddDays(-1))
            {
                // Shift 0 loads the whole last day without a time-of-day filter.
                l.ObtenirInfoMaquina(0);

                if (l.Estats.Count() > 0)
                {
                    // Fem la crida a tots les dades
                    informacioMaquina = new InformacioMaquina24Hores
                    {
                        Nom = l.Nom,
                        Cadencia = l.Cadencies.Average(c => c.Valor),
                        ProductesTotals = l.Estats.Max(e => e.ProductesTotals),
                        HoraActualitzacio = l.Estats.Last().Final.ToString(),
                        ProducteActual = l.Estats.Last().Producte,
                        Desconegut = l.Estats.Last().EstatId == 0,
                        Esperant = l.Estats.Last().EstatId == 1,
                        Aturat = l.Estats.Last().EstatId == 2,
                        Restablint = l.Estats.Last().EstatId == 3,
                        Funcionament = l.Estats.Last().EstatId == 4,
                        CanviDeFormat = l.Estats.Last().EstatId == 5,
                        Interromput = l.Estats.Last().EstatId == 6,
                        Retingut = l.Estats.Last().EstatId == 7,
                        Estat = l.Estats.Last().Estat,
                        UrlAxxon = l.Estats.Last().EnllacVideo
                    };

                }
                else
                {
                    // Without states, the video link points at the current time instead of at the
                    // last state.
                    informacioMaquina.UrlAxxon = l.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
                }

                // Fem la crida a les alarmes
                if (l.Alarmes.Count() > 0)
                {
                    informacioMaquina.NumeroAlarmes = l.Alarmes.Count();
                }
                else
                {
                    informacioMaquina.NumeroAlarmes = 0;
                }
            }

            return informacioMaquina;
        }

        #region Propietats

        public List<EstatLinia> Estats { get; set; }
        public List<Alarma> Alarmes { get; set; }
        public List<EstadistiquesEstat> EstatsFrequents { get; set; }
        public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

        public List<Alimentacio> LlistaAlimentacio { get; set; }
        public List<Strapex> LlistaStrapex { get; set; }

        public DadesLinia DadesGenerals { get; set; }

        public LiniaGeneral.CaixesLinies CaixesTotalsLinia { get; set; }

        /// <summary>
        /// State row for a line: ProductesTotals and RebuigTotal are running counters.
        /// ProductesActuals and ConveyorStatus are 0 when the table lacks those columns.
        /// </summary>
        public class EstatLinia : EstatMaquina
        {
            public int ProductesTotals { get; set; }
            public int RebuigTotal { get; set; }
            public int ProductesActuals { get; set; }
            public int ConveyorStatus { get; set; }
        }

        #endregion

        #region Clases

        /// <summary>
        /// Line-level summary: cadences are averages of positive samples times 60, and
        /// CadenciaMitja copies CadenciaInfeed. CaixesTotals comes from the infeed, and
        /// RebuigTotals sums the strapex rejects.
        /// </summary>
        public class DadesLinia
        {
            public double CadenciaInfeed { get; set; }
            public double CadenciaOutfeed { get; set; }
            public double CadenciaStrapex1 { get; set; }
            public double CadenciaStrapex2 { get; set; }
            public double CadenciaStrapex3 { get; set; }
            public int CaixesTotals { get; set; }
            public int RebuigTotals { get; set; }
            public double CadenciaMitja { get; set; }
        }

        #endregion

        /// <summary>
        /// Read-only window filter passed by ref through the sub-machine loaders. It is replaced as
        /// a whole rather than changed field by field; torn 0 means no shift filter.
        /// </summary>
        public struct Filtre
        {
            public Filtre(string inici, string final, string iniciAnterior, string finalAnterior, int torn = 0)
            {
                this.inici = inici;
                this.final = final;
                this.iniciAnterior = iniciAnterior;
                this.finalAnterior = finalAnterior;
                this.torn = torn;
            }

            public string inici { get; }
            public string final { get; }
            public string iniciAnterior { get; }
            public string finalAnterior { get; }
            public int torn { get; }
        }

        /// <summary>
        /// Reads the sub-machines whose MaquinaPare is idMaquina and fills the passed linia with
        /// them. Tipus 1008 rows become Alimentacio entries, tipus 1007 rows become Strapex
        /// entries, and any other tipus is ignored. It then computes the line-level box counts and
        /// cadences and returns a one-item list holding that same linia. filtre is passed by ref to
        /// each factory, so each call sees the filter as left by the previous one.
        /// </summary>
        public static List<Linia> ObtenirSubmaquines(int idMaquina, string nomMaquina, ref Filtre filtre, Linia linia, bool check = false)
        {
            List<Linia> linies = new List<Linia>();

            // Hay que obtener todas las alimentaciones y strapex de la maquina para rellenar los el resumen de los datos de todas las alimentaciones y strapex

            string query = String.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaPare = {0};", idMaquina);
            using (SqlConnection connection = new SqlConnection(Sessio.GetConnexio()))
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // The cast requires Tipus to be a non-null int column, or the cast throws.
                    int tipus = (int)reader["Tipus"];
                    if (tipus == 1008)
                    {
                        linia.LlistaAlimentacio.Add(Alimentacio.ObtenirAlimentacio(reader, nomMaquina, ref filtre, check));
                    }
                    else if (tipus == 1007)
                    {
                        linia.LlistaStrapex.Add(Strapex.ObtenirStrapex(reader, nomMaquina, ref filtre, check));
                    }
                }
            }

            // Box counts and general data are computed only after the reader loop, because both
            // read LlistaAlimentacio and LlistaStrapex, which must be complete by then.
            linia.CalcularCaixesTotalsLinia(linia);

            linia.CalcularDadesGeneralsLinia();
            linies.Add(linia);

            return linies;
        }

        /// <summary>
        /// Builds a sub-line named "&lt;parent&gt;_&lt;row Nom&gt;" from a CFG row and loads it.
        /// With check set, the requested window is checked and then loaded. Otherwise, if the table
        /// has data, the window becomes the last day up to DataMaxima and the previous window
        /// becomes the full DataMinima–DataMaxima range. When neither branch runs, nothing is
        /// loaded.
        /// </summary>
        private static Linia ObtenirLinia(SqlDataReader reader, string nomMaquina, ref Filtre filtre, bool check = false)
        {
            Linia linia = new Linia
            {
                IdMaquina = (int)reader["Id"],
                Nom = nomMaquina + "_" + (string)reader["Nom"],
                IniciStr = filtre.inici,
                FinalStr = filtre.final,
                IniciAnteriorStr = filtre.iniciAnterior,
                FinalAnteriorStr = filtre.finalAnterior,
                TipusMaquina = "Linia"
            };

            linia.ObtenirIntervalDB();
            if (check)
            {
                linia.ComprovarInterval();
                linia.ObtenirInfoMaquina(filtre.torn);
            }
            else if (linia.DataMaxima != new DateTime())
            {
                linia.FinalStr = linia.DataMaxima.ToString();
                linia.IniciStr = linia.Final.AddDays(-1).ToString();
                linia.IniciAnteriorStr = linia.DataMinima.ToString();
                linia.FinalAnteriorStr = linia.DataMaxima.ToString();
                linia.ObtenirInfoMaquina(filtre.torn);
            }

            // The filter is rebuilt from the line's final window strings, so the caller sees any
            // window chosen above. DateTime.Parse throws if any of these strings cannot be parsed.
            filtre = new Filtre(DateTime.Parse(linia.IniciStr).ToString(), DateTime.Parse(linia.FinalStr).ToString(), DateTime.Parse(linia.IniciAnteriorStr).ToString(), DateTime.Parse(linia.FinalAnteriorStr).ToString(), filtre.torn);
            return linia;
        }

        /// <summary>
        /// Sets CaixesTotalsLinia on the instance it is called on from the first infeed. If that
        /// infeed's name contains "1", the labels are L1/L2, otherwise L3/L4. The counts come from
        /// its last state's CaixesTotals_L1 and CaixesTotals_L2.
        /// </summary>
        private void CalcularCaixesTotalsLinia(Linia linia)
        {
            LiniaGeneral.CaixesLinies caixes = new LiniaGeneral.CaixesLinies();

            if (linia.LlistaAlimentacio.Count > 0 && linia.LlistaAlimentacio.FirstOrDefault().Estats.Count > 0)
            {
                caixes.NomLinia_1 = "L" + (linia.LlistaAlimentacio.FirstOrDefault().Nom.Contains("1") ? 1 : 3).ToString();
                caixes.NomLinia_2 = "L" + (linia.LlistaAlimentacio.FirstOrDefault().Nom.Contains("1") ? 2 : 4).ToString();

                caixes.CaixesTotals_1 = linia.LlistaAlimentacio.FirstOrDefault().Estats.Count() > 0 ? linia.LlistaAlimentacio.FirstOrDefault().Estats.LastOrDefault().CaixesTotals_L1 : 0;
                caixes.CaixesTotals_2 = linia.LlistaAlimentacio.FirstOrDefault().Estats.Count() > 0 ? linia.LlistaAlimentacio.FirstOrDefault().Estats.LastOrDefault().CaixesTotals_L2 : 0;
            }
            else
            {
                // The null-conditional keeps this branch from throwing when there is no infeed. In
                // that case the labels fall back to L3/L4 with zero boxes.
                caixes.NomLinia_1 = "L" + (linia.LlistaAlimentacio.FirstOrDefault()?.Nom.Contains("1") == true ? 1 : 3).ToString();
                caixes.NomLinia_2 = "L" + (linia.LlistaAlimentacio.FirstOrDefault()?.Nom.Contains("1") == true ? 2 : 4).ToString();
                caixes.CaixesTotals_1 = 0;
                caixes.CaixesTotals_2 = 0;
            }

            CaixesTotalsLinia = caixes;
        }
    }
}
