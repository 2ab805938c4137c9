using IoT_Web.Maquines;
using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsStrapexCharts
    {
        public List<Maquina.Cadencia> Cadencies { get; set; }
        public List<GenericChart> Charts { get; set; } = null;
        public List<CadenciaLiniaChart> Charts2 { get; set; } = null;
        private DateTime Inici { get; set; }
        private DateTime Final { get; set; }

        public ConjuntProductesTotalsStrapexCharts()
        {
        }

        public ConjuntProductesTotalsStrapexCharts(List<Maquina.Cadencia> cadencies, DateTime inici, DateTime final, string titol)
        {
            this.Cadencies = cadencies;
            this.Inici = inici;
            this.Final = final;
            if (Cadencies.Count() > 0)
            {
                ConstruirCharts(titol);
            }
        }

        private void ConstruirCharts(string titol)
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaLiniaChart>();

            ChartInfo chartInfo = new ChartInfo();
            chartInfo.chartTitle = titol;

            List<ProductesTotalsPayload> productes = ConstruirProductesTotals(Cadencies);
            List<DateTime> xAxis = ObtenirXAxis(productes);
            List<double> yAxis = ObtenirYAxis(productes);

            CadenciaLiniaChart chart = new CadenciaLiniaChart(chartInfo, xAxis, yAxis);
            Charts2.Add(chart);
            Charts.Add(chart.GetChart());
        }

        /// <summary>
        /// Construeix la llista de punts del gràfic, un per cada hora, amb el valor de l'hora.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(List<Maquina.Cadencia> cadencies)
        {
            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();
            foreach (Maquina.Cadencia cadencia in cadencies)
            {
                ProductesTotalsPayload payload = new ProductesTotalsPayload { dataInici = cadencia.Inici, dataFinal = cadencia.Final, productesTotals = cadencia.Valor };
                productes.Add(payload);
            }
            return productes;
        }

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

        private class ProductesTotalsPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double productesTotals { get; set; }
        }
    }
}
