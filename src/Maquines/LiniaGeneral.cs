/*
 * Gathers a line's data from its child units and turns it into totals, percentages, OEE inputs,
 * charts and PDF reports. ObtenirInfoMaquina runs the pipeline. It loads the feed (Alimentacio)
 * and strapping (Strapex) units registered under IdMaquina, derives per-line stop times and box
 * counts from every unit whose name contains "Infeed", and sums the Strapex stop counters. It then
 * builds the cadence charts and fills the global totals plus the no-read and alarm percentages.
 * Estats, Cadencies, the Llista* lists and the statistics lists live on the instance and are only
 * appended to, so running a step twice on one instance adds its data twice. OEE, frequency
 * statistics and both PDF builders read those lists afterwards.
 */
using IoT_Web.Charts;
using IoT_Web.Models;
using static IoT_Web.Models.HomeModel;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using static iTextSharp.text.pdf.AcroFields;
using static IoT_Web.CreadorPDF;

namespace IoT_Web.Maquines
{
    public class LiniaGeneral : Maquina
    {
        /// <summary>
        /// Machine states of the whole line; CalcularDadesGenerals appends the states of every
        /// Infeed unit that has states, and ObtenirLlistaEstatsBD appends rows read from the line's
        /// own table.
        /// </summary>
        public List<EstatMaquina> Estats { get; set; }
        public List<Alarma> Alarmes { get; set; }
        public List<EstadistiquesEstat> EstatsFrequents { get; set; }
        public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
        /// <summary>
        /// The lists below are filled by the ObtenirInfoMaquina pipeline, and the constructor
        /// creates most of them empty so the steps can append to them without null checks.
        /// </summary>
        public List<Linia> Linies { get; set; }

        public List<Alimentacio> LlistaAlimentacio { get; set; }
        public List<Strapex> LlistaStrapex { get; set; }
        public DadesGenerals DadesGlobalsLinia { get; set; }
        public ConjuntCadenciesLiniaCharts ChartCadencies { get; set; }
        public ConjuntProductesLiniaGeneralCharts ChartsProductes { get; set; } 
        public List<Alimentacio.EstadistiquesNoRead> PercentatgesNoReads { get; set; }
        public List<Alimentacio.EstadistiquesNoRead> PercentatgesAlarmes { get; set; }
        /// <summary>
        /// One entry per Infeed unit, each covering two lines, holding the total time its NoBox
        /// flags were set.
        /// </summary>
        public List<TempsLinies> TempsLinesSenseCaixes { get; set; }
        /// <summary>
        /// One entry per Infeed unit, each covering two lines, holding the total time its
        /// StockSignal flags were set.
        /// </summary>
        public List<TempsLinies> TempsLinesParadesDrabetec { get; set; }

        /// <summary>
        /// One entry per Infeed unit, each covering two lines, holding the box counters of that
        /// unit's last state.
        /// </summary>
        public List<CaixesLinies> LlistaCaixesTotals { get; set; }
        /// <summary>
        /// Running sum of the stop counters of every Strapex unit, built by
        /// CalcularEstadistiquesParadesGeneral.
        /// </summary>
        public Strapex.EstadistiquesParades EstatsParades { get; set; }
        public ConjuntProductesTotalsStrapexCharts ChartCaixesTotals { get; set; }
        public string LiniaJson { get; set; }

        /// <summary>
        /// ChartCadencies and ChartsProductes are not created here; ChartCadencies is assigned
        /// inside ObtenirInfoMaquina before anything in this class reads it.
        /// </summary>
        public LiniaGeneral()
        {
            Estats = new List<EstatMaquina>();
            Alarmes = new List<Alarma>();
            EstatsFrequents = new List<EstadistiquesEstat>();
            AlarmesFrequents = new List<EstadistiquesAlarma>();
            Linies = new List<Linia>();
            LlistaAlimentacio = new List<Alimentacio>();
            LlistaStrapex = new List<Strapex>();
            DadesGlobalsLinia = new DadesGenerals();
            PercentatgesNoReads = new List<Alimentacio.EstadistiquesNoRead>();
            PercentatgesAlarmes = new List<Alimentacio.EstadistiquesNoRead>();
            TempsLinesSenseCaixes = new List<TempsLinies>();
            TempsLinesParadesDrabetec = new List<TempsLinies>();
            EstatsParades = new Strapex.EstadistiquesParades();
            LlistaCaixesTotals = new List<CaixesLinies>();
            ChartCaixesTotals = new ConjuntProductesTotalsStrapexCharts();
        }

        /// <summary>
        /// The steps run in a required order. ObtenirMaquines must fill LlistaAlimentacio and
        /// LlistaStrapex before the per-line calculations iterate them. ChartCadencies must be
        /// assigned before CalcularDadesGenerals, which reads ChartCadencies.Charts2Infeed for the
        /// maximum cadence and would fail on a null reference otherwise. The filter and check flag
        /// are handed only to ObtenirMaquines.
        /// </summary>
        public void ObtenirInfoMaquina(Linia.Filtre filtre, bool check = false)
        {
            ObtenirMaquines(filtre, check);
            ObtenirCadenciaPerHora();
            CalcularTempsLiniesSenseCaixesRebudes();
            CalcularCaixesTotalsRebudesPerLinia();
            CalcularTempsLiniesParadesDrabetec();
            CalcularEstadistiquesParadesGeneral();

            ChartCadencies = new ConjuntCadenciesLiniaCharts(this, Inici, Final);
           
            var llistaEstats = CalcularDadesGenerals();
        }

        /// <summary>
        /// Adds each Strapex unit's four stop counters onto EstatsParades without resetting it
        /// first, so a second call on the same instance adds every counter again.
        /// </summary>
        private void CalcularEstadistiquesParadesGeneral()
        {
            foreach (Strapex str in LlistaStrapex)
            {
                EstatsParades.Transport_Error += str.EstatsParades.Transport_Error;
                EstatsParades.Labeller_App_Error += str.EstatsParades.Labeller_App_Error;
                EstatsParades.Strappex_Error += str.EstatsParades.Strappex_Error;
                EstatsParades.PopUpPDB_active += str.EstatsParades.PopUpPDB_active;
            }
        }

