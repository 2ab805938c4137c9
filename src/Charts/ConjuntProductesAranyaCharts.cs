
/*
 * Builds the production chart for an Aranya's recorded states, and a rejects chart when the
 * rejects series holds any non-zero value. Nothing is built when the state list is empty, which
 * leaves Charts and Charts2 null. Both series read cumulative counters straight from the states.
 * Each series has one point at the first state, one point for each half-hour window that holds a
 * state, and a closing point at the last state. The points are split into x and y lists and
 * wrapped in a CadenciaAranyaChart; the wrapper goes into Charts2 and its rendered chart into
 * Charts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Charts
{
    public class ConjuntProductesAranyaCharts
    {
        /// <summary>
        /// One chart point, with dataFinal as the x value and productesTotals as the y value;
        /// dataInici is never set here.
        /// </summary>
        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }

        public Aranya Aranya { get; set; }
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntProductesAranyaCharts(Aranya aranya)
        {
            Aranya = aranya;
            // Both builders index Estats[0] and the last state, so they need a non-empty list.
            if (Aranya.Estats.Count() > 0)
            {
                ConstruirCharts();
            }
        }

        private void ConstruirCharts()
        {
            this.Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            // One ChartInfo instance is shared by both charts, and its title is changed before the
            // rejects chart.
            ChartInfo chartInfo = new ChartInfo();

            chartInfo.chartTitle = Recursos.Idioma.ProductesTotals;
            List<ProductesTotalsPayload> productes = ConstruirProductesTotals(Aranya);
            List<DateTime> xAxisValues = ObtenirXAxis(productes);
            List<double> yAxisValues = ObtenirYAxis(productes);
            var cadenciaCarter = new CadenciaAranyaChart(chartInfo, xAxisValues, yAxisValues);
            Charts2.Add(cadenciaCarter);
            Charts.Add(cadenciaCarter.GetChart());

            chartInfo.chartTitle = Recursos.Idioma.Rebutjats;
            // The flag turns false on the first non-zero reject value, and the Rebutjats chart is
            // added only then, so an all-zero series leaves a single chart.
            bool mostrarGrafica = true;
            List<ProductesTotalsPayload> productes2 = ConstruirProductesRebuigTotals(Aranya);
            foreach (var productesPayload in productes2)
            {
                if (productesPayload.productesTotals != 0)
                {
                    mostrarGrafica = false;
                }
            }

            if (!mostrarGrafica)
            {
                List<DateTime> xAxisValues2 = ObtenirXAxis(productes2);
                List<double> yAxisValues2 = ObtenirYAxis(productes2);
                var cadenciaRebuig = new CadenciaAranyaChart(chartInfo, xAxisValues2, yAxisValues2);
                Charts2.Add(cadenciaRebuig);
                Charts.Add(cadenciaRebuig.GetChart());
            }
        }

        /// <summary>
        /// Each point is a counter reading rather than a difference: the last ProductesTotals seen
        /// in each half-hour window, stamped at that state's start. The opening point reads the
        /// first state's counter.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(Aranya Aranya)
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            DateTime dataInterval;
            dataInterval = Aranya.Estats[0].Inici;
            ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
            {
                dataFinal = dataInterval,
                productesTotals = Aranya.Estats[0].ProductesTotals
            };
            chartPayload.Add(productesTotals);

            while (dataInterval < Aranya.Estats[Aranya.Estats.Count - 1].Final)
            {
                int suma = 0;
                DateTime dataFinalInterval = dataInterval.AddHours(0.5);
                // Both bounds are exclusive, so a state that starts exactly on a window boundary
                // falls in no window. Example: from 08:00, states at 08:00, 08:30 and 08:45 give
                // an empty (08:00, 08:30) window and a (08:30, 09:00) window holding only 08:45;
                // the opening point covers 08:00, but the 08:30 state is skipped.
                List<Aranya.EstatAranya> AranyaEstatsInterval = Aranya.Estats.FindAll(c => c.Inici > dataInterval && c.Inici < dataFinalInterval);

                if (AranyaEstatsInterval.Count > 0)
                {
                    suma = AranyaEstatsInterval[AranyaEstatsInterval.Count - 1].ProductesTotals;
                    productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = AranyaEstatsInterval[AranyaEstatsInterval.Count - 1].Inici,
                        productesTotals = suma
                    };
                    chartPayload.Add(productesTotals);
                }

                dataInterval = dataInterval.AddHours(0.5);
            }

            // The closing point comes from the last state in list order and can repeat the last
            // windowed point.
            productesTotals = new ProductesTotalsPayload()
            {
                dataFinal = Aranya.Estats[Aranya.Estats.Count - 1].Inici,
                productesTotals = Aranya.Estats[Aranya.Estats.Count - 1].ProductesTotals
            };
            chartPayload.Add(productesTotals);
            return chartPayload;
        }

        /// <summary>
        /// Uses the same half-hour windowing over RebuigTotal; only the closing point differs from
        /// the production builder.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesRebuigTotals(Aranya Aranya)
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            DateTime dataInterval;
            dataInterval = Aranya.Estats[0].Inici;
            ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
            {
                dataFinal = dataInterval,
                productesTotals = Aranya.Estats[0].RebuigTotal
            };
            chartPayload.Add(productesTotals);

            while (dataInterval < Aranya.Estats[Aranya.Estats.Count - 1].Final)
            {
                int suma = 0;
                DateTime dataFinalInterval = dataInterval.AddHours(0.5);
                List<Aranya.EstatAranya> aranyaEstatsInterval = Aranya.Estats.FindAll(c => c.Inici > dataInterval && c.Inici < dataFinalInterval);

                if (aranyaEstatsInterval.Count > 0)
                {
                    suma = aranyaEstatsInterval[aranyaEstatsInterval.Count - 1].RebuigTotal;
                    productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = aranyaEstatsInterval[aranyaEstatsInterval.Count - 1].Inici,
                        productesTotals = suma
                    };
                    chartPayload.Add(productesTotals);
                }

                dataInterval = dataInterval.AddHours(0.5);
            }

            // This closing point takes the spread between the highest and lowest RebuigTotal over
            // all states, not the last reading, and still plots it at the last state's start.
            // Example: readings of 4, 7 and 10 give 6.
            productesTotals = new ProductesTotalsPayload()
            {
                dataFinal = Aranya.Estats[Aranya.Estats.Count - 1].Inici,
                productesTotals = Aranya.Estats.Max(e => e.RebuigTotal) - Aranya.Estats.Min(e => e.RebuigTotal)
            };
            chartPayload.Add(productesTotals);
            return chartPayload;
        }

        /// <summary>
        /// The y values keep payload order, so index i matches index i of the x list.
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
        /// The x values are each point's dataFinal, which is a state start time.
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
