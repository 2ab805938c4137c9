/*
 * Turns the rate readings of each robot, entrada, sortida and apilador into a time-series chart
 * and can render all of them as one combined Plotly HTML document. The constructor builds every
 * chart immediately, in fixed order: robots, then entrades, sortides and apiladors. Each machine's
 * Cadencies list is scanned minute by minute into a list of points. The X and Y axes are taken
 * from those points and passed to CadenciaPaletitzadorChart. Charts2 keeps the chart objects, and
 * Charts keeps their GenericChart output at the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IoT_Web.Maquines;

namespace IoT_Web.Charts
{
    public class ConjuntCadenciesPaletitzadorCharts
    {
        public List<Robot> Robots { get; }
        public List<Entrada> Entrades { get; }
        public List<Sortida> Sortides { get; }
        public List<Apilador> Apiladors { get; }
        /// <summary>
        /// Filled by ConstruirCharts in the same order as Charts2, so index i in both lists refers
        /// to the same machine.
        /// </summary>
        public List<Plotly.NET.GenericChart> Charts { get; set; }
        public List<CadenciaPaletitzadorChart> Charts2 { get; set; }

        public ConjuntCadenciesPaletitzadorCharts(List<Robot> Robots,
                                                  List<Entrada> Entrades,
                                                  List<Sortida> Sortides,
                                                  List<Apilador> Apiladors)
        {
            this.Robots = Robots;
            this.Entrades = Entrades;
            this.Sortides = Sortides;
            this.Apiladors = Apiladors;

            // The charts are built eagerly here, so Charts is never null once the object exists; a
            // machine with no readings still gets a chart with empty axes.
            ConstruirCharts();
        }

        public string ObtenirGraficCadenciesConjuntes()
        {
            // Merges every per-machine chart into a single figure before serialising it, so one
            // HTML string covers all machines.
            var graficCadenciesComposades = Plotly.NET.GenericChart.combine(Charts);
            string html = Plotly.NET.GenericChart.toChartHTML(graficCadenciesComposades);

            return html;
        }

        private void ConstruirCharts()
        {
            Charts = new List<Plotly.NET.GenericChart>();
            Charts2 = new List<CadenciaPaletitzadorChart>();
            // The four loops differ only in their source list and in which Construir method they
            // call; each produces exactly one chart per element.
            foreach (Robot r in Robots)
            {
                ChartInfo info = new ChartInfo();
                info.chartTitle = r.NomTraduit;

                List<CadenciaPayload> payload = ConstruirCadenciesRobot(r);
                List<DateTime> XAxis = ObtenirXAxis(payload);
                List<double> YAxis = ObtenirYAxis(payload);

                CadenciaPaletitzadorChart chart = new CadenciaPaletitzadorChart(info, XAxis, YAxis);
                Charts2.Add(chart);

                Charts.Add(chart.GetChart());
            }
            foreach (Entrada e in Entrades)
            {
                ChartInfo info = new ChartInfo();
                info.chartTitle = e.NomTraduit;

                List<CadenciaPayload> payload = ConstruirCadenciesEntrada(e);
                List<DateTime> XAxis = ObtenirXAxis(payload);
                List<double> YAxis = ObtenirYAxis(payload);

                CadenciaPaletitzadorChart chart = new CadenciaPaletitzadorChart(info, XAxis, YAxis);
                Charts2.Add(chart);

                Charts.Add(chart.GetChart());
            }
            foreach (Sortida s in Sortides)
            {
                ChartInfo info = new ChartInfo();
                info.chartTitle = s.NomTraduit;

                List<CadenciaPayload> payload = ConstruirCadenciesSortida(s);
                List<DateTime> XAxis = ObtenirXAxis(payload);
                List<double> YAxis = ObtenirYAxis(payload);

                CadenciaPaletitzadorChart chart = new CadenciaPaletitzadorChart(info, XAxis, YAxis);
                Charts2.Add(chart);

                Charts.Add(chart.GetChart());
            }
            foreach (Apilador a in Apiladors)
            {
                ChartInfo info = new ChartInfo();
                info.chartTitle = a.NomTraduit;

                List<CadenciaPayload> payload = ConstruirCadenciesApilador(a);
                List<DateTime> XAxis = ObtenirXAxis(payload);
                List<double> YAxis = ObtenirYAxis(payload);

                CadenciaPaletitzadorChart chart = new CadenciaPaletitzadorChart(info, XAxis, YAxis);
                Charts2.Add(chart);

                Charts.Add(chart.GetChart());
            }
        }

        /// <summary>
        /// Walks from the first reading's Inici to the last element's Final in one-minute steps. It
        /// emits a starting point holding the first reading's value, then a point for every minute
        /// window that contains readings, then a closing point at the last element's Final. An
        /// empty Cadencies list yields an empty result and so empty axes.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadenciesRobot(Robot Robot)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            if (Robot.Cadencies.Count == 0)
                return cadenciasPerMinut;
            DateTime dataInterval = Robot.Cadencies[0].Inici;
            // Only this first point sets dataInici; later points leave it at default(DateTime),
            // which is harmless because only dataFinal and cadencia are read afterwards.
            CadenciaPayload c = new CadenciaPayload() { dataInici = Robot.Cadencies[0].Inici, dataFinal = dataInterval, cadencia = Robot.Cadencies[0].Valor };
            cadenciasPerMinut.Add(c);
            // The end bound is the Final of the last list element, not the largest Final, so the
            // walk relies on the list's order.
            while (dataInterval < Robot.Cadencies[Robot.Cadencies.Count() - 1].Final)
            {
                int valorCadencia = 0;
                DateTime suma = dataInterval.AddMinutes(1);
                // Both bounds are strict, so a reading whose Inici falls exactly on a step
                // boundary (such as the first reading itself) matches no window.
                List<Maquina.Cadencia> cadencia = Robot.Cadencies.FindAll(x => x.Inici > dataInterval && x.Inici < suma);
                if (cadencia.Count > 0)
                {
                    // Only the last match in the window is kept, and its value is truncated to
                    // int. Example: with readings 5.7 at 10:00:20 and 6.2 at 10:00:50 in the
                    // window 10:00–10:01, the point is (10:00:50, 6).
                    valorCadencia = (int)cadencia[cadencia.Count() - 1].Valor;
                    c = new CadenciaPayload() { dataFinal = cadencia[cadencia.Count() - 1].Inici, cadencia = valorCadencia };
                    cadenciasPerMinut.Add(c);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            // Closing point, so the plotted line extends to the end of the final reading with that
            // reading's untruncated value.
            c = new CadenciaPayload() { dataFinal = Robot.Cadencies[Robot.Cadencies.Count() - 1].Final, cadencia = Robot.Cadencies[Robot.Cadencies.Count() - 1].Valor };
            cadenciasPerMinut.Add(c);

            return cadenciasPerMinut;
        }
        /// <summary>
        /// Same minute-walk as ConstruirCadenciesRobot, applied to an Entrada's Cadencies.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadenciesEntrada(Entrada Entrada)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            if (Entrada.Cadencies.Count == 0)
                return cadenciasPerMinut;
            DateTime dataInterval = Entrada.Cadencies[0].Inici;
            CadenciaPayload c = new CadenciaPayload() { dataInici = Entrada.Cadencies[0].Inici, dataFinal = dataInterval, cadencia = Entrada.Cadencies[0].Valor };
            cadenciasPerMinut.Add(c);
            while (dataInterval < Entrada.Cadencies[Entrada.Cadencies.Count() - 1].Final)
            {
                int valorCadencia = 0;
                DateTime suma = dataInterval.AddMinutes(1);
                List<Maquina.Cadencia> cadencia = Entrada.Cadencies.FindAll(x => x.Inici > dataInterval && x.Inici < suma);
                if (cadencia.Count > 0)
                {
                    valorCadencia = (int)cadencia[cadencia.Count() - 1].Valor;
                    c = new CadenciaPayload() { dataFinal = cadencia[cadencia.Count() - 1].Inici, cadencia = valorCadencia };
                    cadenciasPerMinut.Add(c);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            c = new CadenciaPayload() { dataFinal = Entrada.Cadencies[Entrada.Cadencies.Count() - 1].Final, cadencia = Entrada.Cadencies[Entrada.Cadencies.Count() - 1].Valor };
            cadenciasPerMinut.Add(c);

            return cadenciasPerMinut;
        }
        /// <summary>
        /// Same minute-walk as ConstruirCadenciesRobot, applied to a Sortida's Cadencies.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadenciesSortida(Sortida Sortida)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            if (Sortida.Cadencies.Count == 0)
                return cadenciasPerMinut;
            DateTime dataInterval = Sortida.Cadencies[0].Inici;
            CadenciaPayload c = new CadenciaPayload() { dataInici = Sortida.Cadencies[0].Inici, dataFinal = dataInterval, cadencia = Sortida.Cadencies[0].Valor };
            cadenciasPerMinut.Add(c);
            while (dataInterval < Sortida.Cadencies[Sortida.Cadencies.Count() - 1].Final)
            {
                int valorCadencia = 0;
                DateTime suma = dataInterval.AddMinutes(1);
                List<Maquina.Cadencia> cadencia = Sortida.Cadencies.FindAll(x => x.Inici > dataInterval && x.Inici < suma);
                if (cadencia.Count > 0)
                {
                    valorCadencia = (int)cadencia[cadencia.Count() - 1].Valor;
                    c = new CadenciaPayload() { dataFinal = cadencia[cadencia.Count() - 1].Inici, cadencia = valorCadencia };
                    cadenciasPerMinut.Add(c);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            c = new CadenciaPayload() { dataFinal = Sortida.Cadencies[Sortida.Cadencies.Count() - 1].Final, cadencia = Sortida.Cadencies[Sortida.Cadencies.Count() - 1].Valor };
            cadenciasPerMinut.Add(c);

            return cadenciasPerMinut;
        }
        /// <summary>
        /// Same minute-walk as ConstruirCadenciesRobot, applied to an Apilador's Cadencies.
        /// </summary>
        private List<CadenciaPayload> ConstruirCadenciesApilador(Apilador Apilador)
        {
            List<CadenciaPayload> cadenciasPerMinut = new List<CadenciaPayload>();

            if (Apilador.Cadencies.Count == 0)
                return cadenciasPerMinut;
            DateTime dataInterval = Apilador.Cadencies[0].Inici;
            CadenciaPayload c = new CadenciaPayload() { dataInici = Apilador.Cadencies[0].Inici, dataFinal = dataInterval, cadencia = Apilador.Cadencies[0].Valor };
            cadenciasPerMinut.Add(c);
            while (dataInterval < Apilador.Cadencies[Apilador.Cadencies.Count() - 1].Final)
            {
                int valorCadencia = 0;
                DateTime suma = dataInterval.AddMinutes(1);
                List<Maquina.Cadencia> cadencia = Apilador.Cadencies.FindAll(x => x.Inici > dataInterval && x.Inici < suma);
                if (cadencia.Count > 0)
                {
                    valorCadencia = (int)cadencia[cadencia.Count() - 1].Valor;
                    c = new CadenciaPayload() { dataFinal = cadencia[cadencia.Count() - 1].Inici, cadencia = valorCadencia };
                    cadenciasPerMinut.Add(c);
                }
                dataInterval = dataInterval.AddMinutes(1);
            }
            c = new CadenciaPayload() { dataFinal = Apilador.Cadencies[Apilador.Cadencies.Count() - 1].Final, cadencia = Apilador.Cadencies[Apilador.Cadencies.Count() - 1].Valor };
            cadenciasPerMinut.Add(c);

            return cadenciasPerMinut;
        }

        /// <summary>
        /// Y values line up one-to-one with the X values from ObtenirXAxis because both read the
        /// same payload list in the same order.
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
        /// <summary>
        /// Each X value is the point's dataFinal, which is the timestamp of the reading chosen for
        /// that point.
        /// </summary>
        private List<DateTime> ObtenirXAxis(List<CadenciaPayload> cadencies)
        {
            List<DateTime> durada = new List<DateTime>();

            foreach (CadenciaPayload c in cadencies)
            {
                durada.Add(c.dataFinal);
            }

            return durada;
        }

        /// <summary>
        /// An intermediate point between the Cadencia readings and the chart axes.
        /// </summary>
        class CadenciaPayload
        {
            public DateTime dataInici { get; set; }
            public DateTime dataFinal { get; set; }
            public double cadencia { get; set; }
        }
    }
}
