/*
 * Builds cadence charts from the states and cadences recorded on a set of Sortida entries: one
 * chart per Sortida plus one combined total. The constructor starts the build only when some
 * Sortida has states, and ConstruirCharts then picks a mode from the time span of the first
 * Sortida that has cadences. Spans over one day use per-day buckets taken from state pallet
 * counters, and the total sums each day's cadence across Sortida entries. Shorter spans average
 * cadence values per hour, and the total merges buckets by hour of day. Each chart is appended to
 * Charts2 and its GetChart2 result to Charts in the same step, so the two lists stay
 * index-aligned.
 */
using static IoT_Web.Constants;
using static IoT_Web.Maquines.Maquina;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static IoT_Web.Charts.ConjuntCadenciesTransferCharts;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesSortidesCharts
    {
        /// <summary>
        /// Input list, kept as given; daily mode reads each Sortida's Estats and hourly mode reads
        /// its Cadencies.
        /// </summary>
        public List<Sortida> Sortides { get; }
        /// <summary>
        /// Stays null when no Sortida has states; otherwise entry i is the GetChart2 result of
        /// entry i in Charts2.
        /// </summary>
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        /// <summary>
        /// If every Sortida has zero states, ConstruirCharts is not called and both chart lists
        /// remain null, so callers must handle null as well as empty.
        /// </summary>
        public ConjuntCadenciesSortidesCharts(List<Sortida> Sortides)
        {
            this.Sortides = Sortides;
            bool dataExists = false;
            foreach (Sortida sortida in Sortides)
            {
                if (sortida.Estats.Count() > 0)
                {
                    dataExists = true;
                }
            }
            if (dataExists)
            {
                ConstruirCharts();
            }
        }

        private void ConstruirCharts()
        {
            this.Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();

            //per aconseguir el rang del grafic
            var sortidaRang = Sortides.FirstOrDefault(s => s.Cadencies.Count() > 0);
            // No Sortida has cadences: both chart lists are left empty rather than null.
            if (sortidaRang == null)
            {
                return;
            }
            // The span comes from this one Sortida only, from its first cadence start to its last
            // cadence end. For example, 30 hours selects daily mode, and exactly 24 hours gives
            // TotalDays 1, which selects hourly mode.
            var rang_data = sortidaRang.Cadencies.Last().Final - sortidaRang.Cadencies.First().Inici;

            if (rang_data.TotalDays > 1)
            {
                List<CaixaTotalPayload> totals = new List<CaixaTotalPayload>();
                var LlistaCaixesSortides = ConstruirProductesLlista(Sortides);
                var totsProds = new List<List<CaixaTotalPayload>>();
                var ordre = 0;
                // A list whose day count sets a new running maximum moves to the front, and the
                // others keep their order at the end. For example, counts 3, 5, 4 give [3], then
                // [5,3], then [5,3,4]. Contains compares lists by reference.
                foreach (var llistaCaixes in LlistaCaixesSortides)
                {
                    if (llistaCaixes.Last().total > ordre)
                    {
                        totsProds.Insert(0, llistaCaixes);
                        ordre = llistaCaixes.Last().total;
                    }
                    else if (!totsProds.Contains(llistaCaixes))
                    {
                        totsProds.Add(llistaCaixes);
                    }
                }
                foreach (var llistaCaixes in totsProds)
                {
                    ChartInfo chartData = new ChartInfo();
                    chartData.chartTitle = llistaCaixes.First().nom;

                    // Merges entries of this Sortida that share a calendar-day id before plotting.
                    List<CaixaTotalPayload> final = ConstruirProductesOrdre(llistaCaixes);

                    var xList = ObtenirXAxis(final);
                    var yList = ObtenirYAxis(final);

                    CadenciaAranyaChart CadenciaAranyaChart = new CadenciaAranyaChart(chartData, xList, yList);
                    Charts2.Add(CadenciaAranyaChart);
                    Charts.Add(CadenciaAranyaChart.GetChart2());

                    // Collected across all Sortida entries for the combined total chart.
                    foreach (var t in final)
                    {
                        totals.Add(t);
                    }
                }

                // The total for a day is the sum of each Sortida's cadence for that day id, not a
                // recomputed ratio.
                var final2 = ConstruirProductesTotals(totals);

                ChartInfo chartData2 = new ChartInfo();
                chartData2.chartTitle = Recursos.Idioma.PaletsTotals;

                var xList2 = ObtenirXAxis(final2);
                var yList2 = ObtenirYAxis(final2);

                CadenciaAranyaChart CadenciaAranyaChart2 = new CadenciaAranyaChart(chartData2, xList2, yList2);
                Charts2.Add(CadenciaAranyaChart2);
                Charts.Add(CadenciaAranyaChart2.GetChart2());

                return;
            }

            //tipus hora
            var LlistaPeci = new List<List<CaixaTotalPayload>>();

            var finalPer = new List<CaixaTotalPayload>();
            var Pecis = new List<CaixaTotalPayload>();
            var Annex = new List<CaixaTotalPayload>();

            var j = 0;
            foreach (var llista in Sortides)
            {
                // One hourly bucket list per Sortida, which is empty when that Sortida has no
                // cadences.
                Pecis = ConstruirCadenciesSortidaHora(llista);

                // j advances once for each list after the first, so each comparison reads the list
                // at position j, not necessarily the last one. For example, counts 5 then 8: 5 >=
                // 8 fails, so 8 is placed before the last list, giving [8,5].
                if (LlistaPeci.Count() > 0)
                {
                    if (LlistaPeci[j].Count() >= Pecis.Count())
                    {
                        LlistaPeci.Add(Pecis);
                    }
                    else
                    {
                        Annex = LlistaPeci.Last();
                        LlistaPeci.Remove(Annex);
                        LlistaPeci.Add(Pecis);
                        LlistaPeci.Add(Annex);
                    }
                    j++;
                }
                else
                {
                    LlistaPeci.Add(Pecis);
                }
            }

            foreach (var pecal in LlistaPeci)
            {
                // Empty lists get no chart but stay in LlistaPeci for the merge below.
                if (pecal.Count() > 0)
                {
                    ChartInfo chartData2 = new ChartInfo();
                    chartData2.chartTitle = pecal.First().nom;

                    var xList2 = ObtenirXAxisHora(pecal);
                    var yList2 = ObtenirYAxis(pecal);

                    CadenciaAranyaChart CadenciaAranyaChart2 = new CadenciaAranyaChart(chartData2, xList2, yList2);
                    Charts2.Add(CadenciaAranyaChart2);
                    Charts.Add(CadenciaAranyaChart2.GetChart2());
                }
            }

            // finalPer is the first list itself, not a copy, so the increments below change its
            // payload objects. Their cadences were already copied into yList values, so the charts
            // above are unaffected.
            finalPer = LlistaPeci.First();
            LlistaPeci.Remove(LlistaPeci.First());

            for (int k = 0; k < LlistaPeci.Count(); k++)
            {
                for (int i = 0; i < LlistaPeci[k].Count(); i++)
                {
                    try
                    {
                        // Matches by id, which is the hour of day here. A 14:xx bucket of one
                        // Sortida adds into the 14:xx bucket found first in finalPer, for example
                        // 12.5 + 7.25 = 19.75. Unmatched buckets are appended as the same objects.
                        var mateixaHora = finalPer.Find(c => c.id == LlistaPeci[k][i].id);
                        if (mateixaHora != null) mateixaHora.cadencia += LlistaPeci[k][i].cadencia;
                        else finalPer.Add(LlistaPeci[k][i]);
                    }
                    catch (System.Exception e)
                    {

                    }
                }
            }

            // Appended buckets may arrive out of time order, so the total is sorted by bucket time
            // before labelling.
            finalPer = finalPer.OrderBy(c => c.dataFinal).ToList();

            {
                ChartInfo chartData = new ChartInfo();
                chartData.chartTitle = Recursos.Idioma.Total;

                var xList = ObtenirXAxisHora(finalPer);
                var yList = ObtenirYAxis(finalPer);

                CadenciaAranyaChart CadenciaAranyaChart = new CadenciaAranyaChart(chartData, xList, yList);
                Charts2.Add(CadenciaAranyaChart);
                Charts.Add(CadenciaAranyaChart.GetChart2());
            }
        }

        /// <summary>
        /// Walks 60-minute windows from the first cadence start while the window start is before
        /// the last cadence end, and emits one bucket only for windows that contain cadences.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirCadenciesSortidaHora(Sortida Entrada)
        {
            List<CaixaTotalPayload> Pecis = new List<CaixaTotalPayload>();
            if (Entrada.Cadencies.Count() == 0)
            {
                return Pecis;
            }
            var dataInterval = Entrada.Cadencies[0].Inici;
            while (dataInterval < Entrada.Cadencies[Entrada.Cadencies.Count() - 1].Final)
            {
                double cadències = 0;
                DateTime dataSuma = dataInterval.AddMinutes(60);

                // Both bounds are strict, so a cadence starting exactly on a window start is
                // skipped, including the first cadence of the Sortida.
                var MitjanaCad = Entrada.Cadencies.FindAll(c => c.Inici > dataInterval && c.Inici < dataSuma);

                if (MitjanaCad.Count > 0)
                {
                    try
                    {
                        // Zero values are left out of the average, so values 0, 10 and 20 give 15.
                        // If all values are zero, Average on an empty sequence throws and the
                        // catch sets 0.
                        cadències = System.Math.Round((MitjanaCad.Where(e => e.Valor != 0).Average(e => e.Valor)), 2);
                    }
                    catch (System.Exception e)
                    {
                        cadències = 0;
                    }

                    CaixaTotalPayload chart = new CaixaTotalPayload()
                    {
                        dataFinal = MitjanaCad[0].Inici,
                        cadencia = cadències,
                        id = MitjanaCad[0].Inici.Hour,
                        nom = Entrada.NomTraduit
                    };

                    Pecis.Add(chart);
                }
                dataInterval = dataInterval.AddMinutes(60);
            }

            return Pecis;
        }

        //este metodo crea un llista de productes per cada sortida
        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Sortida> ListSortida)
        {
            // The total of the last element is set to the number of day buckets, and
            // ConstruirCharts reads it to order the lists.
            List<List<CaixaTotalPayload>> final = new List<List<CaixaTotalPayload>>();
            foreach (var l in ListSortida)
            {
                if (l.Estats.Count() == 0)
                {
                    continue;
                }
                var totsProds = ConstruirProductes(l);
                totsProds.Last().total = totsProds.Count();
                final.Add(totsProds);
            }

            return final;
        }

        /// <summary>
        /// Day windows start at the first state's time, not at midnight. Both ends are inclusive,
        /// so a state exactly one day after a window start falls in two windows.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductes(Sortida Sortida)
        {
            List<CaixaTotalPayload> final = new List<CaixaTotalPayload>();
            var dataInterval = Sortida.Estats[0].Inici;
            while (dataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {
                int CaixesTot = 0;
                System.TimeSpan caixesDur = new System.TimeSpan();
                DateTime dataSuma = dataInterval.AddDays(1);

                var jornada = Sortida.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataSuma);

                if (jornada.Count > 0)
                {
                    // PaletsTotals is read as a running counter, so the boxes for the window are
                    // last minus first. For example, 120 to 168 gives 48, and over 8 hours that is
                    // a cadence of 6.
                    CaixesTot = (jornada[jornada.Count() - 1].PaletsTotals - jornada[0].PaletsTotals);

                    caixesDur = (jornada[jornada.Count - 1].Inici - jornada[0].Inici);

                    CaixaTotalPayload chart = new CaixaTotalPayload()
                    {
                        Duracio = caixesDur,
                        dataFinal = jornada[0].Inici,
                        caixesTotals = CaixesTot,
                        id = jornada[0].Inici.Year * 10000 + jornada[0].Inici.Month * 100 + jornada[0].Inici.Day,
                        nom = Sortida.NomTraduit

                    };
                    // The int count divided by the double TotalHours gives a floating-point
                    // result, rounded to two decimals.
                    chart.cadencia = System.Math.Round((chart.caixesTotals / chart.Duracio.TotalHours), 2);
                    final.Add(chart);
                }
                dataInterval = dataInterval.AddDays(1);
            }

            return final;
        }

        /// <summary>
        /// Groups by day id and recomputes cadence from the summed boxes and durations instead of
        /// averaging cadences. For example, 48 boxes in 8 h plus 12 in 4 h gives 60/12 = 5. Groups
        /// come out in order of first appearance, and dataFinal takes the last member's value.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesOrdre(List<CaixaTotalPayload> LlistaP)
        {
            var LGropuBy = LlistaP.GroupBy(p => p.id);

            List<CaixaTotalPayload> final = new List<CaixaTotalPayload>();
            foreach (var grup in LGropuBy)
            {
                var CaixaTotal = new CaixaTotalPayload() { id = grup.Key };
                foreach (var prod in grup)
                {
                    if (CaixaTotal.id == prod.id)
                    {
                        CaixaTotal.Duracio += prod.Duracio;
                        CaixaTotal.caixesTotals += prod.caixesTotals;
                        CaixaTotal.dataFinal = prod.dataFinal;
                        CaixaTotal.cadencia = System.Math.Round(CaixaTotal.caixesTotals / CaixaTotal.Duracio.TotalHours, 2);
                    }
                }
                final.Add(CaixaTotal);
            }

            final.OrderByDescending(a => a.id);

            return final;
        }

        /// <summary>
        /// Adds cadences per id, so 6 and 5 give 11. Duracio and caixesTotals stay at their
        /// defaults on these totals.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesTotals(List<CaixaTotalPayload> LlistaP)
        {
            var LGropuBy = LlistaP.GroupBy(p => p.id);

            List<CaixaTotalPayload> final = new List<CaixaTotalPayload>();
            foreach (var grup in LGropuBy)
            {
                var CaixaTotal = new CaixaTotalPayload() { id = grup.Key };

                foreach (var prod in grup)
                {
                    if (CaixaTotal.id == prod.id)
                    {
                        CaixaTotal.dataFinal = prod.dataFinal;
                        CaixaTotal.cadencia += prod.cadencia;
                    }
                }
                final.Add(CaixaTotal);
            }
            return final;
        }

        /// <summary>
        /// Keeps input order so each y value lines up with the label at the same index.
        /// </summary>
        private List<double> ObtenirYAxis(List<CaixaTotalPayload> caixes)
        {
            var yList = new List<double>();
            foreach (CaixaTotalPayload c in caixes)
            {
                yList.Add(c.cadencia);
            }

            return yList;
        }
        private List<string> ObtenirXAxis(List<CaixaTotalPayload> caixes)
        {
            var xList = new List<string>();
            foreach (CaixaTotalPayload c in caixes)
            {
                // The month abbreviation follows the current culture.
                xList.Add(c.dataFinal.ToString("MMM d, yyyy"));
            }

            return xList;
        }
        /// <summary>
        /// Only the first label carries the date, and later labels show just the time.
        /// </summary>
        private List<string> ObtenirXAxisHora(List<CaixaTotalPayload> caixes)
        {
            var xList = new List<string>();
            var ordre = 0;
            foreach (CaixaTotalPayload c in caixes)
            {
                if (ordre == 0)
                {
                    xList.Add(c.dataFinal.ToString("MMM d, yyyy HH:mm"));

                }
                else
                {
                    xList.Add(c.dataFinal.ToString("HH:mm"));
                }
                ordre++;
            }

            return xList;
        }

        /// <summary>
        /// Bucket shared by both modes and by the merge steps; its instances are mutated in place
        /// during totals.
        /// </summary>
        private class CaixaTotalPayload
        {
            /// <summary>
            /// Holds the start time of the bucket's first record, or of the last merged member
            /// after grouping.
            /// </summary>
            public System.DateTime dataFinal { get; set; }
            public int caixesTotals { get; set; }
            public double cadencia { get; set; } //per hora

            /// <summary>
            /// Calendar-day code in daily mode and hour of day in hourly mode; it is the grouping
            /// and merge key.
            /// </summary>
            public int id { get; set; }

            /// <summary>
            /// Set only on the last element of each per-Sortida daily list, and used only for
            /// ordering.
            /// </summary>
            public int total { get; set; }

            public string nom { get; set; }

            public System.TimeSpan Duracio { get; set; }

        }
    }
}
