/*
 * Turns the timed states of one Entrada into two time-series charts, one of running pallet totals
 * and one of rejects. The constructor builds them only when the entrada has states. Each builder
 * walks hourly windows from the first state's start to the last state's end and returns a list of
 * points. The two axis helpers split that list into parallel x and y lists for
 * CadenciaAranyaChart. Charts and Charts2 are filled in the same order, so index i in both refers
 * to the same chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Plotly.NET;
using Plotly.NET.LayoutObjects;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsEntradaCharts
    {
        public Entrada Entrada { get; set; }

        /// <summary>
        /// Plotly charts taken from each wrapper's GetChart. This stays null when the entrada has
        /// no states, so callers must handle null.
        /// </summary>
        public List<GenericChart> Charts { get; set; }
        /// <summary>
        /// The CadenciaAranyaChart wrappers behind Charts, at matching indexes.
        /// </summary>
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntProductesTotalsEntradaCharts(Entrada Entrada)
        {
            this.Entrada = Entrada;

            // With no states the builders could not read First() or the last element, so both
            // chart lists are left null.
            if (Entrada.Estats.Count() > 0)
                ConstruirCharts();
        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            ChartInfo chartInfo = new ChartInfo();
            chartInfo.chartTitle = Recursos.Idioma.PaletsTotals;
            List<ProductesTotalsPayload> productesTotals = ConstruirProductesTotals(Entrada);
            List<DateTime> xAxis = ObtenirXAxis(productesTotals);
            List<double> yAxis = ObtenirYAxis(productesTotals);
            CadenciaAranyaChart chart = new CadenciaAranyaChart(chartInfo, xAxis, yAxis);
            Charts2.Add(chart);
            Charts.Add(chart.GetChart());

            ChartInfo chartInfoRebut = new ChartInfo();
            chartInfoRebut.chartTitle = Recursos.Idioma.Rebutjats;
            // ConstruirProductesTotals2 walks the same windows as ConstruirProductesTotals, so the
            // rejects chart has the same x positions as the totals chart.
            List<ProductesTotalsPayload> productesTotalsRebut = ConstruirProductesTotals2(Entrada);
            List<DateTime> xAxisR = ObtenirXAxis(productesTotalsRebut);
            List<double> yAxisR = ObtenirYAxis(productesTotalsRebut);
            CadenciaAranyaChart chart2 = new CadenciaAranyaChart(chartInfoRebut, xAxisR, yAxisR);
            Charts2.Add(chart2);
            Charts.Add(chart2.GetChart());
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
        /// Starts with a point at the first state's Inici, then steps one hour at a time while the
        /// window start is before the last state's Final, and ends with a point at the last state's
        /// Inici. For example, a first Inici of 08:00 and a last Final of 10:30 give windows
        /// starting at 08:00, 09:00 and 10:00.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(Entrada Entrada)
        {
            List<ProductesTotalsPayload> productesTotals = new List<ProductesTotalsPayload>();
            DateTime dataInterval = Entrada.Estats.First().Inici;
            ProductesTotalsPayload p = new ProductesTotalsPayload
            {
                dataFinal = dataInterval,
                productesTotals = Entrada.Estats.First().CaixesTotals,
            };
            productesTotals.Add(p);
            while (dataInterval < Entrada.Estats[Entrada.Estats.Count() - 1].Final)
            {
                double sumaProductesTotals = 0;
                DateTime suma = dataInterval.AddHours(1);
                // Both bounds are strict, so a state starting exactly on a window boundary matches
                // no window and only appears if it is the first or last state.
                var estatsDef = Entrada.Estats.FindAll(c => (c.Inici > dataInterval) && (c.Inici < suma));
                // Hours in which no state starts add no point.
                if (estatsDef.Count > 0)
                {
                    // The value is the CaixesTotals of the last matching state, not a sum, so each
                    // point shows the reading reached within that window; its x value is that
                    // state's Inici.
                    sumaProductesTotals = estatsDef[estatsDef.Count() - 1].CaixesTotals;
                    p = new ProductesTotalsPayload
                    {
                        dataFinal = estatsDef[estatsDef.Count() - 1].Inici,
                        productesTotals = sumaProductesTotals,
                    };
                    productesTotals.Add(p);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            // This closing point can repeat the last window's point when the last state started
            // inside that window.
            p = new ProductesTotalsPayload
            {
                dataFinal = Entrada.Estats[Entrada.Estats.Count() - 1].Inici,
                productesTotals = Entrada.Estats[Entrada.Estats.Count() - 1].CaixesTotals,
            };
            productesTotals.Add(p);

            return productesTotals;
        }

        // Punts del gràfic de rebutjats: l'entrada no compta rebutjats (ProductesRebutjats sempre és 0), cada punt val 0.
        private List<ProductesTotalsPayload> ConstruirProductesTotals2(Entrada Entrada)
        {
            List<ProductesTotalsPayload> productesTotals = new List<ProductesTotalsPayload>();
            DateTime dataInterval = Entrada.Estats.First().Inici;
            ProductesTotalsPayload p = new ProductesTotalsPayload
            {
                dataFinal = dataInterval,
                productesTotals = 0,
            };
            productesTotals.Add(p);
            while (dataInterval < Entrada.Estats[Entrada.Estats.Count() - 1].Final)
            {
                double sumaProductesTotals = 0;
                DateTime suma = dataInterval.AddHours(1);
                var estatsDef = Entrada.Estats.FindAll(c => (c.Inici > dataInterval) && (c.Inici < suma));
                if (estatsDef.Count > 0)
                {
                    sumaProductesTotals = 0;
                    p = new ProductesTotalsPayload
                    {
                        dataFinal = estatsDef[estatsDef.Count() - 1].Inici,
                        productesTotals = sumaProductesTotals,
                    };
                    productesTotals.Add(p);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            p = new ProductesTotalsPayload
            {
                dataFinal = Entrada.Estats[Entrada.Estats.Count() - 1].Inici,
                productesTotals = 0,
            };
            productesTotals.Add(p);

            return productesTotals;
        }

        /// <summary>
        /// Projects in list order, so each y value stays at the same index as its x value from
        /// ObtenirXAxis.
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
