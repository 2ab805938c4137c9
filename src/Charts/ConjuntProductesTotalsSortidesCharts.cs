/*
 * Builds one chart per Sortida of net pallets per day, plus a last chart summing all Sortides by
 * day. ConstruirProductesLlista turns each Sortida's states into daily payloads. ConstruirCharts
 * then puts the Sortida with the most days first and merges each list by day id. It charts each
 * merged list with date-string labels and pools the merged points for the combined chart. Both
 * chart lists stay null when no Sortida has states.
 */
using Plotly.NET;
using static Plotly.NET.GenericChart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    public class ConjuntProductesTotalsSortidesCharts
    {
        public List<Sortida> Sortides { get; set; }
        public List<GenericChart> Charts { get; set; } = null;

        public List<CadenciaAranyaChart> Charts2 { get; set; } = null;

        public ConjuntProductesTotalsSortidesCharts(List<Sortida> Sortides)
        {
            this.Sortides = Sortides;
            // Charts are built if at least one Sortida has states; the others are skipped later by
            // ConstruirProductesLlista.
            bool comprovar = false;
            foreach (Sortida sortida in Sortides)
            {
                if (sortida.Estats.Count() > 0)
                {
                    comprovar = true;
                }
            }

            if (comprovar)
            {
                ConstruirCharts();
            }

        }

        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            List<CaixaTotalPayload> productes3 = new List<CaixaTotalPayload>();

            List<List<CaixaTotalPayload>> productes1 = ConstruirProductesLlista(Sortides);
            List<List<CaixaTotalPayload>> productes2 = new List<List<CaixaTotalPayload>>();

            
            // A list moves to the front only when its day count, stored in total on its last
            // element, beats every earlier one; others are appended, so the order is not fully
            // sorted. Example: counts 3, 5, 4 give 3, then 5, 3, then 5, 3, 4.
            int max = 0;
            foreach (List<CaixaTotalPayload> productes5 in productes1)
            {
                //posar al principi la sortida que supera el màxim de registres, la resta s'afegeix al final
                if (productes5.Last().total > max) {
                    productes2.Insert(0, productes5);
                    max = productes5.Last().total;
                }
                else if (!productes2.Contains(productes5)){
                    productes2.Add(productes5);
                }
            }
            //recorre la llista de les sortides
            foreach (List<CaixaTotalPayload> prodfinals in productes2)
            {
                //crear grafica para cada sortida
                ChartInfo i = new ChartInfo();
                // The title is read from the unmerged list because merged payloads carry no nom.
                i.chartTitle = prodfinals.First().nom;
                List<CaixaTotalPayload> productes = ConstruirProductesOrdre(prodfinals);

                List<string> xAxis = ObtenirXAxis(productes);
                List<double> yAxis = ObtenirYAxis(productes);

                CadenciaAranyaChart chart = new CadenciaAranyaChart(i, xAxis, yAxis);
                Charts2.Add(chart);
                // GetChart2 is used here because the X axis holds formatted date strings.
                Charts.Add(chart.GetChart2());

                foreach (CaixaTotalPayload caixa in productes)
                {
                        productes3.Add(caixa);
                }
            }

            // Days are merged across Sortides in order of first appearance, so days from the front
            // Sortida lead even if a later Sortida has earlier days.
            List<CaixaTotalPayload> productes4 = ConstruirProductesTotals(productes3);

           
                ChartInfo j = new ChartInfo();
                j.chartTitle = Recursos.Idioma.PaletsTotals;

                List<string> xAxis2 = ObtenirXAxis(productes4);
                List<double> yAxis2 = ObtenirYAxis(productes4);

                CadenciaAranyaChart chart2 = new CadenciaAranyaChart(j, xAxis2, yAxis2);
                Charts2.Add(chart2);
                Charts.Add(chart2.GetChart2());
            
        }

        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Sortida> ListSortida)
        {
            List<List<CaixaTotalPayload>> productesTot = new List<List<CaixaTotalPayload>>();
            foreach (Sortida Sortida in ListSortida)
            {
                // Sortides without states or daily points are left out, so no empty list reaches
                // ConstruirCharts, which calls First and Last on each.
                if (Sortida.Estats.Count() == 0)
                    continue;
                List<CaixaTotalPayload> productes = ConstruirProductes(Sortida);
                if (productes.Count() == 0)
                    continue;
                // total equals the number of days found and is written only on the last payload.
                productes.Last().total = productes.Count();
                productesTot.Add(productes);
            }
            return productesTot;
        }

        private List<CaixaTotalPayload> ConstruirProductes(Sortida Sortida)
        {

            List<CaixaTotalPayload> productes = new List<CaixaTotalPayload>();


            // Windows are 24 hours from the first state's start, not from midnight.
            DateTime dataInterval = Sortida.Estats[0].Inici;
            while (dataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {

                int sumCaixes = 0;
                DateTime suma = dataInterval.AddDays(1);
                // Both bounds are inclusive, so a state starting exactly on a boundary counts in
                // both adjacent windows.
                List<Sortida.EstatSortida> estats = Sortida.Estats.FindAll(c => c.Inici >= dataInterval && c.Inici <= suma);

                if (estats.Count > 0)
                {
                    // Net pallets are the last minus the first PaletsTotals in list order.
                    // Example: 120, 135, 150 give 30; a single state gives 0.
                    sumCaixes = estats[estats.Count() - 1].PaletsTotals - estats[0].PaletsTotals ;
                    // Duracio and date come from the first state only; id packs its date as
                    // year*10000 + month*100 + day, a per-day merge key.
                    CaixaTotalPayload payload = new CaixaTotalPayload {Duracio = estats[0].Duracio, dataFinal = estats[0].Inici, caixesTotals = sumCaixes, id = estats[0].Inici.Year * 10000 + estats[0].Inici.Month * 100 + estats[0].Inici.Day, nom = Sortida.NomTraduit };
                    productes.Add(payload);
                }
                

                dataInterval = dataInterval.AddDays(1);
            }
            

            return productes;
        }

        /// <summary>
        /// Merges payloads sharing an id, summing Duracio and caixesTotals and keeping the last
        /// match's dataFinal. Groups follow the order ids first appear, and results carry no nom or
        /// total.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesOrdre(List<CaixaTotalPayload> LlistaP)
        {

            var groupInMemory = from p in LlistaP
                                group p by p.id into g
                                select new
                                {
                                    id = g.Key
                                };

            List<CaixaTotalPayload> productes = new List<CaixaTotalPayload>();

            foreach (var grupo in groupInMemory)
            {
                CaixaTotalPayload prod = new CaixaTotalPayload { id = grupo.id};
                foreach (var element in LlistaP)
                {
                    if (prod.id == element.id)
                    {
                        prod.Duracio = prod.Duracio + element.Duracio;
                        prod.caixesTotals = prod.caixesTotals + element.caixesTotals;
                        prod.dataFinal = element.dataFinal;
                    }
                }
                productes.Add(prod);
            }

            return productes;
        }


        /// <summary>
        /// The same merge as ConstruirProductesOrdre, applied to points pooled from every Sortida.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesTotals(List<CaixaTotalPayload> LlistaP)
        {

            var groupInMemory = from p in LlistaP
                                group p by p.id into g
                                select new
                                {
                                    id = g.Key
                                };

            List<CaixaTotalPayload> productes = new List<CaixaTotalPayload>();

            foreach (var grupo in groupInMemory)
            {
                CaixaTotalPayload prod = new CaixaTotalPayload { id = grupo.id };
                foreach (var element in LlistaP)
                {
                    if (prod.id == element.id)
                    {
                        prod.Duracio = prod.Duracio + element.Duracio;
                        prod.caixesTotals = prod.caixesTotals + element.caixesTotals;
                        prod.dataFinal = element.dataFinal;
                    }
                }
                productes.Add(prod);
            }
            

            return productes;
        }

        private List<double> ObtenirYAxis(List<CaixaTotalPayload> caixes)
        {
            List<double> YAxis = new List<double>();
            foreach (CaixaTotalPayload payload in caixes)
            {
                YAxis.Add(payload.caixesTotals);
            }
            return YAxis;
        }
        private List<string> ObtenirXAxis(List<CaixaTotalPayload> caixes)
        {
            List<string> XAxis = new List<string>();
            foreach (CaixaTotalPayload payload in caixes)
            {
                // Month names follow the current culture; after merging, each date label appears
                // once per chart.
                XAxis.Add(payload.dataFinal.ToString("MMM d, yyyy"));
            }
            return XAxis;
        }

        /// <summary>
        /// One daily point: caixesTotals is the value and id the day key; total is set only on a
        /// list's last element.
        /// </summary>
        private class CaixaTotalPayload
        {
            public DateTime dataFinal { get; set; }
            public int caixesTotals { get; set; }
            public int id { get; set; }

            public int total { get; set; }

            public String nom { get; set; }

            public TimeSpan Duracio { get; set; }



        }

    }
}
