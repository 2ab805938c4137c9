
/*
 * Builds two time-series charts from a Transfer's recorded states: one for Deixades_Simples and
 * one for Deixades_Dobles. The constructor builds them only when the transfer has at least one
 * state; otherwise Charts and Charts2 stay null. Each series slides a one-hour window over the
 * states and turns the counter's rise inside each window into a payload point. The points are then
 * split into x (time) and y (count) lists for a CadenciaAranyaChart. Charts2 holds the wrapper
 * objects and Charts their rendered Plotly charts, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Maquines;

namespace IoT_Web.Charts
{
    public class ConjuntDeixadesTotalsTransferCharts
    {
        /// <summary>
        /// One chart point, with dataFinal as the x value and productesTotals as the y value; the
        /// builders in this class never fill dataInici.
        /// </summary>
        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }

        public Transfer Transfer { get; set; }
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntDeixadesTotalsTransferCharts(Transfer Transfer)
        {
            this.Transfer = Transfer;
            bool crearCharts = false;
            // The builders index Estats[0] and the last element, so they only run on a non-empty
            // list.
            if (this.Transfer.Estats.Count() > 0)
            {
                crearCharts = true;
            }
            if (crearCharts)
            {
                ConstruirCharts();
            }
        }

        private void ConstruirCharts()
        {
            this.Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();

            // The same ChartInfo instance is passed to both charts, and only its title is changed
            // before the second one.
            ChartInfo chartInfo = new ChartInfo();

            chartInfo.chartTitle = Recursos.Idioma.DeixadesSimples;
            List<ProductesTotalsPayload> productes = ConstruirDeixadesSimplesTotals(Transfer);
            List<DateTime> xAxisValues = ObtenirXAxis(productes);
            List<double> yAxisValues = ObtenirYAxis(productes);
            CadenciaAranyaChart carter = new CadenciaAranyaChart(chartInfo, xAxisValues, yAxisValues);
            Charts2.Add(carter);
            Charts.Add(carter.GetChart());

            chartInfo.chartTitle = Recursos.Idioma.DeixadesDobles;
            productes = ConstruirDeixadesDoblesTotals(Transfer);
            xAxisValues = ObtenirXAxis(productes);
            yAxisValues = ObtenirYAxis(productes);
            CadenciaAranyaChart rebuig = new CadenciaAranyaChart(chartInfo, xAxisValues, yAxisValues);
            Charts2.Add(rebuig);
            Charts.Add(rebuig.GetChart());
        }

        /// <summary>
        /// Walks one-hour windows from the first state's start until a window start reaches the
        /// last state's end. Each window takes the states whose start falls inside it, both ends
        /// included, and records the last one's Deixades_Dobles minus the first one's, stamped at
        /// the first one's start. Example: states at 10:00 (5), 10:30 (12) and 11:00 (20) give 15
        /// for the 10:00 window and 0 for the 11:00 window, because the 11:00 state lies on both
        /// boundaries. Windows with no states add no point.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirDeixadesDoblesTotals(Transfer Transfer)
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            DateTime dataInterval;
            dataInterval = Transfer.Estats[0].Inici;

            while (dataInterval < Transfer.Estats[Transfer.Estats.Count() - 1].Final)
            {
                int suma = 0;
                DateTime dataFinalInterval = dataInterval.AddHours(1);
                // FindAll keeps list order, so the first and last matches are the earliest and
                // latest only if Estats is sorted by start.
                List<Transfer.EstatTransfer> transferEstatsInterval = Transfer.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataFinalInterval);

                if (transferEstatsInterval.Count > 0)
                {
                    suma = transferEstatsInterval[transferEstatsInterval.Count() - 1].Deixades_Dobles - (transferEstatsInterval[0].Deixades_Dobles);
                    ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = transferEstatsInterval[0].Inici,
                        productesTotals = suma
                    };
                    chartPayload.Add(productesTotals);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            return chartPayload;
        }

        /// <summary>
        /// Uses the same hourly windowing as the double-drop builder, applied to the
        /// Deixades_Simples counter.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirDeixadesSimplesTotals(Transfer Transfer)
        {
            List<ProductesTotalsPayload> chartPayload = new List<ProductesTotalsPayload>();
            DateTime dataInterval;
            dataInterval = Transfer.Estats[0].Inici;

            while (dataInterval < Transfer.Estats[Transfer.Estats.Count() - 1].Final)
            {
                int suma = 0;
                DateTime dataFinalInterval = dataInterval.AddHours(1);
                List<Transfer.EstatTransfer> transferEstatsInterval = Transfer.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataFinalInterval);

                if (transferEstatsInterval.Count > 0)
                {
                    suma = transferEstatsInterval[transferEstatsInterval.Count() - 1].Deixades_Simples - (transferEstatsInterval[0].Deixades_Simples);
                    ProductesTotalsPayload productesTotals = new ProductesTotalsPayload()
                    {
                        dataFinal = transferEstatsInterval[0].Inici,
                        productesTotals = suma
                    };
                    chartPayload.Add(productesTotals);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            return chartPayload;
        }

        /// <summary>
        /// Values stay in payload order, so they pair index by index with the list from
        /// ObtenirXAxis.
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
        /// The x values come from dataFinal, which the builders set to the start of each window's
        /// first state.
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