        /// <summary>
        /// count starts at 1 and steps by 2 because each Infeed unit carries two lines: the first
        /// unit yields L1/L2, the second L3/L4, and so on, in LlistaAlimentacio order.
        /// </summary>
        private void CalcularTempsLiniesSenseCaixesRebudes()
        {
            var count = 1;
            foreach (var ox in LlistaAlimentacio.Where(a => a.Nom.Contains("Infeed")))
            {
                TempsLinesSenseCaixes.Add(CalcularTempsNoRebudaCaixes(ox, count));
                count += 2;
            }
        }

        /// <summary>
        /// Same numbering as the other per-line loops (1, 3, 5…), so the entries of the three
        /// per-line lists line up index by index.
        /// </summary>
        private void CalcularTempsLiniesParadesDrabetec()
        {
            var count = 1;
            foreach (var ox in LlistaAlimentacio.Where(a => a.Nom.Contains("Infeed")))
            {
                TempsLinesParadesDrabetec.Add(CalcularTempsParadesLiniaDrabetec(ox, count));
                count += 2;
            }
        }

        /// <summary>
        /// Only units whose name contains "Infeed" are counted, and the same L1/L2, L3/L4 naming is
        /// used as in the stop-time lists.
        /// </summary>
        private void CalcularCaixesTotalsRebudesPerLinia()
        {
            var count = 1;
            foreach (var ox in LlistaAlimentacio.Where(a => a.Nom.Contains("Infeed")))
            {
                LlistaCaixesTotals.Add(CalcularCaixesTotalsLinia(ox, count));
                count += 2;
            }
        }

        /// <summary>
        /// The box counters are cumulative, so the last state of the unit gives the totals for the
        /// period. A unit with no states reports 0 for both lines instead of calling LastOrDefault
        /// on an empty list.
        /// </summary>
        private CaixesLinies CalcularCaixesTotalsLinia(Alimentacio alimentacio, int count)
        {
            var cx = new CaixesLinies();

            cx.NomLinia_1 = "L" + count;
            cx.NomLinia_2 = "L" + (count + 1);
            // Count() > 0 guarantees LastOrDefault returns an element, so reading CaixesTotals_L1
            // cannot hit a null here.
            cx.CaixesTotals_1 = alimentacio.Estats.Count() > 0 ? alimentacio.Estats.LastOrDefault().CaixesTotals_L1 : 0;
            cx.CaixesTotals_2 = alimentacio.Estats.Count() > 0 ? alimentacio.Estats.LastOrDefault().CaixesTotals_L2 : 0;

            return cx;
        }

        /// <summary>
        /// Sums the ticks of every state whose NoBox flag for that line is set and wraps the result
        /// in a TimeSpan. For example, flagged states of 5 min and 3 min give 8 min. No matching
        /// states give TimeSpan.Zero.
        /// </summary>
        private TempsLinies CalcularTempsNoRebudaCaixes(Alimentacio alimentacio, int count)
        {
            var linia = new TempsLinies();
            linia.NomLinia_1 = "L" + count;
            linia.NomLinia_2 = "L" + (count+1);
            // Summing Ticks as long avoids the rounding that summing TotalSeconds doubles would
            // introduce.
            linia.TempsParades_1 = new TimeSpan(alimentacio.Estats.Where(e => e.NoBox_L1).Sum(x => x.Duracio.Ticks));
            linia.TempsParades_2 = new TimeSpan(alimentacio.Estats.Where(e => e.NoBox_L2).Sum(x => x.Duracio.Ticks));
            return linia;
        }

        /// <summary>
        /// Same summation as CalcularTempsNoRebudaCaixes but over the StockSignal flags, giving
        /// each line's time while that signal was active.
        /// </summary>
        private TempsLinies CalcularTempsParadesLiniaDrabetec(Alimentacio alimentacio, int count)
        {
            var linia = new TempsLinies();
            linia.NomLinia_1 = "L" + count;
            linia.NomLinia_2 = "L" + (count + 1);
            linia.TempsParades_1 = new TimeSpan(alimentacio.Estats.Where(e => e.StockSignal_L1).Sum(x => x.Duracio.Ticks));
            linia.TempsParades_2 = new TimeSpan(alimentacio.Estats.Where(e => e.StockSignal_L2).Sum(x => x.Duracio.Ticks));
            return linia;
        }

