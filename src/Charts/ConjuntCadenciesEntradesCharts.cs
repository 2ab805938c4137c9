/*
 * Turns a list of Entrada records into Plotly cadence charts: one per entry, plus one combined
 * total. The constructor stores the entries and builds charts only when at least one entry has
 * Estats. ConstruirCharts then chooses a daily or an hourly view from the time span of the first
 * entry's Cadencies. The daily view takes per-day payloads from differences in the Estats box
 * counter, merges them by date and sums them across entries. The hourly view averages nonzero
 * cadence values per hour and sums them by hour of day.
 */
using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IoT_Web.Charts
{
    /// <summary>
    /// Charts and Charts2 are filled in pairs: each CadenciaAranyaChart goes into Charts2, and the
    /// GenericChart it returns goes into Charts at the same index.
    /// </summary>
    public class ConjuntCadenciesEntradesCharts
    {
        public List<Entrada> Sortides { get; }
        /// <summary>
        /// Stays null when no Entrada has any Estats, because ConstruirCharts is then never called.
        /// </summary>
        public List<GenericChart> Charts { get; set; }
        public List<CadenciaAranyaChart> Charts2 { get; set; }
        public ConjuntCadenciesEntradesCharts(List<Entrada> Sortides)
        {
            this.Sortides = Sortides;
            // Charts are built if even one entry has Estats, so Sortides is known to be non-empty
            // whenever ConstruirCharts runs.
            bool PassFlag = false;
            foreach (Entrada s in this.Sortides)
            {
                if (s.Estats.Count()>0)
                {
                    PassFlag = true;
                }
            }
            if (PassFlag)
            {
                ConstruirCharts();
            }

        }
        private void ConstruirCharts()
        {
            Charts = new List<GenericChart>();
            Charts2 = new List<CadenciaAranyaChart>();
            // Only the first entry's Cadencies decide the view. An entry with no cadences gives
            // zero, which selects the hourly branch. For example, a 30-hour span goes daily and a
            // 20-hour span goes hourly.
            TimeSpan duradaTotal = Sortides.First().Cadencies.Count() > 0 ? Sortides.First().Cadencies.Last().Final - Sortides.First().Cadencies.First().Inici : TimeSpan.Zero;
            
            if (duradaTotal.TotalDays > 1)
            {
                List<CaixaTotalPayload> caixestotals2 = new List<CaixaTotalPayload>();
                List<List<CaixaTotalPayload>> LlistaGeneralCadencies = ConstruirProductesLlista(Sortides);
                List<List<CaixaTotalPayload>> LlistesOrdenadesCadencies = new List<List<CaixaTotalPayload>>();
                int contadorsuperior = 0;
                foreach (List<CaixaTotalPayload> ll in LlistaGeneralCadencies)
                {
                    // Each list's item count is stored in total on its last payload. A list longer
                    // than every list seen so far is moved to the front; the rest are appended.
                    // For example, counts 3, 5, 2 end up as 5, 3, 2, but 2, 5, 3 end up as 5, 2,
                    // 3.
                    if (ll.Last().total > contadorsuperior)
                    {
                        LlistesOrdenadesCadencies.Insert(0, ll);
                        contadorsuperior = ll.Last().total;
                    }
                    else
                    {
                        if (!LlistesOrdenadesCadencies.Contains(ll))
                        {
                            LlistesOrdenadesCadencies.Add(ll);
                        }
                    }
                }
                foreach (List<CaixaTotalPayload> p in LlistesOrdenadesCadencies)
                {
                    ChartInfo info = new ChartInfo()
                    {
                        chartTitle = p.First().nom
                    };
                    List<CaixaTotalPayload> ProductesOrdenats = ConstruirProductesOrdre(p);
                    List<string> X = ObtenirXAxis(ProductesOrdenats);
                    List<double> Y = ObtenirYAxis(ProductesOrdenats);
                    CadenciaAranyaChart chart = new CadenciaAranyaChart(info, X, Y);
                    Charts2.Add(chart);
                    Charts.Add(chart.GetChart2());

                    // Every merged daily payload of every entry is gathered here, so the totals
                    // chart can add up cadences that share a date.
                    foreach(CaixaTotalPayload c in ProductesOrdenats)
                    {
                        caixestotals2.Add(c);
                    }
                }
                List<CaixaTotalPayload> totals = ConstruirProductesTotals(caixestotals2);
                ChartInfo info2 = new ChartInfo()
                {
                    chartTitle = Recursos.Idioma.CaixesTotals
                };
                List<string> X2 = ObtenirXAxis(totals);
                List<double> Y2 = ObtenirYAxis(totals);
                CadenciaAranyaChart chart2 = new CadenciaAranyaChart(info2, X2, Y2);
                Charts2.Add(chart2);
                Charts.Add(chart2.GetChart2());
            }
            else
            {
                List<List<CaixaTotalPayload>> caixestotals2 = new List<List<CaixaTotalPayload>>();
                List<CaixaTotalPayload> caixestotals = new List<CaixaTotalPayload>();
                List<CaixaTotalPayload> caixestotalsResultat = new List<CaixaTotalPayload>();
                List<CaixaTotalPayload> caixestotalsOrdenades = new List<CaixaTotalPayload>();
                int ContadorActual = 0;

                foreach (Entrada s in Sortides)
                {
                    // ContadorActual always points at the last list in caixestotals2. A new list
                    // with more hours than that last one is put just before it. For example,
                    // counts 5, 3, 8 end up as 5, 8, 3.
                    caixestotals = ConstruirCadenciesSortidaHora(s);
                    if (caixestotals2.Count() > 0)
                    {
                        if (caixestotals2[ContadorActual].Count() >= caixestotals.Count())
                        {
                            caixestotals2.Add(caixestotals);
                        }
                        else
                        {
                            caixestotalsResultat = caixestotals2.Last();
                            caixestotals2.Remove(caixestotalsResultat);
                            caixestotals2.Add(caixestotals);
                            caixestotals2.Add(caixestotalsResultat);
                        }
                        ContadorActual++;

                    }
                    else
                    {
                        caixestotals2.Add(caixestotals);
                    }
                }
                // Entries with no hourly payloads get no chart, but their empty lists remain in
                // caixestotals2.
                foreach (List<CaixaTotalPayload> caix in caixestotals2)
                {
                    if (caix.Count() > 0)
                    {
                        ChartInfo info = new ChartInfo()
                        {
                            chartTitle = caix.First().nom
                        };
                        List<string> X = ObtenirXAxisHora(caix);
                        List<double> Y = ObtenirYAxis(caix);
                        CadenciaAranyaChart chart = new CadenciaAranyaChart(info, X, Y);
                        Charts2.Add(chart);
                        Charts.Add(chart.GetChart2());
                    }
                }
                // The first list's payload objects are changed in place below. Its chart has
                // already copied its values through ObtenirYAxis, so that chart is not affected.
                caixestotals = caixestotals2.First();
                caixestotals2.Remove(caixestotals2.First());
                for (int j = 0; j < caixestotals2.Count();j++)
                {
                    for (int i = 0; i<caixestotals2[j].Count();i++)
                    {
                        try
                        {
                            // Payloads are matched by id, which here is the hour of day. For
                            // example, hour 14 at 20.5 in the first list plus hour 14 at 10
                            // elsewhere gives 30.5; a payload with an unmatched hour is appended
                            // as it is.
                            var mateixaHora = caixestotals.Find(c => c.id == caixestotals2[j][i].id);
                            if (mateixaHora != null) mateixaHora.cadencia += caixestotals2[j][i].cadencia;
                            else caixestotals.Add(caixestotals2[j][i]);
                        }
                        catch (Exception)
                        { 
                        }
                        
                    }
                }
                // Appended hours land at the end, so the list is sorted by time again before
                // labels are built.
                caixestotals = caixestotals.OrderBy(c => c.dataFinal).ToList();
                ChartInfo info2 = new ChartInfo()
                {
                    chartTitle = Recursos.Idioma.Total
                };
                List<string> X2 = ObtenirXAxisHora(caixestotals);
                List<double> Y2 = ObtenirYAxis(caixestotals);
                CadenciaAranyaChart chart2 = new CadenciaAranyaChart(info2, X2, Y2);
                Charts2.Add(chart2);
                Charts.Add(chart2.GetChart2());
            }

            
        }
        /// <summary>
        /// Splits one entry's cadences into 60-minute buckets starting at its first cadence, and
        /// stops once a bucket starts at or after the last cadence's Final. Hours with no cadences
        /// produce no payload.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirCadenciesSortidaHora(Entrada Entrada)
        {
            List<CaixaTotalPayload> payloads = new List<CaixaTotalPayload>();
            if (Entrada.Cadencies.Count() == 0)
            {
                return payloads;
            }
            DateTime dataInterval = Entrada.Cadencies[0].Inici;
            while (dataInterval < Entrada.Cadencies[Entrada.Cadencies.Count() - 1].Final)
            {
                double cadenciaInterval = 0;
                DateTime final = dataInterval.AddMinutes(60);
                List<Maquines.Maquina.Cadencia> TrobadesAQuestaData = Entrada.Cadencies
                    .FindAll(c => c.Inici > dataInterval && c.Inici < final);
                if (TrobadesAQuestaData.Count > 0)
                {
                    try
                    {
                        // Zero readings are left out of the average. If every reading in the hour
                        // is zero, Average on an empty sequence throws, and the catch records 0.
                        cadenciaInterval = Math.Round(TrobadesAQuestaData.Where(e => e.Valor != 0).Average(e => e.Valor), 2);
                    }
                    catch (Exception)
                    {
                        cadenciaInterval = 0;
                    }     
                    CaixaTotalPayload payload = new CaixaTotalPayload
                    {
                        dataFinal = TrobadesAQuestaData[0].Inici,
                        cadencia = cadenciaInterval,
                        id = TrobadesAQuestaData[0].Inici.Hour,
                        nom = Entrada.NomTraduit
                    };
                    payloads.Add(payload);
                }
                dataInterval = dataInterval.AddMinutes(60);
            }

            return payloads;
        }
        /// <summary>
        /// Entries without Estats are skipped, because ConstruirProductes reads Estats[0].
        /// </summary>
        private List<List<CaixaTotalPayload>> ConstruirProductesLlista(List<Entrada> ListSortida)
        {
            List<List<CaixaTotalPayload>> payloads = new List<List<CaixaTotalPayload>>();
            foreach (Entrada i in ListSortida) 
            {
                if (i.Estats.Count() == 0)
                {
                    continue;
                }
                List<CaixaTotalPayload> payload = ConstruirProductes(i);
                payload.Last().total = payload.Count();
                payloads.Add(payload);
            }

            return payloads;
        }
        /// <summary>
        /// Walks one entry's Estats in one-day windows that start at the first Estat's Inici.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductes(Entrada Sortida)
        {
            List<CaixaTotalPayload> payloads = new List<CaixaTotalPayload>();
            DateTime dataInterval = Sortida.Estats[0].Inici;
            while (dataInterval < Sortida.Estats[Sortida.Estats.Count() - 1].Final)
            {
                int caixestotals = 0;
                TimeSpan duracio = new TimeSpan();
                DateTime final = dataInterval.AddDays(1);
                List<Entrada.EstatEntrada> TrobadesAQuestaData = Sortida.Estats
                    .FindAll(c => c.Inici >= dataInterval && c.Inici <= final);
                if (TrobadesAQuestaData.Count > 0)
                {
                    // CaixesTotals behaves as a running counter, so the boxes for the day are the
                    // last reading minus the first. The duration is likewise the gap between the
                    // first and last start times.
                    caixestotals = TrobadesAQuestaData[TrobadesAQuestaData.Count() - 1].CaixesTotals - TrobadesAQuestaData[0].CaixesTotals;
                    duracio = TrobadesAQuestaData[TrobadesAQuestaData.Count() - 1].Inici - TrobadesAQuestaData[0].Inici;
                    CaixaTotalPayload payload = new CaixaTotalPayload
                    {
                        Duracio = duracio,
                        dataFinal = TrobadesAQuestaData[0].Inici,
                        caixesTotals = caixestotals,
                        id = TrobadesAQuestaData[0].Inici.Year * 10000 + TrobadesAQuestaData[0].Inici.Month * 100 + TrobadesAQuestaData[0].Inici.Day,
                        nom = Sortida.NomTraduit
                    };
                    // When the day's last Estat has ProducteId "-", the cadence is forced to 0.
                    // Otherwise it is boxes per minute, for example 120 boxes over 480 minutes
                    // gives 0.25.
                    if (TrobadesAQuestaData[TrobadesAQuestaData.Count() - 1].ProducteId == "-")
                    {
                        payload.cadencia = 0;
                    }
                    else
                    {
                        payload.cadencia = Math.Round(payload.caixesTotals / payload.Duracio.TotalMinutes, 2);
                    }
                    payloads.Add(payload);
                }
                dataInterval = dataInterval.AddDays(1);
            }

            return payloads;
        }

        private List<CaixaTotalPayload> ConstruirProductesOrdre(List<CaixaTotalPayload> LlistaP)
        {
            // Payloads with the same date id are merged by adding their durations and box counts,
            // then recomputing cadence from the sums. The groups come out in the order each id
            // first appears.
            var GrupsProductes = LlistaP.GroupBy(p=>p.id);
            List<CaixaTotalPayload> ProductesTotals = new List<CaixaTotalPayload>();
            foreach (var i in GrupsProductes)
            {
                CaixaTotalPayload SumaProductes = new CaixaTotalPayload()
                {
                    id = i.Key
                };
                foreach (var c in i)
                {
                    if (SumaProductes.id == c.id)
                    {
                        SumaProductes.Duracio += c.Duracio;
                        SumaProductes.caixesTotals += c.caixesTotals;
                        // After the loop, dataFinal holds the last payload's value in the group.
                        SumaProductes.dataFinal = c.dataFinal;
                        SumaProductes.cadencia = Math.Round(SumaProductes.caixesTotals / SumaProductes.Duracio.TotalMinutes, 2);
                    }
                }
                ProductesTotals.Add(SumaProductes);

            }
            ProductesTotals.OrderByDescending(a => a.id);
            return ProductesTotals;
        }
        /// <summary>
        /// Adds up the cadences of payloads that share a date id across all entries. Duracio and
        /// caixesTotals keep their default values on the results.
        /// </summary>
        private List<CaixaTotalPayload> ConstruirProductesTotals(List<CaixaTotalPayload> LlistaP)
        {
            var GrupsProductes = LlistaP.GroupBy(p => p.id);
            List<CaixaTotalPayload> ProductesTotals = new List<CaixaTotalPayload>();

            foreach (var i in GrupsProductes)
            {
                CaixaTotalPayload SumaProductes = new CaixaTotalPayload()
                {
                    id = i.Key
                };
                foreach (var c in i)
                {
                    if (SumaProductes.id == c.id)
                    {
                        SumaProductes.dataFinal = c.dataFinal;
                        SumaProductes.cadencia += c.cadencia;
                    }
                }
                ProductesTotals.Add(SumaProductes);

            }
            return ProductesTotals;
        }
        private List<double> ObtenirYAxis(List<CaixaTotalPayload> caixes)
        {
            List<double> yaxis = new List<double>();
            foreach (var caixa in caixes)
            {
                yaxis.Add(caixa.cadencia);
            }
            return yaxis;
        }
        /// <summary>
        /// Uses the current culture's month names, giving one date label per point.
        /// </summary>
        private List<string> ObtenirXAxis(List<CaixaTotalPayload> caixes)
        {
            List<string> yaxis = new List<string>();
            foreach (var caixa in caixes)
            {
                yaxis.Add(caixa.dataFinal.ToString("MMM d, yyyy"));
            }
            return yaxis;
        }
        /// <summary>
        /// Only the first point carries the full date. Later points show just the hour and minute,
        /// to keep the axis short.
        /// </summary>
        private List<string> ObtenirXAxisHora(List<CaixaTotalPayload> caixes)
        {
            List<string> yaxis = new List<string>();
            int i = 0;
            foreach (var caixa in caixes)
            {
                
                if (i == 0)
                {
                    yaxis.Add(caixa.dataFinal.ToString("MMM d, yyyy HH:mm"));
                }
                else
                {
                    yaxis.Add(caixa.dataFinal.ToString("HH:mm"));
                }
                i++;

            }
            return yaxis;
        }
        /// <summary>
        /// id holds a yyyymmdd day key in the daily view and an hour from 0 to 23 in the hourly
        /// view. dataFinal mostly holds the start of the first record in the bucket.
        /// </summary>
        private class CaixaTotalPayload
        {
            public DateTime dataFinal { get; set; }
            public int caixesTotals { get; set; }
            public double cadencia { get; set; }
            public int id { get; set; }
            /// <summary>
            /// Set only on the last payload of each entry's daily list, where it holds that list's
            /// item count.
            /// </summary>
            public int total { get; set; }
            public string nom { get; set; }
            public TimeSpan Duracio { get; set; }
        }
        
    }
}
