/*
 * Loads one machine's state records from a SQL table named after the machine, for either the
 * selected date interval or a shift's time-of-day window, and turns them into states, merged
 * alarms, frequency statistics, cadences and OEE figures. ObtenirInfoMaquina runs the pipeline:
 * generic and product info first, then the query and row read that fill Estats, and, only when at
 * least one row came back, the trimming, colouring, alarm, cadence, frequency, general-data and
 * OEE steps, which read and write the shared lists and inherited fields in turn. The PDF methods
 * render that same state into an A4 report. They call Last and Max on Estats, so they need the
 * pipeline to have produced at least one state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Linq;
using IoT_Web.Models;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace IoT_Web.Maquines
{
    /// <summary>
    /// Holds the per-machine lists built by ObtenirInfoMaquina; every later step reads these lists
    /// instead of querying again.
    /// </summary>
    public class Tapador : Maquina
    {
        //Propietats
        public int NumMagatzems { get { return sessio.GetMagatzemsMaquina(Nom); } }

        /// <summary>
        /// Filled in query order (ORDER BY Inici), so Last is the latest state and First the
        /// earliest, which the trimming and summary code relies on.
        /// </summary>
        public List<EstatTapador> Estats { get; set; }
        public List<AlarmaTapador> Alarmes { get; set; }
        public List<EstadistiquesEstat> EstatsFrequents { get; set; }
        public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

        /// <summary>
        /// The lists start empty so the pipeline can append to them with Add.
        /// </summary>
        public Tapador()
        {
            Estats = new List<EstatTapador>();
            Alarmes = new List<AlarmaTapador>();
            EstatsFrequents = new List<EstadistiquesEstat>();
            AlarmesFrequents = new List<EstadistiquesAlarma>();
        }
        
        /// <summary>
        /// A torn of 0 selects the stored Inici–Final interval; any other value also restricts rows
        /// to that shift's daily time window.
        /// </summary>
        public void ObtenirInfoMaquina(int torn)
        {
            var nomTaula = "Tapadors";

            // Must run before the state read, which resolves names and colours through
            // InfosEstats, InfosDescripcions, InfosAlarmes and InfosProductes.
            ObtenirInformacioGenericaNew(nomTaula); //Obtenim informacio generica de la maquina
            ObtenirInfoProductes();
            ObtenirLlistaEstatsBD(CrearQuery(torn));

            // With no rows, alarms, cadences, statistics, OEE and the JSON fields are left as they
            // were.
            if (Estats.Count > 0)
            {
                //Corregim el primer i l'últim estat si estan tallats
                CorregirEstatsTallats();

                //Obtenim color productes
                ObtenirColorProductes();

                //Obtenim Alarmes
                ObtenirAlarmes();

                //Crear Cadencies
                ObtenirLlistaCadencia();

                //Obtenim estats i alarmes frequents
                ObtenirEstatsFrequents();
                ObtenirAlarmesFrequents();

                // The last state's cumulative count is passed as the period's product total; the
                // lists are converted to their base types for the inherited calculation.
                CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => (EstadistiquesEstat)x), Estats.Last().CaixesTotals, Cadencies.ConvertAll(x => (Cadencia)x));
              
                ObtenirOEE();

                // The JSON strings carry the same lists, already trimmed and coloured, to the
                // client.
                EstatsJson = JsonConvert.SerializeObject(Estats);
                AlarmesJson = JsonConvert.SerializeObject(Alarmes);
                CadenciesJson = JsonConvert.SerializeObject(Cadencies);
            }
        }
        /// <summary>
        /// Runs two independent calculations on fresh CalculOEE instances: CalcularOEE on the
        /// general data and CalcularOEEIntern on the internal data. _calculOEE ends up holding the
        /// internal one.
        /// </summary>
        public void ObtenirOEE()
        {
            //Calcul OEE
            _calculOEE = new OEE.CalculOEE(ObtenirDadesOEE());
            _calculOEE.CalcularOEE();
            OeeGeneral = _calculOEE.Resultats;

            _calculOEE = new OEE.CalculOEE(ObtenirDadesOEEIntern());
            _calculOEE.CalcularOEEIntern();
            OeeIntern = _calculOEE.Resultats;
        }

        /// <summary>
        /// Available time is the total seconds spent in state ids 3, 4, 5 and 6, while run time is
        /// state 4 only and in minutes. For example, 600 s in state 4, 300 s in state 6 and 100 s
        /// in state 1 give TempsDisponible 900 and TempsExecute 10. Max needs a non-empty Estats,
        /// which the caller's Count check ensures.
        /// </summary>
        public OEE.DadesCalculOEE ObtenirDadesOEE()
        {
            OEE.DadesCalculOEE dades = new OEE.DadesCalculOEE();
            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
            // Rejects are fixed at zero; the products count is the highest cumulative count over
            // all states.
            dades.ProductesRebutjats = 0;
            dades.CapaitatProductiva = CapacitatProductiva;

            return dades;
        }
        /// <summary>
        /// Differs from ObtenirDadesOEE only in available time: the whole period minus the time in
        /// state 6. For example, a 3600 s period with 300 s in state 6 gives TempsDisponible 3300.
        /// </summary>
        public OEE.DadesCalculOEE ObtenirDadesOEEIntern()
        {
            OEE.DadesCalculOEE dades = new OEE.DadesCalculOEE();
            dades.DuracioTotal = (Final - Inici).TotalSeconds;
            dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
            dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
            dades.NAlarmes = Alarmes.Count();
            dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
            dades.ProductesRebutjats = 0;
            dades.CapaitatProductiva = CapacitatProductiva;

            return dades;
        }

        #region Obtenir informacio maquina

        /// <summary>
        /// AssignarColorProducte receives the distinct ProducteId values; the loop then copies each
        /// product's colour onto every state. It relies on each state's ProducteId being a key of
        /// InfosProductes by then, and it overwrites the colour set while reading rows.
        /// </summary>
        private void ObtenirColorProductes()
        {
            //Obtenim el color del producte
            AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());

            foreach (EstatTapador target in Estats)
            {
                target.ColorProducte = InfosProductes[target.ProducteId].Color;
            }
        }
        /// <summary>
        /// Builds the SQL text. A row is kept when it starts or ends after Inici and starts or ends
        /// before Final, so states that cross either boundary are included and are trimmed later.
        /// Dates are written as yyyy-MM-dd HH:mm:ss and parsed with style 120, which reads that
        /// exact layout.
        /// </summary>
        private string CrearQuery(int torn)
        {
            //Inicialitzem la query
            string query = "";
            // QuoteIdentifier wraps the machine name in brackets so it is used as a table name.
            string taula = new SqlCommandBuilder().QuoteIdentifier(Nom);
            //Si el torn no es 0 farem servir les dates de l'interval del torn, sino farem servir el interval de les dates seleccionades
            if (torn != 0)
            {
                TimeSpan final;
                // IntervalTorn gives the shift's start and returns its end through the out
                // parameter.
                TimeSpan inici = sessio.IntervalTorn(torn, out final);

                // The CTE applies the date filter, and the outer query keeps rows whose start time
                // of day lies in the shift. A shift whose start is after its end, such as 22:00 to
                // 06:00, wraps midnight, so the test becomes [temps] >= '22:00:00' OR [temps] <=
                // '06:00:00'. Only a state's start time is tested against the shift.
                query = "WITH CTE AS (SELECT Duracio, Inici, Final, EstatId, InfoId, AlarmaId, CaixaId, CaixesTotals, ProducteId_1, ProducteId_2, cast(Inici as time)[temps] FROM " + taula +
                    " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))" +
                    " AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)))" +
                    " SELECT Duracio, Inici, Final, EstatId, InfoId, AlarmaId, CaixaId, CaixesTotals, ProducteId_1, ProducteId_2, cast(Inici as time)[temps]" +
                    " FROM CTE WHERE [temps] >= '" + inici.ToString() + "' " + (inici <= final ? "AND" : "OR") + " [temps] <= '" + final.ToString() + "' ORDER BY Inici";
            }
            else
            {
                // SELECT * gives the same column names that the reader accesses by name.
                query = "SELECT * FROM " + taula + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))" +
                    " AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";
            }

            return query;
        }
        /// <summary>
        /// Reads the rows in start order into EstatTapador objects and converts the raw box counter
        /// into a running total. proActiu and valor persist across rows and are passed by ref to
        /// CalcularProductesTotals, so a counter value seen in a state-0 row can affect the total
        /// computed for the next row.
        /// </summary>
        private void ObtenirLlistaEstatsBD(string query)
        {
            bool proActiu = false;
            int valor = 0;
            using (SqlConnection conn = new SqlConnection(ConexioStr))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    conn.Open();

                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        // The direct casts require Duracio to be a SQL time and InfoId and
                        // AlarmaId to be smallint. Any other column type throws
                        // InvalidCastException.
                        EstatTapador estat = new EstatTapador
                        {
                            Inici = (DateTime)rdr["Inici"],
                            Duracio = (TimeSpan)rdr["Duracio"],
                            Final = (DateTime)rdr["Final"],
                            EstatId = Convert.ToInt32(rdr["EstatId"]),
                            InfoId = ((short)rdr["InfoId"]),
                            AlarmaId = ((short)rdr["AlarmaId"]),
                            Visible = true
                        };

                        // A null counter leaves CaixesTotals at 0 before the running-total logic
                        // below.
                        if (rdr["CaixesTotals"] != DBNull.Value)
                        {
                            estat.CaixesTotals = ((int)rdr["CaixesTotals"]);
                        }

                        if (rdr["ProducteId_1"] != DBNull.Value)
                        {
                            estat.ProducteId_1 = ((short)rdr["ProducteId_1"]);
                        }
                        else
                        {
                            // A null first product id is stored as 0.
                            estat.ProducteId_1 = 0;
                        }

                        // The video link starts 30 seconds before the state: a state starting at
                        // 10:15:40 gives a suffix ending in 10;15;10.
                        estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                        //Asignem la informacio a l'estat depenent del seu Id
                        if (InfosEstats.ContainsKey(estat.EstatId))
                        {
                            // Unknown state ids leave Estat and Color unset rather than failing.
                            estat.Estat = InfosEstats[estat.EstatId].Nom;
                            estat.Color = InfosEstats[estat.EstatId].Color;
                        }

                        if (InfosDescripcions.ContainsKey(estat.InfoId))
                        {
                            estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                        }

                        if (InfosAlarmes.ContainsKey(estat.AlarmaId))
                        {
                            estat.Alarma = InfosAlarmes[estat.AlarmaId].Nom;
                        }

                        // CaixaId may come back as int, smallint or text, and each is turned into
                        // the string product id. Any other type becomes "-". A null CaixaId leaves
                        // ProducteId and Producte unset.
                        if (rdr["CaixaId"] != DBNull.Value)
                        {
                            string caixaId = "-";
                            if (rdr["CaixaId"] is int)
                            {
                                caixaId = ((int)rdr["CaixaId"]).ToString();
                            }
                            else if (rdr["CaixaId"] is short)
                            {
                                caixaId = ((short)rdr["CaixaId"]).ToString();
                            }
                            else if (rdr["CaixaId"] is string)
                            {
                                caixaId = (string)rdr["CaixaId"];
                            }

                            estat.ProducteId = caixaId;
                            // An unknown product shows its id as its name, with orange as a
                            // fallback colour until ObtenirColorProductes runs.
                            if (InfosProductes.ContainsKey(estat.ProducteId))
                            {
                                estat.Producte = InfosProductes[estat.ProducteId].Nom;
                                estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
                            }
                            else
                            {
                                estat.Producte = estat.ProducteId.ToString();
                                estat.ColorProducte = "orange";
                            }
                        }

                        //Obtenim el nombre de caixes fabricades en el estat actual
                        if (Estats.Count() > 0)
                        {
                            // For a non-zero state, CalcularProductesTotals combines the previous
                            // row's running total with this row's raw counter. The boxes made in
                            // the state are the difference between the two running totals.
                            if (!estat.EstatId.Equals(0))
                            {
                                estat.CaixesTotals = CalcularProductesTotals(Estats.Last().CaixesTotals, estat.CaixesTotals, ref proActiu, ref valor);

                                estat.ProductesFabricatsEstat = estat.CaixesTotals - Estats.Last().CaixesTotals;
                            }
                            else
                            {
                                // A state-0 row keeps the previous running total and makes
                                // nothing. Its raw counter, if positive, is stored in valor with
                                // proActiu set for the next call. For example, a previous total of
                                // 120 and a raw value of 35 give a row showing 120 and 0 made,
                                // with valor = 35.
                                if (estat.CaixesTotals > 0)
                                {
                                    proActiu = true;
                                    valor = estat.CaixesTotals;
                                }

                                estat.ProductesFabricatsEstat = 0;
                                estat.CaixesTotals = Estats.Last().CaixesTotals;
                            }
                        }
                        else
                        {
                            // The first row always starts the running total at 0 and ignores its
                            // raw counter, so totals count from the start of the period.
                            estat.ProductesFabricatsEstat = 0;
                            estat.CaixesTotals = 0;
                        }

                        Estats.Add(estat);
                    }
                }
            }
        }
        /// <summary>
        /// Clamps the states that cross the period boundaries. For example, with the period
        /// starting at 08:00, a first state from 07:50 to 08:05 becomes 08:00–08:05 with a duration
        /// of 5 minutes. Duracio is recomputed so that sums of durations match the trimmed times.
        /// With a single state, both corrections apply to the same object.
        /// </summary>
        private void CorregirEstatsTallats()
        {
            //Si la data d'inici del primer estat es mes baixa que la data d'inici del periode, corregim la data d'inici
            if ((Estats.First().Inici < Inici))
            {
                Estats.First().Inici = Inici;
                Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
            }

            //Si la data final de l'ultim estat es mes elevada que la data final del periode, corregim la data final
            if ((Estats.Last().Final > Final))
            {
                Estats.Last().Final = Final;
                Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
            }
        }

        //Estats frequents
        private void ObtenirEstatsFrequents()
        {
            // The reference span runs from the earliest start to the latest end, after trimming.
            // Gaps between states count in the span, so the percentages can sum to less than 100.
            // For example, 90 minutes of state 4 in a 2-hour span gives 75%.
            TimeSpan EstatsTotals = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);

            var estatsAgrupats = from e in Estats
                                 group e by e.EstatId into Group
                                 select new { a = Group };

            foreach (var estats in estatsAgrupats)
            {
                EstadistiquesEstat Estat = new EstadistiquesEstat
                {
                    Duracio = TimeSpan.FromSeconds(estats.a.Sum(e => e.Duracio.TotalSeconds)),
                    EstatId = estats.a.Key
                };

                if (InfosEstats.ContainsKey(Estat.EstatId))
                {
                    Estat.Estat = InfosEstats[Estat.EstatId].Nom;
                    Estat.Color = InfosEstats[Estat.EstatId].Color;
                }
                else
                {
                    // An id missing from InfosEstats gets an empty name and no colour.
                    Estat.Estat = "";
                }

                Estat.Percentatge = ((double)Estat.Duracio.TotalMilliseconds / EstatsTotals.TotalMilliseconds) * 100;
                Estat.Percentatge = Math.Round(Estat.Percentatge, 2);

                EstatsFrequents.Add(Estat);
            }

            // Only the six largest shares are kept, and the rest are dropped without an aggregate
            // row.
            EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
        }

        //Alarmes
        private void ObtenirAlarmes()
        {
            // Walks the states that carry a non-zero alarm id in start order and merges
            // back-to-back occurrences of the same alarm. For example, alarm 12 from 10:00 to
            // 10:02 followed by alarm 12 from 10:02 to 10:05 becomes one alarm from 10:00 to 10:05
            // lasting 5 minutes.
            IEnumerable<EstatTapador> alarmesFiltrades = Estats.Where(e => e.AlarmaId != 0);

            int AlarmaAnterior = 0;
            foreach (EstatTapador estat in alarmesFiltrades)
            {
                AlarmaTapador alarma = new AlarmaTapador
                {
                    AlarmaId = estat.AlarmaId,
                    Inici = estat.Inici,
                    Duracio = estat.Duracio,
                    Final = estat.Final,
                    ProducteId = estat.ProducteId,
                    Producte = estat.Producte,
                    EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                    Visible = true
                };

                // AlarmaAnterior starts at 0 and only non-zero ids pass the filter, so the first
                // test fails on the first row and Last is never called on an empty list. The time
                // equality keeps separate, non-touching occurrences of the same id apart.
                if (alarma.AlarmaId == AlarmaAnterior && Alarmes.Last().Final == alarma.Inici)
                {
                    Alarmes.Last().Final = alarma.Final;
                    Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarma.Duracio;
                }
                else
                {
                    AlarmaAnterior = alarma.AlarmaId;

                    // Description and component come from the same InfosAlarmes entry; unknown ids
                    // leave both unset.
                    if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                    {
                        alarma.Descripcio = InfosAlarmes[alarma.AlarmaId].Nom;
                    }

                    if (InfosAlarmes.ContainsKey(alarma.AlarmaId))
                    {
                        alarma.Component = InfosAlarmes[alarma.AlarmaId].Component;
                    }

                    Alarmes.Add(alarma);
                }
            }
        }
        /// <summary>
        /// Counts the merged alarms per id and expresses each count as a share of all merged
        /// alarms. For example, 5 occurrences out of 20 give 25%. The local Alarmes list holds one
        /// group, while this.Alarmes is the full list.
        /// </summary>
        private void ObtenirAlarmesFrequents()
        {
            var alarmesAgrupades = from a in Alarmes
                                   group a by a.AlarmaId into Group
                                   select new { a = Group };

            foreach (var alarmes in alarmesAgrupades)
            {
                EstadistiquesAlarma AlarmaFrequent = new EstadistiquesAlarma();
                List<AlarmaTapador> Alarmes = alarmes.a.ToList();

                AlarmaFrequent.AlarmaId = alarmes.a.Key;

                if (InfosAlarmes.ContainsKey(AlarmaFrequent.AlarmaId))
                {
                    AlarmaFrequent.Descripcio = InfosAlarmes[AlarmaFrequent.AlarmaId].Nom;
                }

                AlarmaFrequent.Quantitat = Alarmes.Count();
                AlarmaFrequent.Percentatge = Math.Round((((double)AlarmaFrequent.Quantitat / (double)this.Alarmes.Count()) * 100), 2);

                AlarmesFrequents.Add(AlarmaFrequent);
            }

            // The six largest shares get colours by rank, taking entries 0 to 5 of
            // Constants.LlistaColorsAlarmes.
            if (AlarmesFrequents.Count() > 0)
            {
                AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();
                for (int i = 0; i < AlarmesFrequents.Count(); i++)
                    AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];

                //Afegim l'alarma 'Altres' que agrupa totes les alarmes que no te assignada una alarma principal 
                if (alarmesAgrupades.Count() > 6)
                {
                    // Groups beyond the top six are pooled. For example, with 20 alarms and a top
                    // six totalling 17 (85%), Altres gets 3 and 15%. The grouping query is
                    // deferred, so Count re-runs it over the current Alarmes.
                    EstadistiquesAlarma Altres = new EstadistiquesAlarma
                    {
                        AlarmaId = 0,
                        Descripcio = "*" + Recursos.Idioma.Altres,
                        Estat = "Altres",
                        Color = "red",
                        Quantitat = this.Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                        Percentatge = Math.Round((100 - AlarmesFrequents.Sum(e => e.Percentatge)), 2)
                    };

                    AlarmesFrequents.Add(Altres);
                }
            }

        }

        #endregion

        #region Obtenir info general per la API

        /// <summary>
        /// Ignores this instance's data and builds a fresh machine covering the last 24 hours. When
        /// the newest stored data is older than a day, it returns the default summary with every
        /// flag false and zero counts.
        /// </summary>
        public HomeModel.InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
        {
            // Both the current and the previous interval are set to the same last-day window,
            // written as culture-dependent DateTime strings.
            Tapador Maquina = new Tapador { Nom = nomMaquina, IniciStr = DateTime.Now.AddDays(-1).ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "Tapador", IdMaquina = idMaquina };
            HomeModel.InformacioMaquina24Hores infoMaquina = new HomeModel.InformacioMaquina24Hores
            {
                Nom = Maquina.Nom,
                Cadencia = 0,
                ProductesTotals = 0,
                HoraActualitzacio = "",
                ProducteActual = "",
                Desconegut = false,
                Esperant = false,
                Aturat = false,
                Restablint = false,
                Funcionament = false,
                CanviDeFormat = false,
                Interromput = false,
                Retingut = false,
                Estat = ""
            };

            //Primer comprovo si les dades estan actualitzades
            Maquina.ObtenirIntervalDB();
            // DataMaxima is filled by ObtenirIntervalDB just above and marks the newest stored
            // record.
            DateTime _DataMaxima = Maquina.DataMaxima;

            if (_DataMaxima > DateTime.Now.AddDays(-1))
            {
                // Torn 0 makes the query use the whole 24-hour date interval rather than a shift
                // window.
                Maquina.ObtenirInfoMaquina(0);
                if (Maquina.Estats.Count() > 0)
                {
                    // Replaces the default object. Exactly one flag is true for a last state id
                    // from 0 to 7, and any other id leaves all flags false. Cadencia and the alarm
                    // count are set afterwards because this initializer does not set them.
                    var InfoMaquina = new HomeModel.InformacioMaquina24Hores
                    {
                        Nom = Maquina.Nom,
                        ProductesTotals = Maquina.Estats.Max(e => e.CaixesTotals),
                        HoraActualitzacio = Maquina.Estats.Last().Final.ToString(),
                        ProducteActual = Maquina.Estats.Last().Producte,
                        Desconegut = Maquina.Estats.Last().EstatId == 0 ? true : false,
                        Esperant = Maquina.Estats.Last().EstatId == 1 ? true : false,
                        Aturat = Maquina.Estats.Last().EstatId == 2 ? true : false,
                        Restablint = Maquina.Estats.Last().EstatId == 3 ? true : false,
                        Funcionament = Maquina.Estats.Last().EstatId == 4 ? true : false,
                        CanviDeFormat = Maquina.Estats.Last().EstatId == 5 ? true : false,
                        Interromput = Maquina.Estats.Last().EstatId == 6 ? true : false,
                        Retingut = Maquina.Estats.Last().EstatId == 7 ? true : false,
                        Estat = Maquina.Estats.Last().Estat,
                        UrlAxxon = Maquina.Estats.Last().EnllacVideo
                    };

                    infoMaquina = InfoMaquina;
                }
                else
                {
                    // Without states, the link points at the current time, with no 30-second
                    // offset.
                    infoMaquina.UrlAxxon = Maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
                }

                if (Maquina.Cadencies.Count() > 0)
                {
                    // The cadence is the plain mean of the cadence values, not weighted by their
                    // duration.
                    infoMaquina.Cadencia = Maquina.Cadencies.Average(c => c.Valor);
                }

                if (Maquina.Alarmes.Count() > 0)
                {
                    infoMaquina.NumeroAlarmes = Maquina.Alarmes.Count();
                }
                else
                {
                    infoMaquina.NumeroAlarmes = 0;
                }
            }

            return infoMaquina;
        }

        #endregion

        #region Generar pdf

        /// <summary>
        /// Builds the report into a MemoryStream and passes the bytes to GuardarPDF. The call order
        /// is the page layout. valorY is passed by ref so that each section draws below the
        /// previous one. The document must be open before drawing and closed before ToArray, or the
        /// output is incomplete.
        /// </summary>
        public void GenerarPDF()
        {
            IoT_Web.Controllers.Settings.SettingsController settings = new IoT_Web.Controllers.Settings.SettingsController();
            MemoryStream msPdf = new MemoryStream();

            Document document = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(document, msPdf);

            //Obtenim la duracio pel pdf
            TimeSpan duracio = Final - Inici;
            // The Days part is written out, so hours stay below 24. For example, 26 h 3 min 4 s is
            // written as 1d 2h 3m 4s.
            string dur = duracio.Days + "d " + duracio.Hours + "h " + duracio.Minutes + "m " + duracio.Seconds + "s";

            //Ens instanciem el objecte amb les dades de la maquina
            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (Maquina.EstatMaquina)x),
                Alarmes.ConvertAll(x => (Maquina.Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), dur, DadesGeneriques);

            //Creem una llista de la informacion que s'ha de mostrar en els linecharts
            List<CreadorPDF.Linechart> LlistalinechartsInfo = new List<CreadorPDF.Linechart>();
            // Cadence values are truncated to int for the line chart; the second chart plots each
            // state's running box total.
            LlistalinechartsInfo.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.Valor
                }).ToList()
            });
            LlistalinechartsInfo.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = e.CaixesTotals
                }).ToList()
            });

            document.Open();
            document.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;
            // The cover page comes first, then the index page, then the logo header before the
            // first data page.
            CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), dur, settings.ObtenirFabrica());

            //Creem i afegim l'index al document
            CrearIndex(document, cb, writer);

            CreadorPDF.AddLogoText(document, Inici, Final, dur, cb, writer);

            //Actualitzem el totalMilliseconds
            double total = duracio.TotalMilliseconds;
            //Afegim la graphica de les caixes fabricades
            float valorY = 700;

            // Draws the machine title in black, centred at x 290 and y 730, above the first
            // section that starts at valorY 700.
            cb.SetRGBColorFill(0, 0, 0);

            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            //Agafem la info del periode dividit en 10 localitzacions per graficar-lo.
            List<CreadorPDF.DateTimePair> resultats = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            //Afegim la taula de dades a l'informe
            CreadorPDF.AddDadesTable(document, Inici, Final, ref valorY, cb, dur, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

            // The product bar chart uses ColorProducte as the bar colour, so bars are coloured by
            // product rather than by state.
            CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina
            {
                Inici = e.Inici,
                Duracio = e.Duracio,
                Final = e.Final,
                Color = e.ColorProducte,
                ProducteId = e.ProducteId,
                Estat = e.Estat,
                EstatId = e.EstatId
            }).ToList(), document, Inici, Final, dur, total, ref valorY, resultats, cb, Recursos.Idioma.Producte, writer);

            //Afegim les graphiques de la informacio prescrita
            foreach (CreadorPDF.Linechart linechart in LlistalinechartsInfo)
            {
                // Each line chart shares the same ten time markers and moves valorY down.
                CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, Inici, Final, dur, true, false, false, total, ref valorY, resultats, cb, linechart.TitolGrafica, writer);
            }

            // This overload takes no list and draws the states given to the CreadorPDF
            // constructor.
            CreadorPDF.AddBarchart(document, Inici, Final, dur, total, ref valorY, resultats, cb, Recursos.Idioma.MaquinaEstats, writer);
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new Maquina.EstadistiquesEstat
            {
                Estat = e.Estat,
                EstatId = e.EstatId,
                Duracio = e.Duracio,
                Color = e.Color,
                Percentatge = e.Percentatge
            }).ToList(), document, Inici, Final, dur, ref valorY, cb, Recursos.Idioma.PercentatgeEstats, writer);

            // The run time passed is the total minutes in state 4, truncated: 125.7 minutes
            // becomes 125.
            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, dur, ref valorY, cb, writer, Estats.Max(e => e.CaixesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), 0, true);

            CreadorPDF.AddAlarmeschart(document, Inici, Final, total, ref valorY, resultats, cb, dur, Recursos.Idioma.GraficaAlarmes, writer);
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
            {
                Estat = e.Estat,
                Descripcio = e.Descripcio,
                AlarmaId = e.AlarmaId,
                Color = e.Color,
                Percentatge = e.Percentatge,
                Quantitat = e.Quantitat
            }).ToList(), document, Inici, Final, dur, ref valorY, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref valorY, cb, dur, Recursos.Idioma.LlistatAlarmes, writer);

            // Closing finishes the PDF. MemoryStream.ToArray still returns the bytes even if the
            // writer has closed the stream.
            document.Close();

            byte[] bytes = msPdf.ToArray();
            CreadorPDF.GuardarPDF(bytes, NomTraduit, Inici.ToString(), Final.ToString());
        }
        /// <summary>
        /// Lays out the same pages in the same order as GenerarPDF but returns the bytes instead of
        /// saving them, so a layout change must be made in both.
        /// </summary>
        public byte[] GenerarPDFAPI()
        {
            Controllers.Settings.SettingsController settings = new Controllers.Settings.SettingsController();
            MemoryStream msPdf = new MemoryStream();

            Document document = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(document, msPdf);

            //Obtenim la duracio pel pdf
            TimeSpan duracio = Final - Inici;
            string dur = duracio.Days + "d " + duracio.Hours + "h " + duracio.Minutes + "m " + duracio.Seconds + "s";

            //Ens instanciem el objecte amb les dades de la maquina
            CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (Maquina.EstatMaquina)x),
                Alarmes.ConvertAll(x => (Maquina.Alarma)x), EstatsFrequents, AlarmesFrequents, settings.ObtenirFabrica(), dur, DadesGeneriques);

            //Creem una llista de la informacion que s'ha de mostrar en els linecharts
            List<CreadorPDF.Linechart> LlistalinechartsInfo = new List<CreadorPDF.Linechart>();
            LlistalinechartsInfo.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Cadencia,
                LlistaLinechart = Cadencies.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.Valor
                }).ToList()
            });
            LlistalinechartsInfo.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.CaixesTotals,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = e.CaixesTotals
                }).ToList()
            });

            document.Open();
            document.AddAuthor("Drabetec");

            PdfContentByte cb = writer.DirectContent;
            CreadorPDF.CrearPortadaPDF(document, cb, NomTraduit, Inici.ToString(), Final.ToString(), dur, settings.ObtenirFabrica());

            //Creem i afegim l'index al document
            CrearIndex(document, cb, writer);

            CreadorPDF.AddLogoText(document, Inici, Final, dur, cb, writer);

            //Actualitzem el totalMilliseconds
            double total = duracio.TotalMilliseconds;
            //Afegim la graphica de les caixes fabricades
            float valorY = 700;

            cb.SetRGBColorFill(0, 0, 0);

            cb.SetFontAndSize(BaseFont.CreateFont(), 20);
            cb.BeginText();
            cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
            cb.EndText();

            //Agafem la info del periode dividit en 10 localitzacions per graficar-lo.
            List<CreadorPDF.DateTimePair> resultats = CreadorPDF.GetDateTimePairs(Inici, Final, 10);

            //Afegim la taula de dades a l'informe
            CreadorPDF.AddDadesTable(document, Inici, Final, ref valorY, cb, dur, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);

            CreadorPDF.AddBarchart(Estats.Select(e => new Maquina.EstatMaquina
            {
                Inici = e.Inici,
                Duracio = e.Duracio,
                Final = e.Final,
                Color = e.ColorProducte,
                ProducteId = e.ProducteId,
                Estat = e.Estat,
                EstatId = e.EstatId
            }).ToList(), document, Inici, Final, dur, total, ref valorY, resultats, cb, Recursos.Idioma.Producte, writer);

            //Afegim les graphiques de la informacio prescrita
            foreach (CreadorPDF.Linechart linechart in LlistalinechartsInfo)
            {
                CreadorPDF.AddLinechart(document, linechart.LlistaLinechart, Inici, Final, dur, true, false, false, total, ref valorY, resultats, cb, linechart.TitolGrafica, writer);
            }

            CreadorPDF.AddBarchart(document, Inici, Final, dur, total, ref valorY, resultats, cb, Recursos.Idioma.MaquinaEstats, writer);
            CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new Maquina.EstadistiquesEstat
            {
                Estat = e.Estat,
                EstatId = e.EstatId,
                Duracio = e.Duracio,
                Color = e.Color,
                Percentatge = e.Percentatge
            }).ToList(), document, Inici, Final, dur, ref valorY, cb, Recursos.Idioma.PercentatgeEstats, writer);

            CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, document, Inici, Final, dur, ref valorY, cb, writer, Estats.Max(e => e.CaixesTotals), (int)Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes), 0, true);

            CreadorPDF.AddAlarmeschart(document, Inici, Final, total, ref valorY, resultats, cb, dur, Recursos.Idioma.GraficaAlarmes, writer);
            CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new Maquina.EstadistiquesAlarma
            {
                Estat = e.Estat,
                Descripcio = e.Descripcio,
                AlarmaId = e.AlarmaId,
                Color = e.Color,
                Percentatge = e.Percentatge,
                Quantitat = e.Quantitat
            }).ToList(), document, Inici, Final, dur, ref valorY, cb, Recursos.Idioma.PercentatgeAlarmes, writer);

            CreadorPDF.AddAlarmesTablePnP(document, Inici, Final, ref valorY, cb, dur, Recursos.Idioma.LlistatAlarmes, writer);

            document.Close();

            return msPdf.ToArray();
        }

        /// <summary>
        /// Writes the index page. Eight blank lines push the flowing content below the title, and
        /// the ten entries share y by ref so each one is placed under the previous. The page
        /// numbers 3 to 6 are fixed literals, not derived from where the sections land. NewPage
        /// makes the data sections start on a fresh page.
        /// </summary>
        private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
        {
            CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);

            float y = 645;

            for (int i = 0; i < 8; i++)
            {
                CreadorPDF.AfegirSaltLinia(doc);
            }

            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref y, 3, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref y, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref y, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref y, 4, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref y, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref y, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref y, 5, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref y, 6, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref y, 6, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref y, 6, writer);

            doc.NewPage();
        }
        #endregion

        /// <summary>
        /// Classe per guarda les dades de l'estat d'una màquina.
        /// </summary>
        public class EstatTapador : EstatMaquina
        {
            /// <summary>
            /// After ObtenirLlistaEstatsBD this holds the running total from the start of the
            /// period, not the raw counter read from the row.
            /// </summary>
            public int CaixesTotals { get; set; }
            public int ProducteId_1 { get; set; }
            public int ProducteId_2 { get; set; }

            //Variables modificacio cadencies
            public int CaixesFabricadesEstatActual { get; set; }
        }

        /// <summary>
        /// Classe per guardar les dades de l'alarma d'una màquina, ampliant la informació referent al component de l'alarma.
        /// </summary>
        public class AlarmaTapador : Alarma
        {
            #region Propietats

            /// <summary>
            /// Filled from InfosAlarmes when an alarm is first added and left unchanged when later
            /// occurrences are merged into it.
            /// </summary>
            public string Component { get; set; }

            #endregion
        }
    }
}