        /// <summary>
        /// Builds the line-wide figures in one pass over the feed units and one over the strapping
        /// units. Boxes, cadence and states come only from Infeed units that have states. Rejects
        /// come only from Strapex units with states. Each unit with alarms adds one alarm entry.
        /// The returned list holds the Strapex states; Infeed states go into Estats instead.
        /// </summary>
        private List<EstatMaquina> CalcularDadesGenerals()
        {
            int caixesTotals = 0;
            int rebuigTotals = 0;
            double cadencies = 0;
            int noReads = 0;
            int brilAnt = 0;
            var llistaEstats = new List<EstatMaquina>();
            int countAlarmes = 0;

            foreach (var alimentacio in LlistaAlimentacio)
            {
                // A unit is included only when its name contains "Infeed" and it has states, so
                // LastOrDefault below always returns an element.
                if (alimentacio.Nom.Contains("Infeed") && alimentacio.Estats.Count > 0)
                {
                    // Each unit's last state holds its cumulative box count, so summing those
                    // gives the line total; for example, last counts of 1200 and 950 give 2150.
                    caixesTotals += alimentacio.Estats.LastOrDefault().CaixesTotals;
                    Cadencies.AddRange(alimentacio.Cadencies);
                    Estats.AddRange(alimentacio.Estats.Cast<EstatMaquina>().ToList());
                    // The line's average cadence is the sum of the per-unit hourly averages,
                    // because the units work in parallel.
                    cadencies += alimentacio.DadesGeneriques.CadenciaMitjaPerHoraDouble;             
                }
                // Entry 0 of each unit's PercentatgesNoReads is treated as the OK count and entry
                // 1 as the not-read count, so units with fewer than two entries are skipped.
                if (alimentacio.Estats.Count > 0 && alimentacio.PercentatgesNoReads.Count > 1)
                {
                    noReads += alimentacio.PercentatgesNoReads[0].QuantitatCaixes;
                    brilAnt += alimentacio.PercentatgesNoReads[1].QuantitatCaixes;
                }
                // Every feed unit with alarms is counted here, whether or not it is an Infeed unit
                // or has states.
                if (alimentacio.Alarmes.Count > 0)
                {
                    // countAlarmes is shared by both loops, so Strapex alarm entries continue the
                    // Id and colour numbering after the feed units.
                    PercentatgesAlarmes.Add(AfegirAlarmes(alimentacio.Alarmes.Count, alimentacio.NomTraduit, countAlarmes));
                    countAlarmes++;
                }
            }
            foreach (var strapex in LlistaStrapex)
            {
                if (strapex.Estats.Count > 0)
                {
                    rebuigTotals += strapex.Estats.LastOrDefault().RebuigTotals;
                    llistaEstats.AddRange(strapex.Estats.Cast<EstatMaquina>().ToList());

                    // Strapex alarms are only counted when the unit also has states, unlike the
                    // feed units above.
                    if (strapex.Alarmes.Count > 0)
                    {
                        PercentatgesAlarmes.Add(AfegirAlarmes(strapex.Alarmes.Count, strapex.NomTraduit, countAlarmes));
                        countAlarmes++;
                    }
                }
            }
            // The first argument is the sum of both counts, so the two percentages are shares of
            // OK plus not-read boxes and together make 100 when the sum is non-zero.
            ObtenirPercentatgesNoReads(noReads+brilAnt, noReads, brilAnt);
            // Percentages must be computed before the sort below; the sort keeps each entry's Id
            // and colour, so colours stay tied to machines after reordering.
            CalcularPercentatgesAlarmes();
            DadesGlobalsLinia.CaixesTotals = caixesTotals;
            DadesGlobalsLinia.RebuigTotals = rebuigTotals;
            DadesGlobalsLinia.CadenciaMitja = Math.Round(cadencies,2);
            // The maximum cadence is the largest Y value of the last chart in Charts2Infeed, or 0
            // when that chart has no points.
            DadesGlobalsLinia.CadenciaMaxima  = ChartCadencies.Charts2Infeed.LastOrDefault().YAxis.Count() >0 ? ChartCadencies.Charts2Infeed.LastOrDefault().YAxis.Max() : 0;
            PercentatgesAlarmes = PercentatgesAlarmes.OrderByDescending(x => x.QuantitatCaixes).ToList();
            return llistaEstats;
        }

       

        /// <summary>
        /// Builds hourly production buckets from Estats. States are grouped by calendar day and
        /// then by hour of Inici, and each bucket's value is the sum of ProductesFabricatsEstat.
        /// Each bucket starts at its first state's Inici and ends where the next bucket starts; the
        /// last one ends at Final. For example, states at 08:10, 08:40 and 09:05 give buckets
        /// 08:10–09:05 and 09:05–Final. GroupBy keeps first-appearance order, so buckets are
        /// chronological only if Estats is sorted by Inici.
        /// </summary>
        private void ObtenirCadenciaPerHoraPerEstats()
        {
            var estats = from e in Estats
                           group e by e.Inici.Date into estatPerDia
                            select estatPerDia;
            List<Cadencia> cadencies = new List<Cadencia>();
            foreach (var estatPerDia in estats)
            {
               var estatPerHora = from e in estatPerDia
                                 group e by e.Inici.Hour into estatHora
                                 select estatHora;
                foreach (var es in estatPerHora)
                {
                    var cad = new Cadencia()
                    {
                        Inici = es.FirstOrDefault().Inici,
                        Valor = es.Sum(x => x.ProductesFabricatsEstat)
                    };
                    if (cadencies.Count() > 0)
                    {
                        // Closes the previous bucket at the start of the new one, so buckets meet
                        // without gaps even when an hour has no states.
                        cadencies.LastOrDefault().Final = cad.Inici;
                    }
                    cadencies.Add(cad);
                }
            }

            // With no states, a single zero-value bucket stamped at the current time is added so
            // the chart always receives at least one point.
            if (cadencies.Count()>0)
            {
                cadencies.Last().Final = Final;
            }else
            {
                Cadencia c = new Cadencia();
                c.Inici = DateTime.Now;
                c.Final = DateTime.Now;
                c.Valor = 0;
                cadencies.Add(c);
            }

            ChartCadencies.ChartCadencies = new ConjuntProductesTotalsStrapexCharts(cadencies, Inici, Final, Recursos.Idioma.CaixesTotals);


        }

        /// <summary>
        /// Each entry's Percentatge becomes its alarm count over the sum of all counts, rounded to
        /// 2 decimals; counts of 3 and 1 give 75 and 25. Entries are only added for units with at
        /// least one alarm, so the total is positive whenever the list is not empty and the
        /// division never sees 0.
        /// </summary>
        private void CalcularPercentatgesAlarmes()
        {
            double PercentatgesAlarmesTotal = PercentatgesAlarmes.Sum(x => x.QuantitatCaixes);
            foreach (var percen in PercentatgesAlarmes)
            {
                percen.Percentatge = Math.Round((percen.QuantitatCaixes / PercentatgesAlarmesTotal) * 100, 2);
            }
        }

