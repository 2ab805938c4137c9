/*
 * Turns each production line's state history into a line chart of the running product total over
 * time. The constructor calls ConstruirCharts only when the list is non-empty. For each line that
 * has states, ConstruirProductesTotals samples the total roughly once per hour, the two Obtenir
 * methods split those samples into time and value lists, and a CadenciaLiniaChart is built from
 * them. Charts and Charts2 are filled in the same order, so index k in both refers to the same
 * line.
 */
using Plotly.NET;
using static Plotly.NET.GenericChart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;


namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsLiniesCharts
    {

        public List<Linia> Linies { get; set; }
        /// <summary>
        /// Remains null, like Charts2, when the constructor receives an empty list.
        /// </summary>
        public List<GenericChart> Charts { get; set; } = null;

        public List<CadenciaLiniaChart> Charts2 { get; set; } = null;

        public ConjuntProductesTotalsLiniesCharts(List<Linia> linies)
        {
            Linies = linies;
            if (Linies.Count() > 0)
            {
                ConstruirCharts();
            }
        }

        private void ConstruirCharts()
        {            
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaLiniaChart>();
            foreach (Linia linia in Linies)
            {
                // Lines without states are skipped because the sampling reads Estats[0], so there
                // can be fewer charts than lines.
                if (linia.Estats.Count() == 0)
                {
                    continue;
                }
                ChartInfo i = new ChartInfo();
                i.chartTitle = linia.NomTraduit;

                List<ProductesTotalsPayload> productes = ConstruirProductesTotals(linia);

                List<DateTime> xAxis = ObtenirXAxis(productes);
                List<double> yAxis = ObtenirYAxis(productes);

                CadenciaLiniaChart chart = new CadenciaLiniaChart(i, xAxis, yAxis);
                Charts2.Add(chart);
                Charts.Add(chart.GetChart());
            }

        }

        /// <summary>
        /// Construeix la llista de productes totals de la línia, amb l'últim valor de cada hora, per representar-la en el gràfic.
        /// </summary>
        private List<ProductesTotalsPayload> ConstruirProductesTotals(Linia linia)
        {

            List<ProductesTotalsPayload> productes = new List<ProductesTotalsPayload>();

            // Points are the first state's start and total, then the last state (in list order)
            // whose Inici lies strictly inside each one-hour window counted from the first Inici,
            // then the last state again. Example: states at 08:00, 08:20, 08:50 and 09:10, with
            // the last Final at 09:30, give points 08:00, 08:50, 09:10 and 09:10.
            DateTime dataInterval = linia.Estats[0].Inici;
            ProductesTotalsPayload payload = new ProductesTotalsPayload { dataFinal = dataInterval, productesTotals = linia.Estats[0].ProductesTotals };
            productes.Add(payload);
            // Windows advance until their start reaches the last state's Final, and an hour with
            // no state adds no point rather than a zero.
            while (dataInterval < linia.Estats[linia.Estats.Count() - 1].Final)
            {
                
                int sumProductes = 0;
                DateTime suma = dataInterval.AddHours(1);
                List<Linia.EstatLinia> estats = linia.Estats.FindAll(c => c.Inici > dataInterval && c.Inici < suma);

                if (estats.Count > 0)
                {
                    sumProductes = estats[estats.Count() - 1].ProductesTotals;
                    payload = new ProductesTotalsPayload { dataFinal = estats[estats.Count() - 1].Inici, productesTotals = sumProductes };
                    productes.Add(payload);
                }

                dataInterval = dataInterval.AddHours(1);
            }
            // Closes the series with the last state's value, which can repeat the point added by
            // the final window.
            payload = new ProductesTotalsPayload { dataFinal = linia.Estats[linia.Estats.Count() - 1].Inici, productesTotals = linia.Estats[linia.Estats.Count() - 1].ProductesTotals };
            productes.Add(payload);

            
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
