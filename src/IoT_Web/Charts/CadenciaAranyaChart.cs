using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    public class CadenciaAranyaChart
    {
        public string Titol { get => chartInfo.chartTitle; }
        private ChartInfo chartInfo;
        private string color;
        public List<string> XAxis2 { get => xAxis2; }
        public List<string> XAxis { get => xAxis.Select(x=>x.ToString()).ToList(); }
        public List<double> YAxis { get => yAxis; }
        private List<string> text;
        private List<DateTime> xAxis;
        private List<string> xAxis2;
        private List<double> yAxis;
        public CadenciaAranyaChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }


        public CadenciaAranyaChart(ChartInfo chartInfo, List<string> xAxis, List<double> yAxis, List<string>  text, string color)
        {
            this.color = color;
            this.text = text;
            this.chartInfo = chartInfo;
            this.xAxis2 = xAxis;
            this.yAxis = yAxis;
            this.xAxis = new List<DateTime>();
            this.xAxis.Add(DateTime.Now);
        }
        public CadenciaAranyaChart(ChartInfo chartInfo, List<string> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis2 = xAxis;
            this.yAxis = yAxis;
            this.xAxis = new List<DateTime>();
            this.xAxis.Add(DateTime.Now);
        }
        public GenericChart.GenericChart GetChart()
        {
            Title title = Title.init(Recursos.Idioma.Aranyes);

            var config = Config.init(null, null, true);
            var chart = Chart2D.Chart.Scatter<DateTime, double, string>(xAxis, yAxis, StyleParam.Mode.Lines_Markers);
            chart.WithTitle(Recursos.Idioma.Cadencies);
            chart.WithSize(1080, 600);
            chart.WithLayout(Plotly.NET.Layout.init<IConvertible>(PaperBGColor: Plotly.NET.Color.fromHex("#353c48"), Font: Plotly.NET.Font.init(null, null, Plotly.NET.Color.fromHex("#ffffff")), PlotBGColor: Plotly.NET.Color.fromHex("#353c48")));
            chart.WithTraceInfo(chartInfo.chartTitle, ShowLegend: true, LegendGroupTitle: title);
            chart.WithXAxisStyle<IConvertible, IConvertible, IConvertible, IConvertible>(null, ShowGrid: false, ShowLine: true);
            chart.WithYAxisStyle<IConvertible, IConvertible, IConvertible, IConvertible>(null, ShowGrid: true, ShowLine: true);
            chart.WithConfig(config);

            string hovertemplate = "<b>" + Recursos.Idioma.Hora + ":</b> %{x|%I:%M:%S}<br>" +
                      "<b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br>" +
                      "<extra></extra>";
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(HoverTemplate: hovertemplate), chart);

        }
        public GenericChart.GenericChart GetChart2()
        {
            Title title = Title.init(Recursos.Idioma.Aranyes);

            var config = Config.init(null, null, true);
            var chart = Chart2D.Chart.Scatter<string, double, string>(xAxis2, yAxis, StyleParam.Mode.Lines_Markers);
            chart.WithTitle(Recursos.Idioma.Cadencies);
            chart.WithSize(1080, 600);
            chart.WithLayout(Plotly.NET.Layout.init<IConvertible>(PaperBGColor: Plotly.NET.Color.fromHex("#353c48"), Font: Plotly.NET.Font.init(null, null, Plotly.NET.Color.fromHex("#ffffff")), PlotBGColor: Plotly.NET.Color.fromHex("#353c48")));
            chart.WithTraceInfo(chartInfo.chartTitle, ShowLegend: true, LegendGroupTitle: title);
            chart.WithXAxisStyle<IConvertible, IConvertible, IConvertible, IConvertible>(null, ShowGrid: false, ShowLine: true);
            chart.WithYAxisStyle<IConvertible, IConvertible, IConvertible, IConvertible>(null, ShowGrid: true, ShowLine: true);
            chart.WithConfig(config);

            string hovertemplate = "<b>" + Recursos.Idioma.Hora + ":</b> %{x|%I:%M:%S}<br>" +
                      "<b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br>" +
                      "<extra></extra>";
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(HoverTemplate: hovertemplate), chart);

        }
    }
}
