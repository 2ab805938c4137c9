/*
 * Builds the running-total production chart for a LiniaGeneral and, when any rejects were counted,
 * a running-total rejects chart. Unlike the other chart sets, the constructor always builds; an
 * empty state list becomes a single zero point at the supplied start time. Each series starts at
 * zero and adds, for each group of states sharing the same start time, the sum of that group's
 * per-state counts. The payloads are split into x and y lists and wrapped in CadenciaLiniaChart
 * objects, with the wrappers in Charts2 and the rendered charts in Charts.
 */
using IoT_Web.Maquines;


using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Charts
{

    public class ConjuntProductesLiniaGeneralCharts
    {
        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }

        public LiniaGeneral LiniaGeneral { get; set; }
        /// <summary>
        /// These states feed the rejects series through their ProductesRebuigEstat values,
        /// separately from LiniaGeneral.Estats.
        /// </summary>
        public List<Maquina.EstatMaquina> EstatsRebuig { get; set; }
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaLiniaChart> Charts2 { get; set; }
        /// <summary>
        /// The x value of the single zero point when a state list is empty.
        /// </summary>
        private DateTime Inici { get; set; }

        public ConjuntProductesLiniaGeneralCharts(LiniaGeneral LiniaGeneral, List<Maquina.EstatMaquina> estatsRebuig, DateTime inici)
        {
            this.LiniaGeneral = LiniaGeneral;
            EstatsRebuig = estatsRebuig;
            Inici = inici;
            ConstruirCharts();
        }

        private void ConstruirCharts()
        {
            this.Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaLiniaChart>();
            ChartInfo chartInfo = new ChartInfo();

            chartInfo.chartTitle = Recursos.Idioma.ProductesTotals;
            List<ProductesTotalsPayload> productes = ConstruirProductesTotals(LiniaGeneral);
            List<DateTime> xAxisValues = ObtenirXAxis(productes);
            List<double> yAxisValues = ObtenirYAxis(productes);
            var cadenciaCarter = new CadenciaLiniaChart(chartInfo, xAxisValues, yAxisValues);
            Charts2.Add(cadenciaCarter);
            Charts.Add(cadenciaCarter.GetChart());

            // Like the production chart, this title is set on the shared ChartInfo before the
            // rejects chart is built.
            chartInfo.chartTitle = Recursos.Idioma.Rebutjats;
            bool mostrarGrafica = true;
            List<ProductesTotalsPayload> productes2 = ConstruirProductesRebuigTotals();
            foreach (var productesPayload in productes2)
            {
                if (productesPayload.productesTotals != 0)
                {
                    mostrarGrafica = false;
                }
            }
            
            // An all-zero rejects series, including the empty-list case whose only point is zero,
            // adds no second chart.
            if(!mostrarGrafica)
            {
                List<DateTime> xAxisValues2 = ObtenirXAxis(productes2);
                List<double> yAxisValues2 = ObtenirYAxis(productes2);

                var cadenciaRebuig = new CadenciaLiniaChart(chartInfo, xAxisValues2, yAxisValues2);
                Charts2.Add(cadenciaRebuig);
                Charts.Add(cadenciaRebuig.GetChart());
            }
            
        }

        private List<ProductesTotalsPayload> ConstruirProductesTotals(LiniaGeneral LiniaGeneral)
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            if (LiniaGeneral.Estats.Count > 0)
            {
                // The zero point uses the first state in list order, while the loop below sorts by
                // start time, so this may not be the earliest start.
                DateTime dataInterval = LiniaGeneral.Estats.First().Inici;
                ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                {
                    dataFinal = dataInterval,
                    productesTotals = 0
                };
                chartPayload.Add(productesTotals);

                // The key's Hour is derived from Inici, so each group is in effect the set of
                // states with an identical start time. GroupBy keeps the sorted order of first
                // appearance.
                foreach (var grouping in LiniaGeneral.Estats.OrderBy(e => e.Inici).GroupBy(x => new { x.Inici, x.Inici.Hour }))
                {
                    // Each point adds the group's sum to the previous point, which makes a running
                    // total. Example: states at 10:00 (3), 10:00 (2) and 10:15 (4) give 0, then 5
                    // at 10:00, then 9 at 10:15. The zero point is already in the list, so a
                    // previous value always exists.
                    productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = grouping.LastOrDefault().Inici,
                        productesTotals = chartPayload.Count() > 0 ? chartPayload.LastOrDefault().productesTotals + grouping.Sum(x => x.ProductesFabricatsEstat) : grouping.Sum(x => x.ProductesFabricatsEstat)
                    };
                    chartPayload.Add(productesTotals);
                }
            }
            else
            {
                // With no states, a single zero point at Inici still gives the chart one value.
                ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                {
                    dataFinal = Inici,
                    productesTotals = 0
                };
                chartPayload.Add(productesTotals);
            }
            return chartPayload;
        }

        /// <summary>
        /// Builds the same running total over EstatsRebuig, summing ProductesRebuigEstat per start
        /// time.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesRebuigTotals()
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            if (EstatsRebuig.Count > 0)
            {
                DateTime dataInterval = EstatsRebuig[0].Inici;
                ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                {
                    dataFinal = dataInterval,
                    productesTotals = 0
                };
                chartPayload.Add(productesTotals);

                foreach (var grouping in EstatsRebuig.OrderBy(e => e.Inici).GroupBy(x => new { x.Inici, x.Inici.Hour }))
                {
                    productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = grouping.LastOrDefault().Inici,
                        productesTotals = chartPayload.Count() > 0 ? chartPayload.LastOrDefault().productesTotals + grouping.Sum(x => x.ProductesRebuigEstat) : grouping.Sum(x => x.ProductesRebuigEstat)
                    };
                    chartPayload.Add(productesTotals);
                }
            }
            else
            {
                ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                {
                    dataFinal = Inici,
                    productesTotals = 0
                };
                chartPayload.Add(productesTotals);
            }
            return chartPayload;
        }

        /// <summary>
        /// The values keep payload order so they pair with the x list index by index.
        /// </summary>
        private List<double> ObtenirYAxis(List<ProductesTotalsPayload> productes)
        {
            List<double> YValues = new List<double>();
            foreach (var productesPayload in productes)
            {
                YValues.Add(productesPayload.productesTotals);
            }
            return YValues;
        }

        /// <summary>
        /// Each x value is a group's start time, or Inici for the zero point.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<ProductesTotalsPayload> productes)
        {
            List<DateTime> XValues = new List<DateTime>();
            foreach (var productesPayload in productes)
            {
                XValues.Add(productesPayload.dataFinal);
            }
            return XValues;
        }
    }
}
