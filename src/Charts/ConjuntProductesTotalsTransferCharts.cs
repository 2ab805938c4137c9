/*
 * Builds an hourly pallet chart for a transfer from its list of states. The constructor stores the
 * transfer and, only when it has states, walks one-hour windows from the first state's start to
 * the last state's end. Each window with states becomes one point, and both chart lists stay null
 * when there are none.
 */
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsTransferCharts
    {
        public Transfer Transfer { get; set; }
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntProductesTotalsTransferCharts(Transfer Transfer)
        {
            this.Transfer = Transfer;
            if (this.Transfer.Estats.Count() > 0)
            {
                ConstruirCharts();
            }
        }

        /// <summary>
        /// Palets fets cada hora, des del primer estat fins al final de l'últim, al primer estat de l'hora.
        /// </summary>
        private void ConstruirCharts()
        {
            List<DateTime> xAxisValues = new List<DateTime>();
            List<double> yAxisValues = new List<double>();
            // The bounds come from Estats[0].Inici and Estats.Last().Final, so the list has to be
            // in time order for the windows to cover it.
            for (DateTime dataInterval = Transfer.Estats[0].Inici; dataInterval < Transfer.Estats.Last().Final; dataInterval = dataInterval.AddHours(1))
            {
                DateTime dataFinalInterval = dataInterval.AddHours(1);
                // Both ends of the window are inclusive, so a state that starts exactly on the
                // boundary counts in two windows. For states at 08:05 (120 pallets), 08:40 (126)
                // and 09:00 (130), the 08:00 window gives x = 08:05 and y = 130 - 120 = 10, and
                // the 09:00 state also opens the next window.
                List<Transfer.EstatTransfer> estatsInterval = Transfer.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= dataFinalInterval);
                // Hours with no state starting in them add no point, so the x axis can have gaps.
                if (estatsInterval.Count > 0)
                {
                    xAxisValues.Add(estatsInterval[0].Inici);
                    yAxisValues.Add(estatsInterval.Last().PaletsTotals - estatsInterval[0].PaletsTotals);
                }
            }

            ChartInfo chartInfo = new ChartInfo();
            chartInfo.chartTitle = Recursos.Idioma.PaletsTotals;
            CadenciaAranyaChart palets = new CadenciaAranyaChart(chartInfo, xAxisValues, yAxisValues);
            Charts2 = new List<CadenciaAranyaChart> { palets };
            Charts = new List<Plotly.NET.GenericChart> { palets.GetChart() };
        }
    }
}
