/*
 * Builds two time-series charts for one Sortida from its Estats: a pallet-total line sampled about
 * once per hour, and a rejects series at the same timestamps. Both series follow the same path. A
 * payload list is built from the states and split into parallel DateTime X and double Y lists.
 * Those lists are wrapped in a CadenciaAranyaChart and added to Charts2, and its GenericChart goes
 * into Charts at the same index.
 */
using Plotly.NET;
using static Plotly.NET.GenericChart;
using Recursos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;


namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsSortidaCharts
    {

        public Sortida Sortida { get; set; }
        /// <summary>
        /// Null until ConstruirCharts runs; afterwards it holds the pallet chart first and the
        /// rejects chart second, matching Charts2.
        /// </summary>
        public List<GenericChart> Charts { get; set; } = null;

        public List<CadenciaAranyaChart> Charts2 { get; set; } = null;

        public ConjuntProductesTotalsSortidaCharts(Sortida Sortida)
        {
            this.Sortida = Sortida;
            // The payload builders index Estats[0] and the last state, so charts are built only
            // when there is at least one state; otherwise Charts and Charts2 stay null.
            if (Sortida.Estats.Count() > 0)
            {
                ConstruirCharts();
            }

        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            ChartInfo i1 = new ChartInfo();
            i1.chartTitle = Recursos.Idioma.PaletsTotals;

            List<ProductesTotalsPayload> productes1 = ConstruirProductesTotals(this.Sortida);

            List<DateTime> xAxis1 = ObtenirXAxis(productes1);
            List<double> yAxis1 = ObtenirYAxis(productes1);

            // Both axes come from the same payload list in the same order, so point i pairs
            // dataFinal and productesTotals of payload i.
            CadenciaAranyaChart chart1 = new CadenciaAranyaChart(i1, xAxis1, yAxis1);
            Charts2.Add(chart1);
            Charts.Add(chart1.GetChart());

            ChartInfo i2 = new ChartInfo();
            i2.chartTitle = Recursos.Idioma.Rebutjats;

            List<ProductesTotalsPayload> productes2 = ConstruirProductesTotals2(this.Sortida);

            List<DateTime> xAxis2 = ObtenirXAxis(productes2);
            List<double> yAxis2 = ObtenirYAxis(productes2);

            CadenciaAranyaChart chart2 = new CadenciaAranyaChart(i2, xAxis2, yAxis2);
            Charts2.Add(chart2);
            Charts.Add(chart2.GetChart());


        }

        /// <summary>
        /// Construeix la llista de palets totals de la sortida, amb l'últim valor de cada hora.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(Sortida Sortida)
        {

            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();

            // The series opens with the first state's start and pallet count, then walks one-hour
            // windows from that start until the window start reaches the last state's Final.
            DateTime dataInterval = Sortida.Estats[0].Inici;
            ProductesTotalsPayload payload = new ProductesTotalsPayload { dataFinal = dataInterval, productesTotals = Sortida.Estats[0].PaletsTotals };
            productes.Add(payload);
            while (dataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {

                double sumProductes = 0;
                DateTime suma = dataInterval.AddHours(1);
                // Both bounds are strict, so a state starting exactly on a window start falls in
                // no window; only the first state is still covered, by the point added before the
                // loop.
                List<Sortida.EstatSortida> estats = Sortida.Estats.FindAll(c => c.Inici > dataInterval && c.Inici < suma);

                // Hours with no state starting inside them add no point.
                if (estats.Count > 0)
                {
                    // The last matching state in list order gives the value, so each point is the
                    // pallet count at that state, not a sum. Example: states at 08:00, 08:20,
                    // 08:50, 09:30 with last Final 10:00 give points 08:00, 08:50, 09:30 and 09:30
                    // again.
                    sumProductes = estats[estats.Count() - 1].PaletsTotals;
                    payload = new ProductesTotalsPayload { dataFinal = estats[estats.Count() - 1].Inici, productesTotals = sumProductes };
                    productes.Add(payload);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            // The closing point repeats the last state, so it appears twice when it also fell
            // inside an hour window.
            payload = new ProductesTotalsPayload { dataFinal = Sortida.Estats[Sortida.Estats.Count() - 1].Inici, productesTotals = Sortida.Estats[Sortida.Estats.Count() - 1].PaletsTotals};
            productes.Add(payload);


            return productes;
        }

        /// <summary>
        /// Construeix la llista de punts del gràfic de rebutjats de la sortida, amb l'últim valor de cada hora.
        /// La sortida no compta rebutjats (ProductesRebutjats sempre és 0): cada punt val 0.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals2(Sortida Sortida)
        {

            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();

            DateTime dataInterval = Sortida.Estats[0].Inici;
            // Walks the same windows as ConstruirProductesTotals, so this series gets exactly the
            // pallet series' timestamps.
            ProductesTotalsPayload payload = new ProductesTotalsPayload { dataFinal = dataInterval, productesTotals = 0 };
            productes.Add(payload);
            while (dataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {

                double sumProductes = 0;
                DateTime suma = dataInterval.AddHours(1);
                List<Sortida.EstatSortida> estats = Sortida.Estats.FindAll(c => c.Inici > dataInterval && c.Inici < suma);

                if (estats.Count > 0)
                {
                    sumProductes = 0;
                    payload = new ProductesTotalsPayload { dataFinal = estats[estats.Count() - 1].Inici, productesTotals = sumProductes };
                    productes.Add(payload);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            payload = new ProductesTotalsPayload { dataFinal = Sortida.Estats[Sortida.Estats.Count() - 1].Inici, productesTotals = 0};
            productes.Add(payload);


            return productes;
        }

        /// <summary>
        /// Keeps list order, as ObtenirXAxis does, so the two axes stay index-aligned.
        /// </summary>
        private List<double> ObtenirYAxis(List<ProductesTotalsPayload> productes)
        {
            List<double> YAxis = new List<double>();
            foreach (ProductesTotalsPayload payload in productes)
            {
                YAxis.Add(payload.productesTotals);
            }
            return YAxis;
        }
        private List<DateTime> ObtenirXAxis(List<ProductesTotalsPayload> productes)
        {
            List<DateTime> XAxis = new List<DateTime>();
            foreach (ProductesTotalsPayload payload in productes)
            {
                XAxis.Add(payload.dataFinal);
            }
            return XAxis;
        }

        /// <summary>
        /// One chart point: dataFinal is the X value and productesTotals the Y value.
        /// </summary>
        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }

            public double productesTotals { get; set; }



        }

    }
}
