/*
 * Turns each robot's cadence readings into one chart per robot and can render all of them as one
 * combined Plotly HTML chart. The constructor builds the charts only when at least one robot has
 * readings. For each robot, the time span of its readings picks the grouping: daily averages,
 * hourly averages, or one-minute windows. The grouped readings become payload records, which are
 * split into parallel label and value lists for a CadenciaAranyaChart. Charts and Charts2 are
 * filled in the same robot order, so index i in both refers to the same robot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Maquines;
using Plotly.NET;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesRobotCharts
    {
        public List<Robot> Robots { get; }
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        /// <summary>
        /// ConstruirCharts runs only if some robot has readings, so with no readings at all Charts
        /// and Charts2 are left unassigned.
        /// </summary>
        public ConjuntCadenciesRobotCharts(List<Robot> Robots)
        {
            this.Robots = Robots;
            var cadencies = false;
            foreach (Robot r in this.Robots)
            {
                if (r.Cadencies.Count() > 0)
                { cadencies = true; }
            }
            if (cadencies)
            { ConstruirCharts(); }
        }

        /// <summary>
        /// Reads Charts, so it depends on the constructor having built them.
        /// </summary>
        public string ObtenirGraficCadenciesConjuntes()
        {
            var graficCadenciesComposades = Plotly.NET.GenericChart.combine(Charts);
            string html = Plotly.NET.GenericChart.toChartHTML(graficCadenciesComposades);
            return html;
        }

        /// <summary>
        /// Robots with no readings are skipped, so the chart lists can be shorter than Robots.
        /// </summary>
        private void ConstruirCharts()
        {
            Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            var horaString = false;
            if (Robots.Count() > 0)
            {
                foreach (Robot r in Robots)
                {
                    if (r.Cadencies.Count() == 0)
                    { continue; }
                    horaString = false;
                    ChartInfo info = new ChartInfo();
                    info.chartTitle = r.NomTraduit;
                    // These are differences of single date fields, not of the total elapsed time.
                    // For example, 31 Jan 23:00 to 1 Feb 01:00 gives mesos 1 and dies -30, so the
                    // daily branch is taken even though only two hours passed.
                    var anys = r.Cadencies.Last().Final.Year - r.Cadencies.First().Inici.Year;
                    var mesos = r.Cadencies.Last().Final.Month - r.Cadencies.First().Inici.Month;
                    var dies = r.Cadencies.Last().Final.Day - r.Cadencies.First().Inici.Day;
                    var hores = r.Cadencies.Last().Final.Hour - r.Cadencies.First().Inici.Hour;

                    List<CadenciaPayload> payload = new List<CadenciaPayload>();
                    List<string> XAxis;
                    List<double> YAxis;
                    // Example: first Inici 10 Mar 08:00 and last Final 12 Mar 09:00 give dies 2,
                    // so readings are averaged per day and labelled by date. A span within the
                    // same or next day goes to the hourly branch.
                    if (dies > 1 || mesos > 0 || anys > 0)
                    {
                        List<Maquina.Cadencia> temp = ObtenirCadenciaPerDia(r.Cadencies);
                        payload = ConstruirCadencies(temp);
                        horaString = true;
                    }
                    else if (hores > 2 || dies >= 0)
                    {
                        List<Maquina.Cadencia> temp = ObtenirCadenciaPerHora(r.Cadencies);
                        payload = ConstruirCadencies(temp);
                    }
                    else
                    {
                        payload = ConstruirCadenciesRobotMinut(r);
                    }
                    XAxis = new List<string>();
                    // Daily payloads get date-only labels and the other branches get
                    // hour-and-minute labels, so horaString is reset for every robot.
                    if (horaString == true)
                    { XAxis = ObtenirXAxis(payload); }
                    else
                    { XAxis = ObtenirXAxisHora(payload); }
                    YAxis = ObtenirYAxis(payload);

                    CadenciaAranyaChart chart = new CadenciaAranyaChart(info, XAxis, YAxis);
                    Charts2.Add(chart);

                    Charts.Add(chart.GetChart2());
                }
            }
        }

        /// <summary>
        /// Groups readings by calendar day and averages each group. The output timestamp is the
        /// group's first Inici cut to the hour, not midnight. So a day whose first reading is at
        /// 08:37 gets the timestamp 08:00 of that day.
        /// </summary>
        private List<Maquina.Cadencia> ObtenirCadenciaPerDia(List<Maquina.Cadencia> cadencies)
        {
            var cadenciesPerDia = cadencies.ToLookup(x => x.Inici.Date);
            List<Maquina.Cadencia> nuevasCadencias = new List<Maquina.Cadencia>();

            foreach (var cadenciesDelDia in cadenciesPerDia)
            {

                var primeraCadencia = cadenciesDelDia.FirstOrDefault().Inici;
                DateTime subCadenciaDateTime = new DateTime(primeraCadencia.Year, primeraCadencia.Month, primeraCadencia.Day, primeraCadencia.Hour, 0, 0);
                Maquina.Cadencia subCadencia = new Maquina.Cadencia
                {
                    Inici = subCadenciaDateTime,
                    Final = subCadenciaDateTime,
                };
                try
                {
                    // Zero readings are left out of the average. If every reading in a group is
                    // zero, Average gets an empty sequence and throws, and the catch records 0
                    // instead.
                    subCadencia.Valor = Math.Round(cadenciesDelDia.Where(e => e.Valor != 0).Average(x => x.Valor), 2);
                }
                catch (Exception)
                {
                    subCadencia.Valor = 0;
                }
                nuevasCadencias.Add(subCadencia);
            }
            // With empty input, one zero-valued point at the current time is returned, so the
            // chart still has a point.
            if (nuevasCadencias.Count < 1)
            {
                nuevasCadencias.Add(new Maquina.Cadencia { Inici = DateTime.Now, Final = DateTime.Now, Valor = 0 });
            }
            return nuevasCadencias;
        }
        private List<Maquina.Cadencia> ObtenirCadenciaPerHora(List<Maquina.Cadencia> cadencies)
        {
            // The key is an anonymous type, which compares by value. So readings with the same
            // date and hour fall in the same group, and the same hour on different days stays
            // separate.
            var cadenciesPerHora = cadencies.ToLookup(x => new { x.Inici.Date, x.Inici.Hour });
            List<Maquina.Cadencia> nuevasCadencias = new List<Maquina.Cadencia>();

            foreach (var cadenciesDelDia in cadenciesPerHora)
            {

                var primeraCadencia = cadenciesDelDia.FirstOrDefault().Inici;
                DateTime subCadenciaDateTime = new DateTime(primeraCadencia.Year, primeraCadencia.Month, primeraCadencia.Day, primeraCadencia.Hour, 0, 0);
                Maquina.Cadencia subCadencia = new Maquina.Cadencia
                {
                    Inici = subCadenciaDateTime,
                    Final = subCadenciaDateTime,
                };
                try
                {
                    subCadencia.Valor = Math.Round(cadenciesDelDia.Where(e => e.Valor != 0).Average(x => x.Valor), 2);
                }
                catch (Exception)
                {
                    subCadencia.Valor = 0;
                }
                nuevasCadencias.Add(subCadencia);
            }
            if (nuevasCadencias.Count < 1)
            {
                nuevasCadencias.Add(new Maquina.Cadencia { Inici = DateTime.Now, Final = DateTime.Now, Valor = 0 });
            }
            return nuevasCadencias;
        }
        /// <summary>
        /// Copies each aggregated reading one-to-one and casts Valor to double for plotting.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadencies(List<Maquina.Cadencia> cadenciesPerHora)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            foreach (var cadencies in cadenciesPerHora)
            {

                CadenciaPayload c = new CadenciaPayload() { dataInici = cadencies.Inici, dataFinal = cadencies.Final, cadencia = (double)cadencies.Valor };
                cadenciasPerMinut.Add(c);
            }
            return cadenciasPerMinut;
        }
        /// <summary>
        /// Steps through consecutive one-minute windows from the first Inici up to the last Final.
        /// Indexing [0] relies on the caller having skipped robots with no readings.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadenciesRobotMinut(Robot Robot)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            DateTime dataInterval = Robot.Cadencies[0].Inici;
            while (dataInterval < Robot.Cadencies[Robot.Cadencies.Count() - 1].Final)
            {
                double valorCadencia = 0;
                DateTime suma = dataInterval.AddMinutes(1);
                // Both bounds are exclusive, so a reading that starts exactly on a window boundary
                // matches no window. The whole list is scanned again for every minute.
                List<Maquina.Cadencia> cadenciesPerMinut = Robot.Cadencies.FindAll(c => c.Inici > dataInterval && c.Inici < suma);
                if (cadenciesPerMinut.Count > 0)
                {
                    try
                    {
                        valorCadencia = Math.Round(cadenciesPerMinut.Where(e => e.Valor != 0).Average(e => e.Valor), 2);
                    }
                    catch (Exception)
                    {
                        valorCadencia = 0;
                    }
                    // Only dataFinal is set, to the first matching reading's Inici; that is the
                    // field the label builders read. Empty minutes add no point, so the gaps are
                    // skipped and not plotted as zero.
                    CadenciaPayload c = new CadenciaPayload() { dataFinal = cadenciesPerMinut[0].Inici, cadencia = valorCadencia };
                    cadenciasPerMinut.Add(c);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            return cadenciasPerMinut;
        }

        /// <summary>
        /// Values come out in payload order, so they stay aligned index by index with the labels
        /// from ObtenirXAxis or ObtenirXAxisHora.
        /// </summary>
        private List<double> ObtenirYAxis(List<CadenciaPayload> cadencies)
        {
            List<double> cadenciesRobot = new List<double>();

            foreach (CadenciaPayload c in cadencies)
            {
                cadenciesRobot.Add(c.cadencia);
            }

            return cadenciesRobot;
        }

        private List<string> ObtenirXAxis(List<CadenciaPayload> caixes)
        {
            List<string> dataCaixa = new List<string>();
            foreach (var caixa in caixes)
            {
                // The month abbreviation follows the current culture, for example "Mar 10, 2024"
                // under English.
                dataCaixa.Add(caixa.dataFinal.ToString("MMM d, yyyy"));
            }
            return dataCaixa;
        }

        private List<string> ObtenirXAxisHora(List<CadenciaPayload> caixes)
        {
            List<string> dataCaixa = new List<string>();
            var j = 0;
            foreach (var caixa in caixes)
            {
                if (j == 0)
                {
                    // For example, 14:05 on 3 March gives "14:05 03/03". In .NET custom formats
                    // "/" becomes the culture's date separator.
                    dataCaixa.Add(caixa.dataFinal.ToString("HH:mm dd/MM"));
                }
                else
                {
                    dataCaixa.Add(caixa.dataFinal.ToString("HH:mm dd/MM"));
                }
                j += 1;
            }
            return dataCaixa;
        }

        /// <summary>
        /// Holds one plotted point: the label builders read dataFinal and the Y axis reads
        /// cadencia.
        /// </summary>
        class CadenciaPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double cadencia { get; set; }
        }
    }
}
