using Plotly.NET;
using Plotly.NET.LayoutObjects;
using Plotly.NET.TraceObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    public class CadenciaLiniaChart
    {
        private ChartInfo chartInfo;
        private List<DateTime> xAxis;
        private List<double> yAxis;

        public string Titol
        {
            get
            {
                return this.chartInfo.chartTitle;
            }
        }

        public List<string> XAxis
        {
            get
            {
                return this.xAxis.Select(x => x.ToString()).ToList();
            }
        }

        public List<double> YAxis
        {
            get
            {
                return this.yAxis;
            }
        }

        public CadenciaLiniaChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }

        public Plotly.NET.GenericChart.GenericChart GetChart()
        {
            Title title = Title.init(Recursos.Idioma.Linies);

            Config chartConfig = Config.init(Responsive: true);

            var chart = Chart2D.Chart.Scatter<DateTime, double, string>(this.xAxis, this.yAxis, StyleParam.Mode.Lines_Markers);
            chart.WithTitle(Recursos.Idioma.Cadencies);
            chart.WithSize(1080, 600);
            chart.WithLayout(Layout.init<IConvertible>(
                    Font: Font.init(Color: Color.fromHex("#ffffff"), Size: null, Family: null),
                    Paper_bgcolor: Color.fromHex("#353c48"),
                    Plot_bgcolor: Color.fromHex("#353c48")));
            chart.WithTraceInfo(Name: this.chartInfo.chartTitle, ShowLegend: true, LegendGroupTitle: title);
            chart.WithXAxisStyle(null, ShowGrid: false, ShowLine: true);
            chart.WithYAxisStyle(null, ShowGrid: true, ShowLine: true);
            chart.WithConfig(chartConfig);

            string hoverTemplate = $"<b>{Recursos.Idioma.Hora}:</b> %{{x|%I:%M:%S}}<br><b>{Recursos.Idioma.Cadencia}:</b> %{{y:.2f}}<br><extra></extra>";

            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(HoverTemplate: hoverTemplate),
                chart);
        }
    }
}
