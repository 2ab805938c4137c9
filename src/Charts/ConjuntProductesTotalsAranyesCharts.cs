/*
 * Turns each Aranya's list of Estats into time series and wraps them as Plotly charts. The
 * constructor builds everything at once. ConstruirCharts walks the aranyes that have states and
 * samples each one into 30-minute points with ConstruirProductesTotals and
 * ConstruirProductesRebuigTotals. It splits those points into x and y lists and hands them to
 * CadenciaAranyaChart. Charts2 keeps the wrapper objects and Charts the GenericChart each one
 * returns, added in step, so index i in both lists refers to the same chart; when aranyes is empty
 * neither list is created and both stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Plotly.NET;
using Plotly.NET.LayoutObjects;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsAranyesCharts
    {
        public List<Aranya> aranyes { get; set; }

        public List<GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntProductesTotalsAranyesCharts(List<Aranya> aranyes)
        {
            this.aranyes = aranyes;

            if (aranyes.Count() > 0)
                ConstruirCharts();
        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            // Aranyes without states are skipped because both sampling methods read the first and
            // last Estat without checking. Each aranya yields its production chart, optionally
            // followed directly by its rejects chart.
            foreach (Aranya aranya in aranyes.Where(a => a.Estats.Count > 0))
            {
                ChartInfo chartInfo = new ChartInfo();
                chartInfo.chartTitle = aranya.NomTraduit;
                List<ProductesTotalsPayload> productesTotals = ConstruirProductesTotals(aranya);
                List<DateTime> xAxis = ObtenirXAxis(productesTotals);
                List<double> yAxis = ObtenirYAxis(productesTotals);
                CadenciaAranyaChart chart = new CadenciaAranyaChart(chartInfo, xAxis, yAxis);
                Charts2.Add(chart);
                Charts.Add(chart.GetChart());
                ChartInfo chartInfoRebut = new ChartInfo();
                chartInfoRebut.chartTitle = aranya.NomTraduit + "_" + Recursos.Idioma.Rebutjats;
                // The rejects chart is added only if at least one sampled value is non-zero:
                // values 0, 0, 0 leave no_data true and add no chart, while 0, 2, 0 add it.
                bool no_data = true;
                List<ProductesTotalsPayload> productesRebuigTotals = ConstruirProductesRebuigTotals(aranya);
                foreach (ProductesTotalsPayload p in productesRebuigTotals)
                {
                    if (p.productesTotals != 0)
                    {
                        no_data = false;
                    }
                }

                if (!no_data)
                {
                    List<DateTime> xAxisR = ObtenirXAxis(productesRebuigTotals);
                    List<double> yAxisR = ObtenirYAxis(productesRebuigTotals);

                    CadenciaAranyaChart chart2 = new CadenciaAranyaChart(chartInfoRebut, xAxisR, yAxisR);
                    Charts2.Add(chart2);

                    Charts.Add(chart2.GetChart());
                }
            }
        }

        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
            public ProductesTotalsPayload()
            { }
        }

        /// <summary>
        /// Emits a point at the first state's Inici, then steps in 30-minute windows while the
        /// window start is before the last state's Final. Each window adds the ProductesTotals of
        /// the last state whose Inici lies inside it, and empty windows add nothing. FindAll keeps
        /// list order, so that last match is the latest state only if Estats is ordered by Inici.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(Aranya Aranya)
        {
            List<ProductesTotalsPayload> productesTotals = new List<ProductesTotalsPayload>();
            DateTime dataInterval = Aranya.Estats.First().Inici;
            ProductesTotalsPayload p = new ProductesTotalsPayload
            {
                dataFinal = dataInterval,
                productesTotals = Aranya.Estats.First().ProductesTotals,
            };
            productesTotals.Add(p);
            while (dataInterval < Aranya.Estats[Aranya.Estats.Count() - 1].Final)
            {
                int sumaProductesTotals = 0;
                DateTime suma = dataInterval.AddMinutes(30);
                // Both bounds are strict, so a state starting exactly on a window edge is dropped.
                // With dataInterval 08:00, a state at 08:30 is outside this window and also
                // outside the next one, which opens at 08:30.
                var estatsDef = Aranya.Estats.FindAll(c => (c.Inici > dataInterval) && (c.Inici < suma));
                if (estatsDef.Count > 0)
                {
                    sumaProductesTotals = estatsDef[estatsDef.Count() - 1].ProductesTotals;
                    p = new ProductesTotalsPayload
                    {
                        dataFinal = estatsDef[estatsDef.Count() - 1].Inici,
                        productesTotals = sumaProductesTotals,
                    };
                    productesTotals.Add(p);
                }

                dataInterval = dataInterval.AddMinutes(30);
            }
            // Closes the series with the last state's Inici and value. With a first Inici of
            // 08:00, states starting 08:10, 08:25 and 08:40, and a last Final of 09:00, the points
            // are 08:00, 08:25, 08:40, and then 08:40 again from this step.
            p = new ProductesTotalsPayload
            {
                dataFinal = Aranya.Estats[Aranya.Estats.Count() - 1].Inici,
                productesTotals = Aranya.Estats[Aranya.Estats.Count() - 1].ProductesTotals,
            };
            productesTotals.Add(p);

            return productesTotals;
        }

        /// <summary>
        /// Uses the same 30-minute sampling as ConstruirProductesTotals but reads RebuigTotal, and
        /// its closing point is dated at the last state's Final rather than its Inici.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesRebuigTotals(Aranya Aranya)
        {
            List<ProductesTotalsPayload> productesTotals = new List<ProductesTotalsPayload>();
            DateTime dataInterval = Aranya.Estats.First().Inici;
            ProductesTotalsPayload p = new ProductesTotalsPayload
            {
                dataFinal = dataInterval,
                productesTotals = Aranya.Estats.First().RebuigTotal,
            };
            productesTotals.Add(p);
            while (dataInterval < Aranya.Estats[Aranya.Estats.Count() - 1].Final)
            {
                int sumaProductesTotals = 0;
                DateTime suma = dataInterval.AddMinutes(30);
                var estatsDef = Aranya.Estats.FindAll(c => (c.Inici > dataInterval) && (c.Inici < suma));
                if (estatsDef.Count > 0)
                {
                    sumaProductesTotals = estatsDef[estatsDef.Count() - 1].RebuigTotal;
                    p = new ProductesTotalsPayload
                    {
                        dataFinal = estatsDef[estatsDef.Count() - 1].Inici,
                        productesTotals = sumaProductesTotals,
                    };
                    productesTotals.Add(p);
                }
                dataInterval = dataInterval.AddMinutes(30);
            }
            p = new ProductesTotalsPayload
            {
                dataFinal = Aranya.Estats[Aranya.Estats.Count() - 1].Final,
                productesTotals = Aranya.Estats[Aranya.Estats.Count() - 1].RebuigTotal,
            };
            productesTotals.Add(p);

            return productesTotals;
        }

        /// <summary>
        /// Values are taken in list order, so index i pairs with index i of ObtenirXAxis.
        /// </summary>
        private List<double> ObtenirYAxis(List<ProductesTotalsPayload> productes)
        {
            List<double> list = new List<double>();
            foreach (ProductesTotalsPayload p in productes)
            {
                list.Add(p.productesTotals);
            }
            return list;
        }

        /// <summary>
        /// Each x value is the point's dataFinal, meaning the Inici of the state it was sampled
        /// from, or the last Final for the closing rejects point.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<ProductesTotalsPayload> productes)
        {
            List<DateTime> list = new List<DateTime>();
            foreach (ProductesTotalsPayload p in productes)
            {
                list.Add(p.dataFinal);
            }
            return list;
        }
    }
}
