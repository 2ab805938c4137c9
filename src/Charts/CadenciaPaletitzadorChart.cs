using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Recursos;
using System;
using System.Collections.Generic;
using System.Linq;

using Plotly.NET.TraceObjects;
using Plotly.NET.ConfigObjects;
using Color = Plotly.NET.Color;

namespace IoT_Web.Charts
{
    public class CadenciaPaletitzadorChart
    {
        private ChartInfo chartInfo;
        private List<DateTime> xAxis;
        private List<double> yAxis;

        public string Titol {
            get {
                return chartInfo.chartTitle;
            }
        }

        public List<string> XAxis {
            get {
                return xAxis.Select(x => x.ToString()).ToList();
            }
        }

        public List<double> YAxis {
            get {
                return yAxis;
            }
        }

        public CadenciaPaletitzadorChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }

        public GenericChart.GenericChart GetChart()
        {
            Plotly.NET.Title title1 = Plotly.NET.Title.init(Recursos.Idioma.Paletitzador);
            var config = Plotly.NET.Config.init(null, null, true);
            var chart = Chart2D.Chart.Scatter<DateTime, double, string>(
                x: xAxis,
                y: yAxis,
                mode: Plotly.NET.StyleParam.Mode.Lines_Markers
            );
            chart.WithTitle(Recursos.Idioma.Cadencies);
            chart.WithSize(1080, 600);
            chart.WithLayout(Plotly.NET.Layout.init<IConvertible>(
                Font: Plotly.NET.Font.init(Color: Color.fromHex("#ffffff")),
                PaperBGColor: Plotly.NET.Color.fromHex("#353c48"),
                PlotBGColor: Plotly.NET.Color.fromHex("#353c48")
            ));
            chart.WithTraceInfo(Name: chartInfo.chartTitle, ShowLegend: true, LegendGroupTitle: title1);
            chart.WithXAxisStyle(null, null, false, true);
            chart.WithYAxisStyle(null, null, true, true);
            chart.WithConfig(config);

            string hoverTemplate = "<b>" + Recursos.Idioma.Hora+ ":</b> %{x|%I:%M:%S}<br><b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br><extra></extra>";
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Plotly.NET.Trace>(
                    HoverTemplate: hoverTemplate
                ),
                chart
            );
        }

    }
}