        /// <summary>
        /// Builds one alarm-share entry reusing the no-read statistics type, with the alarm count
        /// stored in QuantitatCaixes. The counter is both the Id and the index into LlistaColors,
        /// so that list needs at least as many colours as there are units with alarms.
        /// </summary>
        private Alimentacio.EstadistiquesNoRead AfegirAlarmes(int numAlarmes, string nomMaquina, int contador)
        {
            Alimentacio.EstadistiquesNoRead alarmes = new Alimentacio.EstadistiquesNoRead();
            alarmes.Id = contador;
            alarmes.Nom = Recursos.Idioma.Alarmes +" "+ nomMaquina;
            alarmes.Color = LlistaColors[contador];
            // The percentage stays 0 until CalcularPercentatgesAlarmes divides by the total once
            // every entry has been added.
            alarmes.Percentatge = 0;
            alarmes.QuantitatCaixes = numAlarmes;
            return alarmes;
        }

        /// <summary>
        /// Adds exactly two entries, OK (Id 0) and not read (Id 1), with fixed colours. Each
        /// percentage is its count over caixesTotals rounded to 2 decimals; 90 OK and 10 not read
        /// give 90 and 10. A zero total yields 0 for both instead of dividing by zero.
        /// </summary>
        private void ObtenirPercentatgesNoReads(double caixesTotals, double caixesOk, double caixesNoRead)
        {
            Alimentacio.EstadistiquesNoRead ok = new Alimentacio.EstadistiquesNoRead();
            ok.Id = 0;
            ok.Nom = Recursos.Idioma.CaixesTotals + " OK";
            ok.Color = "#FFC300";
            ok.Percentatge = caixesTotals > 0 ? Math.Round( caixesOk / caixesTotals * 100, 2) : 0;
            ok.QuantitatCaixes = (int)(caixesOk);
            PercentatgesNoReads.Add(ok);

            Alimentacio.EstadistiquesNoRead noRead = new Alimentacio.EstadistiquesNoRead();
            noRead.Id = 1;
            noRead.Nom = Recursos.Idioma.NoLlegits;
            noRead.Color = "#C70039";
            noRead.Percentatge = caixesTotals > 0 ? Math.Round(caixesNoRead / caixesTotals * 100, 2) : 0;
            noRead.QuantitatCaixes = (int)(caixesNoRead);
            PercentatgesNoReads.Add(noRead);
        }


