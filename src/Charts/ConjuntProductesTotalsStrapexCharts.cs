/*
 * Turns a list of cadence readings into one Plotly line chart, kept both as the CadenciaLiniaChart
 * wrapper and as the GenericChart it produces. Only the constructor that takes the list builds the
 * chart, and only when the list has items.
 */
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
        /// <summary>
        /// Both chart lists stay null when the cadence list is empty or the parameterless
        /// constructor is used, so callers must check before reading them.
        /// </summary>
        public List<GenericChart> Charts { get; set; } = null;
        public List<CadenciaLiniaChart> Charts2 { get; set; } = null;

        public ConjuntProductesTotalsStrapexCharts()
        {
        }

        public ConjuntProductesTotalsStrapexCharts(List<Maquina.Cadencia> cadencies, DateTime inici, DateTime final, string titol)
        {
            this.Cadencies = cadencies;
            if (Cadencies.Count() > 0)
            {
                ConstruirCharts(titol);
            }
        }

        /// <summary>
        /// Un punt per cada hora, al final de l'hora, amb el valor de l'hora.
        /// </summary>
        private void ConstruirCharts(string titol)
        {
            ChartInfo chartInfo = new ChartInfo();
            chartInfo.chartTitle = titol;

            // Each point takes the reading's Final time as x and its Valor as y, in list order.
            CadenciaLiniaChart chart = new CadenciaLiniaChart(chartInfo, Cadencies.Select(c => c.Final).ToList(), Cadencies.Select(c => c.Valor).ToList());
            Charts2 = new List<CadenciaLiniaChart> { chart };
            Charts = new List<GenericChart> { chart.GetChart() };
        }
    }
}
