/*
 * Builds one Plotly chart per production line showing bursts of high output found in its state
 * history. Only states with ConveyorStatus 3 are used; consecutive ones are grouped into
 * one-minute windows, and a window's output is the sum of its ProductesActuals. A first pass
 * averages the output of every closed window, then a second pass with the same grouping keeps only
 * windows above that average. Charts are built once in the constructor, and
 * ObtenirGraficCadenciesConjuntes merges them into one HTML fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Plotly.NET;
using static IoT_Web.Charts.ConjuntCadenciesLiniesCharts;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesLiniesCharts
    {
        public List<Linia> Linies { get; set; }
        public List<GenericChart> Charts { get; set; }
        public List<CadenciaLiniaChart> Charts2 { get; set; }

        /// <summary>
        /// Charts and Charts2 are only assigned inside ConstruirCharts, so with an empty list both
        /// stay null.
        /// </summary>
        public ConjuntCadenciesLiniesCharts(List<Linia> linies)
        {
            this.Linies = linies;
            if (Linies.Count() > 0)
            {
                ConstruirCharts();
            }
        }

        public string ObtenirGraficCadenciesConjuntes()
        {
            GenericChart combined = GenericChart.combine(Charts);
            var o = GenericChart.toChartHTML(combined);
            return o;
        }

        private class CadenciaPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double cadencia { get; set; }
        }

        /// <summary>
        /// Walks the status-3 states in stored order. A window opens at a state's Inici and ends
        /// one minute later; states whose Final falls at or before that end join it. Example with
        /// average 6: a window of three states producing 2, 3 and 4 becomes one point with value 9,
        /// spanning the first state's Inici to the third's Final.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadencies(Linia linia)
        {
            var estatsProductius = Array.FindAll(linia.Estats.ToArray(), estat => estat.ConveyorStatus == 3);

            var Dates = new List<CadenciaPayload>();
            var llistaActual = new List<Linia.EstatLinia>();
            DateTime? iniciTanda = null;
            DateTime? finalTanda = null;

            double cadenciaMitjana = ObtenirMitjanaProductesCadencies(linia);

            foreach (var estat in estatsProductius)
            {
                // The first state ending after the window closes it, and after the reset below the
                // same state falls through to the next check and tries to open a new window.
                if (finalTanda is not null)
                {
                    if (estat.Final <= finalTanda)
                    {
                        llistaActual.Add(estat);
                    }
                    else
                    {
                        var cadencia = ObtenirProductesFinals(llistaActual);
                        Linia.EstatLinia iniciEstatTanda = null;
                        Linia.EstatLinia finalEstatTanda = null;
                        int longitud = llistaActual.Count();
                        // A window is emitted only if its output strictly exceeds the average and
                        // it holds at least two states, so a single-state window never appears
                        // however high its output.
                        if (cadencia > cadenciaMitjana && longitud > 1)
                        {
                            iniciEstatTanda = llistaActual[0];
                            finalEstatTanda = llistaActual[longitud - 1];
                            var DataPayload = new CadenciaPayload() { dataInici = iniciEstatTanda.Inici, dataFinal = finalEstatTanda.Final, cadencia = cadencia };
                            Dates.Add(DataPayload);
                        }
                        iniciTanda = null;
                        finalTanda = null;
                        llistaActual = new List<Linia.EstatLinia>();
                    }
                }

                if (finalTanda is null)
                {
                    iniciTanda = estat.Inici;
                    finalTanda = iniciTanda?.AddMinutes(1);
                    if (estat.Final <= finalTanda)
                    {
                        llistaActual.Add(estat);
                    }
                    else
                    {
                        // A state that alone lasts over a minute opens no window and is skipped;
                        // the next state is tried as a start.
                        finalTanda = null;
                    }
                }
            }
            // A window still open when the loop ends is not emitted.
            return Dates;
        }

        /// <summary>
        /// Repeats the windowing of ConstruirCadencies but records every closed window,
        /// single-state ones included. The average uses integer division before becoming a double:
        /// sums 5, 6 and 8 give 19 / 3 = 6, not 6.33. Returns 0 when no window closes.
        /// </summary>
        private double ObtenirMitjanaProductesCadencies(Linia linia)
        {
            var estatsProductius = Array.FindAll(linia.Estats.ToArray(), estat => estat.ConveyorStatus == 3);
            List<int> productesTotals = new List<int>();
            var llistaActual = new List<Linia.EstatLinia>();
            DateTime? iniciTanda = null;
            DateTime? finalTanda = null;

            foreach (var estat in estatsProductius)
            {
                if (finalTanda is not null)
                {
                    if (estat.Final <= finalTanda)
                    {
                        llistaActual.Add(estat);
                    }
                    else
                    {
                        var cadencia = ObtenirProductesFinals(llistaActual);
                        productesTotals.Add(cadencia);
                        iniciTanda = null;
                        finalTanda = null;
                        llistaActual = new List<Linia.EstatLinia>();
                    }
                }

                if (finalTanda is null)
                {
                    iniciTanda = estat.Inici;
                    finalTanda = iniciTanda?.AddMinutes(1);
                    if (estat.Final <= finalTanda)
                    {
                        llistaActual.Add(estat);
                    }
                    else
                    {
                        finalTanda = null;
                    }
                }
            }
            if (productesTotals.Count() > 0)
            {
                int sumaProductes = 0;
                foreach (var productes in productesTotals)
                {
                    sumaProductes += productes;
                }
                return sumaProductes / productesTotals.Count();
            }
            return 0;
        }

        /// <summary>
        /// Scales a product count by 60 over an interval raised to at least 1, so 30 products over
        /// 2 gives 900 and over 0.5 gives 1800.
        /// </summary>
        private double ObtenirCadenciaMinut(int productes, double interval)
        {
            if (interval < 1)
            {
                interval = 1;
            }
            return 60 * (productes / interval);
        }

        /// <summary>
        /// Sums ProductesActuals over states with ConveyorStatus 3; an empty list gives 0.
        /// </summary>
        private int ObtenirProductesFinals(List<Linia.EstatLinia> estats)
        {
            int productes = 0;
            foreach (var item in estats)
            {
                if (item.ConveyorStatus == 3)
                {
                    productes += item.ProductesActuals;
                }
            }
            return productes;
        }

        /// <summary>
        /// Rebuilds both lists from scratch with one chart per line, titled with its translated
        /// name, keeping the two lists index-aligned.
        /// </summary>
        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaLiniaChart>();
            foreach (var linia in Linies)
            {
                ChartInfo chartInfo = new ChartInfo
                {
                    chartTitle = linia.NomTraduit,
                };
                List<CadenciaPayload> Dades = ConstruirCadencies(linia);
                List<DateTime> Xs = ObtenirXAxis(Dades);
                List<double> Ys = ObtenirYAxis(Dades);
                CadenciaLiniaChart CadenciaChart = new CadenciaLiniaChart(chartInfo, Xs, Ys);
                Charts2.Add(CadenciaChart);
                Charts.Add(CadenciaChart.GetChart());
            }
        }
        private List<double> ObtenirYAxis(List<CadenciaPayload> cadencies)
        {
            List<double> eixY = new List<double>();
            foreach (var cadencia in cadencies)
            {
                eixY.Add(cadencia.cadencia);
            }
            return eixY;
        }
        /// <summary>
        /// Points sit at each window's end, the Final of its last state.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<CadenciaPayload> cadencies)
        {
            List<DateTime> eixX = new List<DateTime>();
            foreach (var cadencia in cadencies)
            {
                eixX.Add(cadencia.dataFinal);
            }
            return eixX;
        }
    }
}