        /// <summary>
        /// Reads every sub-machine row whose MaquinaPare equals IdMaquina. Rows with type code 1008
        /// become Alimentacio units and rows with 1007 become Strapex units; any other type is
        /// skipped. Each call appends to the lists, so calling it again duplicates the units.
        /// </summary>
        public void ObtenirMaquines(Linia.Filtre filtre, bool check=false)
        {
            string query2 = "SELECT * FROM CFG_SubMaquines WHERE MaquinaPare = @MaquinaPare;";
            using (SqlConnection conn = new SqlConnection(InfoSessio.Sessio.GetConnexio()))
            using (SqlCommand command = new SqlCommand(query2, conn))
            {
                // The parent id is sent as a SQL parameter instead of being concatenated into the
                // query text.
                command.Parameters.AddWithValue("@MaquinaPare", IdMaquina);
                conn.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    if ((int)reader["Tipus"] == 1008)
                    {
                        // filtre is passed by ref, so any change a unit factory makes to it is
                        // visible to the units built from later rows.
                        LlistaAlimentacio.Add(Alimentacio.ObtenirAlimentacio(reader, Nom, ref filtre, check));
                    }else if((int)reader["Tipus"] == 1007)
                    {
                        LlistaStrapex.Add(Strapex.ObtenirStrapex(reader, Nom, ref filtre, check));
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Box totals for the two lines fed by one Infeed unit, named L(n) and L(n+1).
        /// </summary>
        public class CaixesLinies
        {
            public string NomLinia_1 { get; set; }
            public int CaixesTotals_1 { get; set; }
            public string NomLinia_2 { get; set; }
            public int CaixesTotals_2 { get; set; }

        }

        /// <summary>
        /// Flag-active time for the two lines fed by one Infeed unit, named L(n) and L(n+1).
        /// </summary>
        public class TempsLinies
        {
            public string NomLinia_1 { get; set; }
            public TimeSpan TempsParades_1 { get; set; }
            public string NomLinia_2 { get; set; }
            public TimeSpan TempsParades_2 { get; set; }
        }

        /// <summary>
        /// Line-wide summary values; CalcularDadesGenerals sets boxes, rejects, average cadence
        /// rounded to 2 decimals, and maximum cadence.
        /// </summary>
        public class DadesGenerals
        {
            public int CaixesTotals { get; set; }
            public int RebuigTotals { get; set; }
            public double CadenciaMitja { get; set; }
            public int AlarmesTotals { get; set; }
            public double CadenciaMaxima { get; set; }
        }

        /// <summary>
        /// State row of the line's own table, carrying the cumulative box and reject counters and
        /// the reject and warning ids read from the database.
        /// </summary>
        public class EstatLiniaGeneral : EstatMaquina
        {
            public int CaixesTotals { get; set; }
            public int RebuigTotals { get; set; }
            public int RebuigId { get; set; }
            public int WarningId { get; set; }
        }

        /// <summary>
        /// Runs two OEE calculations in sequence on the shared _calculOEE field, first the general
        /// one and then the internal one. Each result is copied out before the field is replaced,
        /// so the order of the assignments matters.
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
        /// DuracioTotal and TempsDisponible are in seconds while TempsExecute is in minutes.
        /// Available time is the summed duration of states with EstatId 3, 4, 5 or 6, and execute
        /// time is that of EstatId 4. Product counts are fixed at 0.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEE()
        {
            DadesCalculOEE dades = new DadesCalculOEE();

            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = 0;
            dades.ProductesRebutjats = 0;
            dades.CapaitatProductiva = CapacitatProductiva;
            return dades;
        }

        /// <summary>
        /// Unlike ObtenirDadesOEE, available time here is the whole window minus the time in
        /// EstatId 6; an 8 h window with 1 h in that state gives 28800 − 3600 = 25200 s. The other
        /// values are filled the same way.
        /// </summary>
        public DadesCalculOEE ObtenirDadesOEEIntern()
        {
            DadesCalculOEE dades = new DadesCalculOEE();

            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = 0;
            dades.ProductesRebutjats = 0;
            dades.CapaitatProductiva = CapacitatProductiva;
            return dades;
        }

        /// <summary>
        /// Collects the distinct ProducteId values, lets AssignarColorProducte give them colours,
        /// then copies each colour onto its states. The lookup uses the indexer without the
        /// ContainsKey check used elsewhere, so every ProducteId must have an entry in
        /// InfosProductes by then.
        /// </summary>
        private void ObtenirColorProductes()
        {
            var listaProductes = Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList();
            AssignarColorProducte(listaProductes);
            foreach (var estat in Estats)
            {
                estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
            }
        }

        /// <summary>
        /// Builds the state query for the line's table. Shift 0 selects every row that overlaps the
        /// Inici–Final window: it started or ended after Inici, and started or ended before Final.
        /// Any other shift first applies the same window in a CTE, then keeps rows whose start time
        /// of day lies inside the shift. Dates are written as yyyy-MM-dd HH:mm:ss and parsed with
        /// style 120.
        /// </summary>
        private string CrearQuery(int torn)
        {
            if (torn == 0)
            {
                return $"SELECT * FROM {Nom} WHERE (Inici >= " +
                        $"Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= " +
                        $"Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= " +
                        $"Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= " +
                        $"Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) ORDER BY Inici";
            }
            else
            {
                // IntervalTorn returns the shift start and gives the shift end through final.
                var torns = sessio.IntervalTorn(torn, out TimeSpan final);
                // When the shift start is after its end, the shift crosses midnight, so the two
                // time-of-day bounds are joined with OR. For a 22:00–06:00 shift the filter is
                // temps >= 22:00 OR temps <= 06:00; for 06:00–14:00 it is an AND.
                return "WITH CTE AS (" +
                    $"SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, RebuigId, WarningId, CaixesTotals, RebuigTotal, " +
                    $"AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM {Nom} " +
                    $"WHERE (Inici >= Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final >= " +
                        $"Convert(datetime, '{Inici.ToString("yyyy-MM-dd HH:mm:ss")}', 120)) AND (Inici <= " +
                        $"Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120) OR Final <= " +
                        $"Convert(datetime, '{Final.ToString("yyyy-MM-dd HH:mm:ss")}', 120))" +
                $") SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, RebuigId, WarningId, CaixesTotals, RebuigTotal, " +
                    $"AlarmaId, EnllacVideo, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM CTE " +
                $"WHERE [temps] >= '{torns.ToString()}' {(torns <= final ? "AND" : "OR")} [temps] <= '{final.ToString()}' ORDER BY Inici";
            }
        }

        /// <summary>
        /// Reads state rows into Estats, resolving names, colours and products, and turns the
        /// cumulative box and reject counters into per-state values. The very first row (while
        /// Estats is empty) only records a baseline in the previous* variables and is stored with
        /// zero counts. Later rows with a non-zero EstatId pass their counters through
        /// CalcularProductesTotals with that baseline, and rows with EstatId 0 are stored with zero
        /// counts.
        /// </summary>
        private void ObtenirLlistaEstatsBD(string query)
        {
            bool hasCaixesTotals = false;
            bool hasRebuigTotals = false;
            int previousCaixesTotals = 0;
            int previousRebuigTotals = 0;

            using (SqlConnection conn = new SqlConnection(ConexioStr))
            using (SqlCommand command = new SqlCommand(query, conn))
            {
                conn.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var estatLinia = new EstatLiniaGeneral
                    {
                        Inici = (DateTime)reader["Inici"],
                        Duracio = (TimeSpan)reader["Duracio"],
                        Final = (DateTime)reader["Final"],
                        EstatId = Convert.ToInt32((Byte)reader["EstatId"]),
                        InfoId = (short)reader["InfoId"],
                        RebuigId = (short)reader["RebuigId"],
                        AlarmaId = (short)reader["AlarmaId"],
                        WarningId = (short)reader["WarningId"],
                        CaixesTotals = (int)reader["CaixesTotals"],
                        RebuigTotals = (int)reader["RebuigTotal"],
                        Visible = true
                    };
                    // The video link points 30 seconds before the state starts, with the timestamp
                    // written as semicolon-separated fields appended to EnllacAxxonBase.
                    estatLinia.EnllacVideo = EnllacAxxonBase + estatLinia.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");
                    if (InfosEstats.ContainsKey(estatLinia.EstatId))
                    {
                        estatLinia.Estat = InfosEstats[estatLinia.EstatId].Nom;
                        estatLinia.Color = InfosEstats[estatLinia.EstatId].Color;
                    }
                    if (InfosDescripcions.ContainsKey(estatLinia.InfoId))
                    {
                        estatLinia.Info = InfosDescripcions[estatLinia.InfoId].Descripcio;
                    }
                    if (InfosProductes.ContainsKey(estatLinia.ProducteId))
                    {
                        estatLinia.Producte = InfosProductes[estatLinia.ProducteId].Nom;
                        estatLinia.ColorProducte = InfosProductes[estatLinia.ProducteId].Color;
                    }
                    else
                    {
                        estatLinia.Producte = estatLinia.ProducteId;
                        estatLinia.ColorProducte = "orange";
                    }
                    // The baseline test looks at the shared Estats list, so if Estats already
                    // holds entries when this runs, the first row is not treated as the baseline.
                    if (Estats.Count() > 0)
                    {
                        if (!estatLinia.EstatId.Equals(0))
                        {
                            // The has* flags and previous* values are passed by ref so the running
                            // state carries from one row to the next.
                            estatLinia.CaixesTotals = CalcularProductesTotals(0, estatLinia.CaixesTotals, ref hasCaixesTotals, ref previousCaixesTotals);
                            estatLinia.RebuigTotals = CalcularProductesTotals(0, estatLinia.RebuigTotals, ref hasRebuigTotals, ref previousRebuigTotals);
                            estatLinia.ProductesFabricatsEstat = estatLinia.CaixesTotals;
                            estatLinia.ProductesRebuigEstat = estatLinia.RebuigTotals;
                        }
                        else
                        {
                            estatLinia.ProductesFabricatsEstat = 0;
                            estatLinia.ProductesRebuigEstat = 0;

                            estatLinia.CaixesTotals = 0;
                            estatLinia.RebuigTotals = 0;
                        }
                    }
                    else
                    {
                        // A baseline is recorded only when the counter is positive; with 0 the
                        // flag stays false.
                        if (estatLinia.CaixesTotals > 0)
                        {
                            hasCaixesTotals = true;
                            previousCaixesTotals = estatLinia.CaixesTotals;
                        }
                        if (estatLinia.RebuigTotals > 0)
                        {
                            hasRebuigTotals = true;
                            previousRebuigTotals = estatLinia.RebuigTotals;
                        }
                        estatLinia.ProductesFabricatsEstat = 0;

                        estatLinia.CaixesTotals = 0;
                        estatLinia.ProductesRebuigEstat = 0;
                        estatLinia.RebuigTotals = 0;
                    }
                   
                    
                    Estats.Add(estatLinia);
                }
            }
        }

        /// <summary>
        /// Clamps the first and last states to the query window, because the overlap query can
        /// return states that start before Inici or end after Final, and recomputes their
        /// durations. A first state 07:50–08:20 with Inici 08:00 becomes 08:00–08:20, lasting 20
        /// min. First() and Last() throw on an empty list, so Estats must not be empty.
        /// </summary>
        private void CorregirEstatsTallats()
        {
            //Control estats inicials donades
            if(Estats.First().Inici < Inici)
            {
                Estats.First().Inici = Inici;
                Estats.First().Duracio = (Estats.First().Final) - (Estats.First().Inici);
            }
            //Control estats finals donades
            if (Estats.Last().Final > Final)
            {
                Estats.Last().Final = Final;
                Estats.Last().Duracio = (Estats.Last().Final) - (Estats.Last().Inici);
            }
        }

        /// <summary>
        /// Groups Estats by EstatId and computes each state's share of time, then keeps the six
        /// largest shares. The total is the span from the earliest Inici to the latest Final, not
        /// the filter window; a 2 h span with 90 min in one state gives 75. Max and Min throw on an
        /// empty list, so Estats must not be empty.
        /// </summary>
        private void ObtenirEstatsFrequents()
        {
            TimeSpan duracioTotal = (Estats.Max(e => e.Final) - Estats.Min(e => e.Inici));
            var estatsFreqGroup = from e in Estats
                                    group e by e.EstatId into estat
                                    select estat;

            foreach (var est in estatsFreqGroup)
            {
                EstadistiquesEstat estadistiques = new EstadistiquesEstat();
                estadistiques.Duracio = TimeSpan.FromSeconds(est.Sum(e => e.Duracio.TotalSeconds));
                estadistiques.EstatId = est.Key;
                if (InfosEstats.ContainsKey(estadistiques.EstatId))
                {
                    estadistiques.Estat = InfosEstats[estadistiques.EstatId].Nom;
                    estadistiques.Color = InfosEstats[estadistiques.EstatId].Color;
                }
                else
                {
                    // Unknown states get an empty name and keep a null colour.
                    estadistiques.Estat = "";
                }
                estadistiques.Percentatge = (estadistiques.Duracio.TotalMilliseconds / duracioTotal.TotalMilliseconds) * 100;
                estadistiques.Percentatge = Math.Round(estadistiques.Percentatge, 2);
                EstatsFrequents.Add(estadistiques);
            }

            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        }

        /// <summary>
        /// Turns states with a non-zero AlarmaId into Alarma entries and merges back-to-back
        /// repeats. A state is joined onto the last alarm when it has the same id as the last alarm
        /// added and starts exactly where that alarm ended. For example, id 12 at 08:00–08:05
        /// followed by id 12 at 08:05–08:07 becomes one alarm at 08:00–08:07 lasting 7 min.
        /// </summary>
        private void ObtenirAlarmes()
        {
            var listAlarmes = Estats.Where(e => e.AlarmaId != 0);
            // count tracks the id of the last added alarm. It starts at 0, which the filter
            // excludes, so the first alarm never takes the merge branch and Alarmes.Last() is not
            // reached before an alarm exists.
            var count = 0;
            foreach (var al in listAlarmes)
            {
                var alarma = new Alarma()
                {
                    AlarmaId = al.AlarmaId,
                    Inici = al.Inici,
                    Duracio = al.Duracio,
                    Final = al.Final,
                    ProducteId = al.ProducteId,
                    Producte = al.Producte,
                    EnllacVideo = EnllacAxxonBase + al.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                    Visible = true
                };
                if (alarma.AlarmaId == count && Alarmes.Last().Final == alarma.Inici)
                {
                    Alarmes.Last().Final = alarma.Final;
                    Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarma.Duracio;
                }
                else
                {
                    count = alarma.AlarmaId;
                    if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                    {
                        alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                    }
                    Alarmes.Add(alarma);
                }
            }
        }

        /// <summary>
        /// Counts alarms per AlarmaId, computes each id's share of all alarms rounded to 2
        /// decimals, keeps the top six by share and colours them by rank from
        /// Constants.LlistaColorsAlarmes. When there are more than six distinct ids, a red "Altres"
        /// entry takes the remaining count and percentage; with 20 alarms and the top six covering
        /// 16 and 80, it gets 4 and 20.
        /// </summary>
        private void ObtenirAlarmesFrequents()
        {
            var alarmesFreqGroup = from e in Alarmes
                                    group e by e.AlarmaId into id
                                    select id;

            foreach (var alarm in alarmesFreqGroup)
            {
                var l = alarm.ToList();

                EstadistiquesAlarma estadistiques = new EstadistiquesAlarma();
                estadistiques.AlarmaId = alarm.Key;
                if (InfosAlarmes.ContainsKey(estadistiques.AlarmaId))
                {
                    estadistiques.Descripcio = InfosAlarmes[estadistiques.AlarmaId].Nom;
                    estadistiques.Estat = InfosAlarmes[estadistiques.AlarmaId].Component;
                }
                estadistiques.Quantitat = l.Count();
                // The cast to double forces floating-point division; integer division would round
                // every share below 100 % down to 0.
                estadistiques.Percentatge = Math.Round(estadistiques.Quantitat / (double)Alarmes.Count() * 100, 2);
                AlarmesFrequents.Add(estadistiques);
            }
            if (AlarmesFrequents.Count() >0)
            {
                AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
                for (int i = 0;i< AlarmesFrequents.Count();i++)
                {
                    // Colours are assigned after the sort and cut, so index 0 of the colour list
                    // always goes to the most frequent alarm.
                    AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
                }
                if (alarmesFreqGroup.Count() > 6)
                {
                    EstadistiquesAlarma altres = new EstadistiquesAlarma();
                    altres.AlarmaId = 0;
                    altres.Descripcio = "*" + Recursos.Idioma.Altres;
                    altres.Estat = "Altres";
                    altres.Color = "red";
                    altres.Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat);
                    // The remainder is 100 minus the rounded top-six percentages, so the donut
                    // adds up to exactly 100.
                    altres.Percentatge = Math.Round((100 - AlarmesFrequents.Sum(e => e.Percentatge)), 2);
                    AlarmesFrequents.Add(altres);
                }
            }
        }

        /// <summary>
        /// Builds the full A4 report in memory and saves it through GuardarPDF. The layout must
        /// stay in step with GenerarPDFAPI, which repeats the same sequence but returns the bytes.
        /// CreadorPDF has to be created before CrearIndex, which writes through it.
        /// </summary>
        public void GenerarPDF()
        {
            Controllers.Settings.SettingsController controller = new Controllers.Settings.SettingsController();
            MemoryStream memoryStream = new MemoryStream();
            iTextSharp.text.Document doc = new iTextSharp.text.Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(doc, memoryStream);
            TimeSpan duracio = Final - Inici;
            // Duration label in the form "1d 2h 3m 4s" built from the Days, Hours, Minutes and
            // Seconds components of the window.
            String temps = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";

            // ConvertAll with an identity converter gives CreadorPDF new lists holding the same
            // state and alarm objects, so later additions to Estats or Alarmes do not change what
            // it holds.
            CreadorPDF = new CreadorPDF(
                Estats.ConvertAll(new Converter<EstatMaquina, EstatMaquina>(x => x)),
                Alarmes.ConvertAll(new Converter<Alarma, Alarma>(x => x)),
                EstatsFrequents, AlarmesFrequents,
                controller.ObtenirFabrica(),
                temps,
                DadesGeneriques);


            List<Linechart> listCharts = new List<Linechart>();
            listCharts.Add(new Linechart() { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
            // This series gives every state a value of 0 and only carries its times.
            listCharts.Add(new Linechart() { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = 0 }).ToList() });


            doc.Open();
            doc.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;

            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), temps, controller.ObtenirFabrica());
            CrearIndex(doc, cb, writer);
            CreadorPDF.AddLogoText(doc, this.Inici, this.Final, temps, cb, writer);

            
            // Despite its name, this value is in milliseconds, taken from TotalMilliseconds, and
            // is passed to every chart as the total length.
            double duracioTotalSec = duracio.TotalMilliseconds;
            // y is the current vertical position on the page. It starts at 700 and is passed by
            // ref, so each section is placed below the previous one.
            float y = 700;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            var DateTimePairs = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            CreadorPDF.AddDadesTable(doc, Inici, Final, ref y, cb, temps, Recursos.Idioma.LlistatAlarmes, writer
                , 0, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, oeeIntern: OeeIntern, check: false);
            // The product bar chart reuses the state timeline but colours each bar with the
            // product colour instead of the state colour.
            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, temps, duracioTotalSec, ref y, DateTimePairs, cb, Recursos.Idioma.Producte, writer);
            foreach (var lineChart in listCharts)
            {
                CreadorPDF.AddLinechart(doc, lineChart.LlistaLinechart, Inici, Final, temps, true, false, false, duracioTotalSec, ref y, DateTimePairs, cb, lineChart.TitolGrafica, writer);

            }
            CreadorPDF.AddBarchart(doc, Inici, Final, temps, duracioTotalSec, ref y, DateTimePairs, cb, Recursos.Idioma.MaquinaEstats, writer);
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, this.Inici, this.Final, temps, ref y, cb, Recursos.Idioma.PercentatgeEstats, writer);
            CreadorPDF.AddOEEchart(this.OeeGeneral,this.OeeIntern, doc, this.Inici, this.Final, temps, ref y, cb, writer);


            //Grafica alarmes per dies
            CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracioTotalSec, ref y, DateTimePairs, cb, temps, Recursos.Idioma.GraficaAlarmes, writer);
            //Percentatge alarmes en base als estats
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, this.Inici, this.Final, temps, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
            //Taula
            CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref y, cb, temps, Recursos.Idioma.LlistatAlarmes, writer);

            // The document must be closed before reading the stream, because closing is what
            // writes the finished PDF into memoryStream.
            doc.Close();
            byte[] bytes = memoryStream.ToArray();
            CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
        }

        /// <summary>
        /// Produces the same report as GenerarPDF and returns the PDF bytes instead of saving them,
        /// so any layout change has to be made in both methods.
        /// </summary>
        public byte[] GenerarPDFAPI()
        {
            Controllers.Settings.SettingsController controller = new Controllers.Settings.SettingsController();
            MemoryStream memoryStream = new MemoryStream();
            iTextSharp.text.Document doc = new iTextSharp.text.Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(doc, memoryStream);
            TimeSpan duracio = Final - Inici;
            String temps = duracio.Days.ToString() + "d " + duracio.Hours.ToString() + "h " + duracio.Minutes.ToString() + "m " + duracio.Seconds.ToString() + "s";

            CreadorPDF = new CreadorPDF(
                Estats.ConvertAll(new Converter<EstatMaquina, EstatMaquina>(x => x)),
                Alarmes.ConvertAll(new Converter<Alarma, Alarma>(x => x)),
                EstatsFrequents, AlarmesFrequents,
                controller.ObtenirFabrica(),
                temps,
                DadesGeneriques);


            List<Linechart> listCharts = new List<Linechart>();
            listCharts.Add(new Linechart() { TitolGrafica = Recursos.Idioma.Cadencia, LlistaLinechart = Cadencies.Select(e => new DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList() });
            listCharts.Add(new Linechart() { TitolGrafica = Recursos.Idioma.CaixesTotals, LlistaLinechart = Estats.Select(e => new DadesLinechart() { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = 0 }).ToList() });


            doc.Open();
            doc.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;

            CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), temps, controller.ObtenirFabrica());
            CrearIndex(doc, cb, writer);
            CreadorPDF.AddLogoText(doc, this.Inici, this.Final, temps, cb, writer);


            // Holds milliseconds, as in GenerarPDF, and is used as the total length for every
            // chart.
            double duracioTotalSec = duracio.TotalMilliseconds;
            float y = 700;
            cb.SetRGBColorFill(0, 0, 0);
            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            var DateTimePairs = IoT_Web.CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            CreadorPDF.AddDadesTable(doc, Inici, Final, ref y, cb, temps, Recursos.Idioma.LlistatAlarmes, writer
                , 0, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, oeeIntern: OeeIntern, check: false);
            CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina() { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), doc, Inici, Final, temps, duracioTotalSec, ref y, DateTimePairs, cb, Recursos.Idioma.Producte, writer);
            foreach (var lineChart in listCharts)
            {
                CreadorPDF.AddLinechart(doc, lineChart.LlistaLinechart, Inici, Final, temps, true, false, false, duracioTotalSec, ref y, DateTimePairs, cb, lineChart.TitolGrafica, writer);

            }
            CreadorPDF.AddBarchart(doc, Inici, Final, temps, duracioTotalSec, ref y, DateTimePairs, cb, Recursos.Idioma.MaquinaEstats, writer);
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat() { Estat = e.Estat, EstatId = e.EstatId, Duracio = e.Duracio, Color = e.Color, Percentatge = e.Percentatge }).ToList(), doc, this.Inici, this.Final, temps, ref y, cb, Recursos.Idioma.PercentatgeEstats, writer);
            CreadorPDF.AddOEEchart(this.OeeGeneral, this.OeeIntern, doc, this.Inici, this.Final, temps, ref y, cb, writer);


            //Grafica alarmes per dies
            CreadorPDF.AddAlarmeschart(doc, Inici, Final, duracioTotalSec, ref y, DateTimePairs, cb, temps, Recursos.Idioma.GraficaAlarmes, writer);
            //Percentatge alarmes en base als estats
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma() { Estat = e.Estat, Descripcio = e.Descripcio, AlarmaId = e.AlarmaId, Color = e.Color, Percentatge = e.Percentatge, Quantitat = e.Quantitat }).ToList(), doc, this.Inici, this.Final, temps, ref y, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
            //Taula
            CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref y, cb, temps, Recursos.Idioma.LlistatAlarmes, writer);

            // Closing first flushes the whole PDF into the stream, so ToArray returns a complete
            // file.
            doc.Close();
            byte[] bytes = memoryStream.ToArray();
            return bytes;
        }

        /// <summary>
        /// Writes the contents page with fixed page numbers: 3 for the production summary; 4 for
        /// product, cadence and total boxes; 5 for states, state percentages and OEE; 6 for the
        /// alarm chart, alarm percentages and alarm list. These numbers are not computed, so they
        /// must be changed by hand if the report's page layout changes.
        /// </summary>
        private void CrearIndex(iTextSharp.text.Document doc, PdfContentByte cb, PdfWriter writer)
        {
            var paginaTemp = 3;
            CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
            float y = 645;
            // Eight empty lines push the index entries below the title written at y 720.
            for (int i = 0; i < 8; i++)
            {
                CreadorPDF.AfegirSaltLinia(doc);
            }

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref y, paginaTemp, writer);
            paginaTemp++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref y, paginaTemp, writer);

            paginaTemp++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref y, paginaTemp, writer);

            paginaTemp++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref y, paginaTemp, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref y, paginaTemp, writer);
            // Starting a new page keeps the report content that follows off the index page.
            doc.NewPage();
        }

        /// <summary>
        /// Returns a status record without querying anything: only the name is set from the
        /// argument, Desconegut is true, every other flag is false, and cadence, totals and text
        /// fields are empty or zero.
        /// </summary>
        public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
        {
            InformacioMaquina24Hores informacioMaquina = new InformacioMaquina24Hores()
            {
                Nom = nomMaquina,
                Cadencia = 0,
                ProductesTotals = 0,
                HoraActualitzacio = "",
                ProducteActual = "",
                Desconegut = true,
                Esperant = false,
                Aturat = false,
                Restablint = false,
                Funcionament = false,
                CanviDeFormat = false,
                Interromput = false,
                Retingut = false,
                Estat = "",
            };
            return informacioMaquina;
        }
    }
}
