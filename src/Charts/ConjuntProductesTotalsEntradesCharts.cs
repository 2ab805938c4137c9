/*
 * Builds one chart per Entrada of how many boxes it added each day, plus a final chart summing
 * those daily counts over all entrades. The constructor builds only when at least one entrada has
 * states. ConstruirProductesLlista cuts each entrada's states into 24-hour windows, and
 * ConstruirProductesOrdre merges entries that fall on the same calendar day.
 * ConstruirProductesTotals then merges the pooled lists of all entrades by day. Charts and Charts2
 * are filled in the same order, with the totals chart last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Plotly.NET;
using Plotly.NET.LayoutObjects;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsEntradesCharts
    {
        public List<Entrada> Entrades { get; set; }

        public List<GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }

        public ConjuntProductesTotalsEntradesCharts(List<Entrada> Entrades)
        {
            this.Entrades = Entrades;
            bool estat = false;
            foreach (Entrada e in Entrades)
                if (e.Estats.Count() > 0)
                    estat = true;
            // If every entrada has no states, Charts and Charts2 stay null.
            if (estat)
                ConstruirCharts();
        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            List<CaixaTotalPayload> caixes = new List<CaixaTotalPayload>();
            List<List<CaixaTotalPayload>> caixesEachI = ConstruirProductesLlista(Entrades);
            List<List<CaixaTotalPayload>> caixesEach = new List<List<CaixaTotalPayload>>();
            // Reorders the lists so the one with the most days comes first: a list whose day count
            // beats the running max goes to the front, and the others go to the back. Counts 3, 5,
            // 2, 7 for lists A, B, C, D give D, B, A, C, so only the first position is sure to
            // hold the largest.
            int max = 0;
            foreach (List<CaixaTotalPayload> ll in caixesEachI)
            {
                if (ll.Last().total > max)
                {
                    caixesEach.Insert(0, ll);
                    max = ll.Last().total;
                }
                else
                {
                    if (!caixesEach.Contains(ll))
                    {
                        caixesEach.Add(ll);
                    }
                }
            }
            foreach (List<CaixaTotalPayload> l in caixesEach)
            {
                ChartInfo chartInfo = new ChartInfo();
                // The title is the entrada's NomTraduit, which ConstruirProductes copies into
                // every payload.
                chartInfo.chartTitle = l.First().nom;
                List<CaixaTotalPayload> caixesOrdre = ConstruirProductesOrdre(l);
                List<string> xAxis = ObtenirXAxis(caixesOrdre);
                List<double> yAxis = ObtenirYAxis(caixesOrdre);
                CadenciaAranyaChart chart = new CadenciaAranyaChart(chartInfo, xAxis, yAxis);
                Charts2.Add(chart);
                Charts.Add(chart.GetChart2());
                // Every entrada's merged daily points are pooled here for the totals chart.
                foreach (CaixaTotalPayload p in caixesOrdre)
                    caixes.Add(p);
            }

            // GroupBy keeps the order in which keys first appear, so the totals chart lists the
            // days of the first entrada first, then any days that only other entrades have.
            List<CaixaTotalPayload> caixesTotals = ConstruirProductesTotals(caixes);
            ChartInfo chartCaixesTotals = new ChartInfo();
            chartCaixesTotals.chartTitle = Recursos.Idioma.CaixesTotals;
            List<string> xAxisCaixesTotals = ObtenirXAxis(caixesTotals);
            List<double> yAxisCaixesTotals = ObtenirYAxis(caixesTotals);
            CadenciaAranyaChart chart2 = new CadenciaAranyaChart(chartCaixesTotals, xAxisCaixesTotals, yAxisCaixesTotals);
            Charts2.Add(chart2);
            Charts.Add(chart2.GetChart2());
        }

        /// <summary>
        /// One daily point. The id encodes the calendar day as year*10000 + month*100 + day, so
        /// equal ids mean the same day. The total field is set only on the last item of an
        /// entrada's list and holds that list's length.
        /// </summary>
        private class CaixaTotalPayload
        {
            public DateTime dataFinal { get; set; }
            public int caixesTotals { get; set; }
            public int id { get; set; }
            public int total { get; set; }
            public string nom { get; set; }
            public CaixaTotalPayload()
            { }
        }

        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Entrada> ListSortida)
        {
            List<List<CaixaTotalPayload>> caixesEach = new List<List<CaixaTotalPayload>>();
            foreach (Entrada Entrada in ListSortida)
            {
                if (Entrada.Estats.Count() == 0)
                    continue;
                List<CaixaTotalPayload> caixes = ConstruirProductes(Entrada);
                if (caixes.Count() == 0)
                    continue;
                // Only the last item carries the day count, which ConstruirCharts reads through
                // Last() to order the charts.
                caixes.Last().total = caixes.Count();
                caixesEach.Add(caixes);
            }
            return caixesEach;
        }

        private List<CaixaTotalPayload> ConstruirProductes(Entrada Entrada)
        {
            List<CaixaTotalPayload> caixes = new List<CaixaTotalPayload>();
            DateTime dataInterval = Entrada.Estats.First().Inici;
            // Windows are 24 hours long but start at the first state's Inici time, not at
            // midnight, so two windows can report the same calendar day; ConstruirProductesOrdre
            // merges those.
            while (dataInterval < Entrada.Estats[Entrada.Estats.Count() - 1].Final)
            {
                int sumaCaixesTotals = 0;
                DateTime suma = dataInterval.AddHours(24);
                // Both bounds are inclusive, so a state starting exactly on a boundary falls in
                // two consecutive windows.
                var estatsDef = Entrada.Estats.FindAll(c => (c.Inici >= dataInterval) && (c.Inici <= suma));
                if (estatsDef.Count > 0)
                {
                    // CaixesTotals is used as a running counter: the window's count is the last
                    // reading minus the first, so 120 then 180 gives 60. A window with a single
                    // state gives 0.
                    sumaCaixesTotals = estatsDef[estatsDef.Count() - 1].CaixesTotals - estatsDef[0].CaixesTotals;
                    CaixaTotalPayload p = new CaixaTotalPayload
                    {
                        dataFinal = estatsDef[0].Inici,
                        caixesTotals = sumaCaixesTotals,
                        id = estatsDef[0].Inici.Year * 10000 + estatsDef[0].Inici.Month * 100 + estatsDef[0].Inici.Day,
                        nom = Entrada.NomTraduit,
                    };
                    caixes.Add(p);
                }

                dataInterval = dataInterval.AddHours(24);
            }

            return caixes;
        }

        private List<CaixaTotalPayload> ConstruirProductesOrdre(List<CaixaTotalPayload> LlistaP)
        {
            // Sums caixesTotals of entries with the same day id and keeps the dataFinal of the
            // last one. The nom and total fields are not copied to the merged entries.
            var groupedList = LlistaP.GroupBy(p => p.id);
            List<CaixaTotalPayload> caixes = new List<CaixaTotalPayload>();
            foreach (var l in groupedList)
            {
                CaixaTotalPayload p = new CaixaTotalPayload
                {
                    id = l.Key,
                };
                foreach (CaixaTotalPayload f in l)
                {
                    if (p.id == f.id)
                    {
                        p.caixesTotals += f.caixesTotals;
                        p.dataFinal = f.dataFinal;
                    }
                }
                caixes.Add(p);
            }
            return caixes;
        }

        /// <summary>
        /// Applies the same merge as ConstruirProductesOrdre to the pooled points of all entrades,
        /// so each day's value is the sum over every entrada that has that day.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesTotals(List<CaixaTotalPayload> LlistaP)
        {
            var groupedList = LlistaP.GroupBy(p => p.id);
            List<CaixaTotalPayload> caixes = new List<CaixaTotalPayload>();
            foreach (var l in groupedList)
            {
                CaixaTotalPayload p = new CaixaTotalPayload
                {
                    id = l.Key,
                };
                foreach (CaixaTotalPayload f in l)
                {
                    if (p.id == f.id)
                    {
                        p.caixesTotals += f.caixesTotals;
                        p.dataFinal = f.dataFinal;
                    }
                }
                caixes.Add(p);
            }
            return caixes;
        }

        private List<double> ObtenirYAxis(List<CaixaTotalPayload> caixes)
        {
            List<double> list = new List<double>();
            foreach (CaixaTotalPayload c in caixes)
            {
                list.Add(c.caixesTotals);
            }
            return list;
        }

        private List<string> ObtenirXAxis(List<CaixaTotalPayload> caixes)
        {
            List<string> list = new List<string>();
            foreach (CaixaTotalPayload c in caixes)
            {
                // The labels are formatted with the current culture, so month names follow its
                // language.
                list.Add(c.dataFinal.ToString("MMM d, yyyy"));
            }
            return list;
        }
    }
}
