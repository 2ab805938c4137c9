/*
 * Builds a single chart of a Transfer's cadence values over time. The constructor calls
 * ConstruirCharts only if Cadencies is non-empty. That leaves Charts and Charts2 null when there
 * is no data, and lets ConstruirCadencies index the first and last interval without a check. The
 * series starts at the first interval's Inici, has one point per hourly window, and ends at the
 * last interval's Final.
 */
using static IoT_Web.Constants;
using static IoT_Web.Maquines.Maquina;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Maquines;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesTransferCharts
    {
        public Transfer Transfer { get; set; }

        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntCadenciesTransferCharts(Transfer Transfer)
        {
            this.Transfer = Transfer;
            bool dataExists = false;
            if (Transfer.Cadencies.Count() > 0)
            {
                dataExists = true;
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

            ChartInfo chartData = new ChartInfo();
            chartData.chartTitle = Recursos.Idioma.Cadencies;

            var totsProds = ConstruirCadencies(Transfer);

            var xList = ObtenirXAxis(totsProds);
            var yList = ObtenirYAxis(totsProds);

            CadenciaAranyaChart CadenciaAranyaChart = new CadenciaAranyaChart(chartData, xList, yList);
            Charts2.Add(CadenciaAranyaChart);
            Charts.Add(CadenciaAranyaChart.GetChart());
        }

        /// <summary>
        /// The first point uses the first interval's own Valor at its Inici. The closing point uses
        /// the last interval's Valor at its Final.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirCadencies(Transfer Transfer)
        {
            List<ProductesTotalsPayload> final = new List<ProductesTotalsPayload>();
            var dataInterval = Transfer.Cadencies[0].Inici;

            var TR = new ProductesTotalsPayload()
            {
                dataInici = Transfer.Cadencies[0].Inici,
                dataFinal = dataInterval,
                productesTotals = Transfer.Cadencies[0].Valor
            };
            final.Add(TR);

            while (dataInterval < Transfer.Cadencies[Transfer.Cadencies.Count() - 1].Final)
            {
                int cont = 0;
                DateTime dataSuma = dataInterval.AddHours(1);

                // Both bounds are inclusive, so an interval starting exactly on a window edge can
                // be picked by two consecutive windows.
                var jornada = Transfer.Cadencies.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataSuma);

                if (jornada.Count > 0)
                {
                    // Takes the last value in the window rather than an average. The cast
                    // truncates the fraction, e.g. 12.9 becomes 12, unlike the first and closing
                    // points, which keep it.
                    cont = (int)jornada[jornada.Count() - 1].Valor;

                    ProductesTotalsPayload chart = new ProductesTotalsPayload()
                    {
                        dataFinal = jornada[jornada.Count() - 1].Inici,

                        productesTotals = cont
                    };

                    final.Add(chart);
                }
                dataInterval = dataInterval.AddHours(1);
            }

            TR = new ProductesTotalsPayload()
            {
                dataFinal = Transfer.Cadencies[Transfer.Cadencies.Count() - 1].Final,
                productesTotals = Transfer.Cadencies[Transfer.Cadencies.Count() - 1].Valor
            };
            final.Add(TR);
            return final;
        }

        private List<double> ObtenirYAxis(List<ProductesTotalsPayload> cadencies)
        {

            var yList = new List<double>();
            foreach (ProductesTotalsPayload c in cadencies)
            {
                yList.Add(c.productesTotals);
            }

            return yList;
        }
        /// <summary>
        /// The x axis here uses DateTime values, unlike the preformatted string labels used for the
        /// output charts.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<ProductesTotalsPayload> cadencies)
        {

            var xList = new List<DateTime>();
            foreach (ProductesTotalsPayload c in cadencies)
            {
                xList.Add(c.dataFinal);
            }

            return xList;
        }
        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }
    }
}
