/*
 * Wraps one cadence series for Plotly.NET rendering. It holds either DateTime or string x values
 * plus a y list, and builds a styled scatter chart from them. The DateTime constructor feeds
 * GetChart, while the two string constructors feed GetChart2. Both builders apply the same layout,
 * legend, axis and hover settings in the same order, so a style change made in one method needs
 * repeating in the other. The axis properties expose the stored lists for callers that need the
 * raw values.
 */
using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    public class CadenciaAranyaChart
    {
        /// <summary>
        /// Returns the title held by the ChartInfo given at construction; this same value names the
        /// trace in the legend.
        /// </summary>
        public string Titol { get => chartInfo.chartTitle; }
        private ChartInfo chartInfo;
        private string color;
        public List<string> XAxis2 { get => xAxis2; }
        /// <summary>
        /// Builds a new list of DateTime.ToString() values on every read, so edits to the result do
        /// not reach the field. After a string constructor, this holds one entry: the construction
        /// time.
        /// </summary>
        public List<string> XAxis { get => xAxis.Select(x=>x.ToString()).ToList(); }
        public List<double> YAxis { get => yAxis; }
        private List<string> text;
        private List<DateTime> xAxis;
        private List<string> xAxis2;
        private List<double> yAxis;
        /// <summary>
        /// Fills only the DateTime series, so xAxis2 stays null and GetChart is the matching
        /// builder.
        /// </summary>
        public CadenciaAranyaChart(ChartInfo chartInfo, List<DateTime> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
        }


        /// <summary>
        /// Stores the string x values in xAxis2 for GetChart2. xAxis gets a single DateTime.Now
        /// entry, so the XAxis property still returns a non-empty list.
        /// </summary>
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
        /// <summary>
        /// Same as the constructor above, but leaves text and color unset.
        /// </summary>
        public CadenciaAranyaChart(ChartInfo chartInfo, List<string> xAxis, List<double> yAxis)
        {
            this.chartInfo = chartInfo;
            this.xAxis2 = xAxis;
            this.yAxis = yAxis;
            this.xAxis = new List<DateTime>();
            this.xAxis.Add(DateTime.Now);
        }
        /// <summary>
        /// Plots xAxis against yAxis, matched by position. The chart is built first, then each
        /// styling step wraps the previous result, and the hover template is applied last to every
        /// trace.
        /// </summary>
        public GenericChart GetChart()
        {
            // Used as the legend group title, so the legend heading shows the localized Aranyes
            // string above the trace name.
            Title title = Title.init(Recursos.Idioma.Aranyes, null, null, null, null, null, null, null, null, null, null, null);

            // Responsive lets the rendered plot resize with its container in the browser; the
            // other arguments are left null to keep Plotly's defaults.
            var config = Config.init(null, null, null, null, null, null, null, Responsive: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // Lines_Markers draws each point as a marker and joins consecutive points with a line,
            // in list order.
            var chart = Chart2D_Scatter.Chart.Scatter<DateTime, double, string>(xAxis, yAxis, StyleParam.Mode.Lines_Markers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            chart = Chart.withTitle(Recursos.Idioma.Cadencies, null).Invoke(chart);
            chart = Chart.withSize(1080.0, 600.0).Invoke(chart);
            // White text on a #353c48 paper and plot background. Both background colours must
            // match, or the plot area shows as a separate box.
            chart = Chart.withLayout(Plotly.NET.Layout.init<IConvertible>(null, null, null, null, null, null, Font: Plotly.NET.Font.init(null, null, Plotly.NET.Color.fromHex("#ffffff")), null, null, PaperBGColor: Plotly.NET.Color.fromHex("#353c48"), PlotBGColor: Plotly.NET.Color.fromHex("#353c48"), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)).Invoke(chart);
            // ShowLegend: true keeps the legend entry, labelled with chartInfo.chartTitle, even
            // when the chart has a single trace.
            chart = Chart.withTraceInfo(chartInfo.chartTitle, null, ShowLegend: true, null, null, LegendGroupTitle: title).Invoke(chart);
            // The x axis draws its axis line but no vertical grid lines, while the y axis below
            // keeps horizontal grid lines for reading values.
            chart = Chart.withXAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: false, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withYAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withConfig(config).Invoke(chart);

            // Plotly hover syntax: %{x|%I:%M:%S} formats x as a 12-hour clock time, so 14:05:09
            // shows as 02:05:09. %{y:.2f} keeps two decimals, so 3.14159 shows as 3.14. The empty
            // extra tag hides the side box that would repeat the trace name.
            string hovertemplate = "<b>" + Recursos.Idioma.Hora + ":</b> %{x|%I:%M:%S}<br>" +
                      "<b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br>" +
                      "<extra></extra>";
            // mapTrace applies this style to each trace in the chart. Only HoverTemplate is set,
            // so the other trace settings stay as built above.
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, HoverTemplate: hovertemplate, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null), chart);

        }
        /// <summary>
        /// Same pipeline as GetChart, but it plots the string values in xAxis2 against yAxis, using
        /// the same title, size, colours and hover template.
        /// </summary>
        public GenericChart GetChart2()
        {
            Title title = Title.init(Recursos.Idioma.Aranyes, null, null, null, null, null, null, null, null, null, null, null);

            var config = Config.init(null, null, null, null, null, null, null, Responsive: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            // With string x values, Plotly places each point at its label, one point per position
            // in xAxis2 paired with yAxis.
            var chart = Chart2D_Scatter.Chart.Scatter<string, double, string>(xAxis2, yAxis, StyleParam.Mode.Lines_Markers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            chart = Chart.withTitle(Recursos.Idioma.Cadencies, null).Invoke(chart);
            chart = Chart.withSize(1080.0, 600.0).Invoke(chart);
            chart = Chart.withLayout(Plotly.NET.Layout.init<IConvertible>(null, null, null, null, null, null, Font: Plotly.NET.Font.init(null, null, Plotly.NET.Color.fromHex("#ffffff")), null, null, PaperBGColor: Plotly.NET.Color.fromHex("#353c48"), PlotBGColor: Plotly.NET.Color.fromHex("#353c48"), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)).Invoke(chart);
            chart = Chart.withTraceInfo(chartInfo.chartTitle, null, ShowLegend: true, null, null, LegendGroupTitle: title).Invoke(chart);
            chart = Chart.withXAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: false, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withYAxisStyle<IConvertible, IConvertible, IConvertible>(null, null, null, null, null, null, null, null, null, null, null, ShowLine: true, null, ShowGrid: true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null).Invoke(chart);
            chart = Chart.withConfig(config).Invoke(chart);

            string hovertemplate = "<b>" + Recursos.Idioma.Hora + ":</b> %{x|%I:%M:%S}<br>" +
                      "<b>" + Recursos.Idioma.Cadencia + ":</b> %{y:.2f}<br>" +
                      "<extra></extra>";
            return GenericChart.mapTrace(
                Trace2DStyle.Scatter<string, string, string, string, string, string, string, string, string, string, string, string, string, string, Trace>(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, HoverTemplate: hovertemplate, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null), chart);

        }
    }
}
