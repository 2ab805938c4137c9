/*
 * Builds Plotly rate charts for one production line. Each LlistaStrapex machine gets a chart from
 * its hourly rates, and each feeder whose Nom contains "Infeed" gets one chart per lane. Each
 * group also gets a total chart, made by summing all of its rates into clock-hour buckets. Every
 * chart is stored twice, as a CadenciaLiniaChart in a Charts2 list and as the GenericChart it
 * produces in the matching Charts list, and machine and feeder charts go to separate lists. All
 * charts are built in the constructor; ObtenirGraficCadenciesConjuntes then merges only the
 * machine charts into one HTML fragment.
 */
using static IoT_Web.Maquines.Maquina;
using Recursos;
using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using static IoT_Web.Charts.ConjuntCadenciesLiniaCharts;
using IoT_Web.Maquines;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesLiniaCharts
    {
        public LiniaGeneral Linia { get; set; }
        public List<GenericChart> Charts { get; set; }
        public List<CadenciaLiniaChart> Charts2 { get; set; }
        public List<GenericChart> ChartsInfeed { get; set; }
        public List<CadenciaLiniaChart> Charts2Infeed { get; set; }
        public ConjuntProductesTotalsStrapexCharts ChartCadencies { get; set; } = new ConjuntProductesTotalsStrapexCharts();
        /// <summary>
        /// Period bounds as passed to the constructor; the constructor itself compares its
        /// parameters, not these properties.
        /// </summary>
        private DateTime Inici { get; set; }
        private DateTime Final { get; set; }



        public ConjuntCadenciesLiniaCharts(LiniaGeneral Linia, DateTime inici, DateTime final)
        {
            this.Linia = Linia;
            this.Inici = inici;
            this.Final = final;
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaLiniaChart>();
            ChartsInfeed = new List<GenericChart>();
            Charts2Infeed = new List<CadenciaLiniaChart>();
            var cadenciesStrapex = new List<Cadencia>();
            var cadenciesInfeed = new List<Cadencia>();
            // Each machine gets its own chart, and its rates are also collected so the total chart
            // can re-bucket them by hour.
            foreach (var strapex in Linia.LlistaStrapex)
            {
                ConstruirCharts(strapex.CadenciesPerHora, strapex.NomTraduit, Charts, Charts2);
                cadenciesStrapex.AddRange(strapex.CadenciesPerHora);
            }
            // Each feeder has two rate series, labelled L1/L2 when its translated name contains
            // "1" and L3/L4 otherwise.
            foreach (var infeed in Linia.LlistaAlimentacio.Where(e => e.Nom.Contains("Infeed")))
            {
                ConstruirCharts(infeed.CadenciesPerHoraL1, infeed.NomTraduit.Contains("1") ? "L1" : "L3", ChartsInfeed, Charts2Infeed);
                ConstruirCharts(infeed.CadenciesPerHoraL2, infeed.NomTraduit.Contains("1") ? "L2" : "L4", ChartsInfeed, Charts2Infeed);
                cadenciesInfeed.AddRange(infeed.CadenciesPerHoraL1);
                cadenciesInfeed.AddRange(infeed.CadenciesPerHoraL2);
            }
            // The machine total is always added; if no machine contributed it holds the single
            // zero point from ObtenirCadenciaPerHora.
            ConstruirCharts(ObtenirCadenciaPerHora(cadenciesStrapex), Idioma.Total, Charts, Charts2);
            // The feeder total is only built when the period spans at least one hour; with a
            // 30-minute period ChartsInfeed holds only the per-lane charts.
            if (!((final - inici).TotalHours < 1))
            {
                ConstruirCharts(ObtenirCadenciaPerHora(cadenciesInfeed), Idioma.Total, ChartsInfeed, Charts2Infeed);
            }
        }

        /// <summary>
        /// Sums rates into clock-hour buckets keyed by calendar date and hour, so the same hour on
        /// different days stays separate. Example: values 3 at 10:05, 4 at 10:40 and 2 at 11:10
        /// give a 10:00–11:00 bucket of 7 and an 11:00–12:00 bucket of 2. Buckets come out in the
        /// order each hour first appears in the input, not sorted.
        /// </summary>
        private List<Cadencia> ObtenirCadenciaPerHora(List<Cadencia> cadencies)
        {
            ILookup<(DateTime, int), Cadencia> llookup = cadencies.ToLookup(x => (x.Inici.Date, x.Inici.Hour));
            var llistaCadenciesXhora = new List<Cadencia>();
            foreach (IGrouping<(DateTime, int), Cadencia> hores in llookup)
            {
                var iniciHora = hores.FirstOrDefault().Inici;
                // Truncates to the hour so bucket bounds are aligned whatever the minutes and
                // seconds of the first item.
                DateTime dataEnPuntHora = new DateTime(iniciHora.Year, iniciHora.Month, iniciHora.Day, iniciHora.Hour, 0, 0);

                Cadencia cadencia = new Cadencia
                {
                    Inici = dataEnPuntHora,
                    Valor = hores.Sum(x => x.Valor),
                    Final = dataEnPuntHora.AddHours(1)
                };
                llistaCadenciesXhora.Add(cadencia);
            }
            // An empty input yields one zero-valued point stamped with the current time, so the
            // chart still has data.
            if (llistaCadenciesXhora.Count < 1)
            {
                llistaCadenciesXhora.Add(new Cadencia() { Inici = DateTime.Now, Final = DateTime.Now, Valor = 0 });
            }
            return llistaCadenciesXhora;
        }

        /// <summary>
        /// Only the machine and machine-total charts in Charts are combined; the feeder charts are
        /// reachable only through their own properties.
        /// </summary>
        public string ObtenirGraficCadenciesConjuntes()
        {
            GenericChart combined = GenericChart.combine(Charts);
            var o = GenericChart.toChartHTML(combined);
            return o;
        }

        private class DataPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double valor { get; set; }
        }

        private List<DataPayload> ConstruirCadencies(List<Cadencia> cadenciesPerHora)
        {
            List<DataPayload> Dates = new List<DataPayload>();
            foreach (var cadenciesXhora in cadenciesPerHora)
            {
                DataPayload DataPayload = new DataPayload() { dataInici = cadenciesXhora.Inici, dataFinal = cadenciesXhora.Final, valor = cadenciesXhora.Valor };
                Dates.Add(DataPayload);
            }
            return Dates;
        }
        /// <summary>
        /// Appends one chart to both lists passed in, so each CadenciaLiniaChart and its
        /// GenericChart sit at matching positions.
        /// </summary>
        private void ConstruirCharts(List<Cadencia> cadenciesPerHora, string nomMaquina, List<GenericChart> charts, List<CadenciaLiniaChart> charts2)
        {
            ChartInfo chartInfo = new ChartInfo
            {
                chartTitle = nomMaquina,
            };
            List<DataPayload> Dades = ConstruirCadencies(cadenciesPerHora);
            List<DateTime> Xs = ObtenirXAxis(Dades);
            List<double> Ys = ObtenirYAxis(Dades);
            CadenciaLiniaChart CadenciaChart = new CadenciaLiniaChart(chartInfo, Xs, Ys);
            charts2.Add(CadenciaChart);
            charts.Add(CadenciaChart.GetChart());
        }


        private List<double> ObtenirYAxis(List<DataPayload> cadencies)
        {
            List<double> eixY = new List<double>();
            foreach (DataPayload cadencia in cadencies)
            {
                eixY.Add(cadencia.valor);
            }
            return eixY;
        }


        /// <summary>
        /// Each point is plotted at its period's end, so an hourly bucket starting at 10:00 appears
        /// at 11:00.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<DataPayload> cadencies)
        {
            List<DateTime> eixX = new List<DateTime>();
            foreach (DataPayload cadencia in cadencies)
            {
                eixX.Add(cadencia.dataFinal);
            }
            return eixX;
        }
    }
}
