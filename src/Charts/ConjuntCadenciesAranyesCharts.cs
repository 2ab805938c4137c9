/*
 * Turns each Aranya's cadence records into a time series sampled minute by minute, wraps every
 * series in a CadenciaAranyaChart, and can merge all the resulting Plotly charts into one HTML
 * fragment. The constructor builds everything at once: ConstruirCharts runs ConstruirCadencies for
 * each Aranya, then the two axis extractors, then builds the chart object. Charts and Charts2 are
 * filled in step, so index n in both refers to the same Aranya. ObtenirGraficCadenciesConjuntes
 * reads Charts, so it relies on the constructor having built them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Plotly.NET;
using Plotly.NET.LayoutObjects;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesAranyesCharts
    {
        public List<Aranya> aranyes { get; set; }
        public List<GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }
        public ConjuntCadenciesAranyesCharts(List<Aranya> Aranyes)
        {
            aranyes = Aranyes;
            // With an empty list ConstruirCharts is not run, so Charts and Charts2 stay unset.
            if (aranyes.Count()>0)
            {
                ConstruirCharts();
            }
        }
        public string ObtenirGraficCadenciesConjuntes()
        {
            // Every chart's traces go into a single figure, which is then rendered as an HTML
            // string.
            GenericChart combination = Plotly.NET.GenericChart.combine(Charts);
            return Plotly.NET.GenericChart.toChartHTML(combination);
        }
        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            // Aranyes with no cadences are skipped, because ConstruirCadencies reads Cadencies[0]
            // unconditionally.
            foreach (var A in aranyes.Where(a => a.Cadencies.Count > 0))
            {
                ChartInfo info = new ChartInfo()
                {
                    chartTitle = A.NomTraduit
                };
                List<CadenciaPayload> Cadencies = ConstruirCadencies(A);
                List<DateTime> X = ObtenirXAxis(Cadencies);
                List<double> Y = ObtenirYAxis(Cadencies);
                CadenciaAranyaChart chart = new CadenciaAranyaChart(info, X, Y);
                Charts2.Add(chart);
                Charts.Add(chart.GetChart());
            }
        }
        /// <summary>
        /// Sampling assumes Cadencies is in time order: the first record's Inici starts the range
        /// and the last record's Final ends it. Example: records start at 10:00:00 (5), 10:00:30
        /// (7) and 10:01:20 (9), and the last ends at 10:03:00. The points are then (10:00:00,5),
        /// (10:00:30,7), (10:01:20,9) and (10:03:00,9).
        /// </summary>
        private List<CadenciaPayload> ConstruirCadencies(Aranya Aranya)
        {
            List<CadenciaPayload> payloads = new List<CadenciaPayload>();
            DateTime dataInterval = Aranya.Cadencies[0].Inici;
            CadenciaPayload payload = new CadenciaPayload
            {
                dataInici = Aranya.Cadencies[0].Inici,
                dataFinal = dataInterval,
                cadencia = Aranya.Cadencies[0].Valor,
            };
            payloads.Add(payload);
            // Both window bounds are exclusive, so a record starting exactly on a minute edge
            // matches neither window. When several records fall in one minute, only the last one
            // found gives a point.
            while (dataInterval < Aranya.Cadencies[Aranya.Cadencies.Count()-1].Final)
            {
                int cadenciaInterval = 0;
                DateTime final = dataInterval.AddMinutes(1);
                List<Maquines.Maquina.Cadencia> TrobadesAQuestaData = Aranya.Cadencies
                    .FindAll(c => c.Inici > dataInterval && c.Inici < final);
                if (TrobadesAQuestaData.Count>0)
                {
                    cadenciaInterval = (int)TrobadesAQuestaData[TrobadesAQuestaData.Count()-1].Valor;
                    payload = new CadenciaPayload
                    {
                        dataFinal = TrobadesAQuestaData[TrobadesAQuestaData.Count()-1].Inici,
                        cadencia = cadenciaInterval,
                    };
                    payloads.Add(payload);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            payload = new CadenciaPayload
            {
                dataFinal = Aranya.Cadencies[Aranya.Cadencies.Count()-1].Final,
                cadencia = Aranya.Cadencies[Aranya.Cadencies.Count()-1].Valor,
            };
            payloads.Add(payload);

            return payloads;
        }
        private List<double> ObtenirYAxis(List<CadenciaPayload> cadencies)
        {
            List<double> yaxis = new List<double>();
            foreach (CadenciaPayload cadencia in cadencies)
            {
                yaxis.Add(cadencia.cadencia);
            }
            return yaxis;
        }
        /// <summary>
        /// dataFinal is the timestamp of every point, including the first and last ones added by
        /// ConstruirCadencies.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<CadenciaPayload> cadencies)
        {
            List<DateTime> yaxis = new List<DateTime>();
            foreach (CadenciaPayload cadencia in cadencies)
            {
                yaxis.Add(cadencia.dataFinal);
            }
            return yaxis;
        }
        private class CadenciaPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double cadencia { get; set; }
        }

    }
}
