/*
 * Builds two hourly charts of grab counts from a Transfer, one for single grabs and one for double
 * grabs. The constructor stores the Transfer and calls ConstruirCharts only when it has at least
 * one state; otherwise Charts and Charts2 stay null. Each series splits the state records into
 * 60-minute windows and takes the difference between the last and first counter values in each
 * window. The resulting payloads are then split into x and y lists for a CadenciaAranyaChart.
 */
using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Recursos;
using System;
using System.Collections.Generic;
using System.Linq;

using Plotly.NET.TraceObjects;
using Plotly.NET.ConfigObjects;
using Color = Plotly.NET.Color;
using IoT_Web.Maquines;

namespace IoT_Web.Charts
{
    public class ConjuntAgafadesTotalsTransferCharts
    {
        public Transfer Transfer { get; set; }

        /// <summary>
        /// Rendered figures, in the same order as the chart objects in Charts2: single grabs first,
        /// then double grabs.
        /// </summary>
        public List<GenericChart> Charts { get; set; }

        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntAgafadesTotalsTransferCharts(Transfer Transfer)
        {
            this.Transfer = Transfer;

            bool EsPotConstruirEstats = false;
            // The builders index the first and last state, so an empty Estats list must skip them.
            // In that case both chart lists remain null.
            if (Transfer.Estats.Count() > 0)
            {
                EsPotConstruirEstats = true;
            }


            if (EsPotConstruirEstats)
            {
                ConstruirCharts();
            }
        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();

            // ChartInfo is a struct, so each constructor call receives a copy. Setting chartTitle
            // before the second chart does not change the first.
            ChartInfo chartInfo = new ChartInfo();
            List<ProductesTotalsPayload> productes;
            List<DateTime> xAxis;
            List<double> yAxis;

            chartInfo.chartTitle = Recursos.Idioma.AgafadesSimples;
            productes = ConstruirAgafadesSimplesTotals(Transfer);
            xAxis = ObtenirXAxis(productes);
            yAxis = ObtenirYAxis(productes);
            CadenciaAranyaChart chart1 = new CadenciaAranyaChart(chartInfo, xAxis, yAxis);
            Charts2.Add(chart1);
            Charts.Add(chart1.GetChart());


            chartInfo.chartTitle = Recursos.Idioma.AgafadesDobles;
            productes = ConstruirAgafadesDoblesTotals(Transfer);
            xAxis = ObtenirXAxis(productes);
            yAxis = ObtenirYAxis(productes);
            CadenciaAranyaChart chart2 = new CadenciaAranyaChart(chartInfo, xAxis, yAxis);
            Charts2.Add(chart2);
            Charts.Add(chart2.GetChart());
        }

        private List<ProductesTotalsPayload> ConstruirAgafadesDoblesTotals(Transfer Transfer)
        {
            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();

            // Windows start at the first state's start time and advance by 60 minutes while they
            // begin before the last state's end time.
            DateTime dataInterval = Transfer.Estats[0].Inici;

            while (dataInterval < Transfer.Estats[Transfer.Estats.Count() - 1].Final)
            {
                int agafadesTotals = 0;
                DateTime dataSumada = dataInterval.AddMinutes(60);
                List<Transfer.EstatTransfer> estats;

                // Both bounds are inclusive, so a state starting exactly on a window boundary
                // matches two adjacent windows.
                estats = Transfer.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataSumada);

                if (estats.Count > 0)
                {
                    // Takes the counter difference between the last and first matching states in
                    // list order. For example, Agafades_Dobles of 120 at 10:05 and 150 at 10:55
                    // gives 30, and a single match gives 0. Windows with no states add no point.
                    agafadesTotals = estats[estats.Count() - 1].Agafades_Dobles - estats[0].Agafades_Dobles;
                    // The point is placed at the first matching state's start, not at the window
                    // start, and dataInici is left unset.
                    ProductesTotalsPayload product = new ProductesTotalsPayload()
                    {
                        dataFinal = estats[0].Inici,
                        productesTotals = agafadesTotals
                    };

                    productes.Add(product);
                }

                dataInterval = dataInterval.AddMinutes(60);
            }

            return productes;
        }

        /// <summary>
        /// Uses the same windowing as ConstruirAgafadesDoblesTotals, applied to the
        /// Agafades_Simples counter.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirAgafadesSimplesTotals(Transfer Transfer)
        {
            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();

            DateTime dataInterval = Transfer.Estats[0].Inici;

            while (dataInterval < Transfer.Estats[Transfer.Estats.Count() - 1].Final)
            {
                int agafadesTotals = 0;
                DateTime dataSumada = dataInterval.AddMinutes(60);
                List<Transfer.EstatTransfer> estats;

                estats = Transfer.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataSumada);

                if (estats.Count > 0)
                {
                    agafadesTotals = estats[estats.Count() - 1].Agafades_Simples - estats[0].Agafades_Simples;
                    ProductesTotalsPayload product = new ProductesTotalsPayload()
                    {
                        dataFinal = estats[0].Inici,
                        productesTotals = agafadesTotals
                    };

                    productes.Add(product);
                }

                dataInterval = dataInterval.AddMinutes(60);
            }

            return productes;
        }

        //Se agrega para la grafica aranya
        private List<double> ObtenirYAxis(List<ProductesTotalsPayload> productes)
        {
            // Copies each payload's total in order, keeping indices aligned with the list from
            // ObtenirXAxis.
            List<double> yAxis = new List<double>();

            foreach (ProductesTotalsPayload producte in productes)
            {
                yAxis.Add(producte.productesTotals);
            }

            return yAxis;
        }

        private List<DateTime> ObtenirXAxis(List<ProductesTotalsPayload> productes)
        {
            // Collects dataFinal values in payload order, so each x pairs with the y at the same
            // index.
            List<DateTime> yAxis = new List<DateTime>();

            foreach (ProductesTotalsPayload producte in productes)
            {
                yAxis.Add(producte.dataFinal);
            }

            return yAxis;
        }

        /// <summary>
        /// Holds one window's result: dataFinal is the point's timestamp and productesTotals the
        /// counter difference.
        /// </summary>
        private class ProductesTotalsPayload {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }

    }
}
