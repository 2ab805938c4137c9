/*
 * Loads a machine's state rows for a time window from an SQL table named after the machine and
 * turns them into per-state, per-alarm and per-store statistics, OEE inputs, JSON for a view and
 * iTextSharp PDF reports. ObtenirInfoMaquina, or ObtenirInfoMaquinaCorreus, must run first: it
 * fills Estats, and the Alarmes, Cadencies, EstatsFrequents, AlarmesFrequents and
 * EstadistiquesUsMagatzems lists are then derived from Estats. The PDF methods only read those
 * lists. Box counters are read as raw column values; the first row of the window becomes the
 * baseline and is stored with zeros, and later rows go through CalcularProductesTotals.
 * ObtenirInformacioUltimes24Hores builds a separate instance over the last day to summarise the
 * latest state for a dashboard panel.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using IoT_Web;
using IoT_Web.Controllers;
using IoT_Web.Controllers.Settings;
using IoT_Web.Maquines;
using static IoT_Web.Models.HomeModel;
using IoT_Web.OEE;
using Newtonsoft.Json;
using Recursos;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

/// <summary>
/// Machine-specific subclass of Maquina. Its lists start empty, are filled by one load call, and
/// are then read by the statistics and PDF methods, so an instance carries the result of a single
/// load.
/// </summary>
public class Formadora : Maquina
{
    /// <summary>
    /// One state row read from the machine table, extended with the store number and the product
    /// and box counter columns.
    /// </summary>
    public class EstatFormadora : EstatMaquina
    {
        #region Propietats
        /// <summary>
        /// Store number from the Magatzem column; stays 0 when the column is NULL.
        /// </summary>
        public int Magatzem { get; set; }
        /// <summary>
        /// The ProducteId_n values are read as Int16 and stay 0 when their column is NULL.
        /// </summary>
        public int ProducteId_1 { get; set; }
        public string Producte_1 { get; set; }
        public int ProducteId_2 { get; set; }
        public string Producte_2 { get; set; }
        public int ProducteId_3 { get; set; }
        public string Producte_3 { get; set; }
        public int ProducteId_4 { get; set; }
        public string Producte_4 { get; set; }
        /// <summary>
        /// After ObtenirLlistaEstatsBD this is 0 on the first row of the window and the
        /// CalcularProductesTotals result on later rows, not the raw column value.
        /// </summary>
        public int CaixesTotals { get; set; }
        /// <summary>
        /// CaixesTotals_1 to CaixesTotals_4 are looked up by reflection through the name
        /// "CaixesTotals_" plus a store index, so renaming them breaks those lookups at run time
        /// rather than at compile time.
        /// </summary>
        public int CaixesTotals_1 { get; set; }
        public int CaixesTotals_2 { get; set; }
        public int CaixesTotals_3 { get; set; }
        public int CaixesTotals_4 { get; set; }
        #endregion

        #region Constructor
        public EstatFormadora() : base()
        {
        }
        #endregion

    }
    /// <summary>
    /// Alarm built from one or more consecutive state rows that share an AlarmaId; adds the store
    /// number and the component text taken from InfosAlarmes.
    /// </summary>
    public class AlarmaFormadora : Alarma
    {
        #region Propietats
        public int Magatzem { get; set; }
        public string Component { get; set; }
        #endregion

        #region Constructor
        public AlarmaFormadora() : base()
        {
        }
        #endregion
    }
    /// <summary>
    /// One slice of the store-usage pie chart: boxes counted in the window for one store and its
    /// share of all stores.
    /// </summary>
    public class EstadistiquesMagatzem
    {
        #region Propietats
        public int Id { get; set; }
        public string Nom { get; set; }
        public int QuantitatCaixes { get; set; }
        /// <summary>
        /// Share from 0 to 100 of the summed box counts of all stores, left unrounded.
        /// </summary>
        public double Percentatge { get; set; }
        /// <summary>
        /// Taken from Constants.LlistaColors at index Id - 1.
        /// </summary>
        public string Color { get; set; }
        #endregion
    }

    #region Propietats
    /// <summary>
    /// Evaluated on every access through sessio, so a for loop that tests i &lt;= NumMagatzems
    /// calls GetMagatzemsMaquina once per iteration.
    /// </summary>
    public int NumMagatzems => sessio.GetMagatzemsMaquina(Nom);
    /// <summary>
    /// Kept in Inici order because both queries end with ORDER BY Inici; First() and Last() are
    /// relied on as the window's earliest and latest rows.
    /// </summary>
    public List<EstatFormadora> Estats { get; set; }
    public List<AlarmaFormadora> Alarmes { get; set; }
    /// <summary>
    /// Holds at most six entries once ObtenirEstatsFrequents has run.
    /// </summary>
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    /// <summary>
    /// Holds up to six alarm ids plus one "Altres" entry when there are more than six distinct ids.
    /// </summary>
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
    public List<EstadistiquesMagatzem> EstadistiquesUsMagatzems { get; set; }
    #endregion

    #region Constructor
    /// <summary>
    /// Every list is created here so the load methods can Add and Count without null checks;
    /// nothing else in this class clears them, so a second load on the same instance appends to the
    /// existing contents.
    /// </summary>
    public Formadora() : base()
    {
        Estats = new List<EstatFormadora>();
        Alarmes = new List<AlarmaFormadora>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
        EstadistiquesUsMagatzems = new List<EstadistiquesMagatzem>();
    }
    #endregion

    #region Metodes 

    #region Generacio d'informacio i estadistiques

    /// <summary>
    /// Metode per obtenir tota la informacio necessaria des de la base de dades per fer les estadistiques, els PDF o els informes
    /// </summary>
    public void ObtenirInfoMaquina(int torn)
    {
        string baseDades = "Formadores"; //Necessari per comprobar el query a executar
        //Informacio generica (Codi, data inici data final, info intervals i info productes)
        ObtenirInformacioGenericaNew(baseDades);
        ObtenirInfoProductes();

        // torn 0 selects the whole window; any other value also filters rows by the shift's time
        // of day.
        string query = CrearQuery(torn);
        ObtenirLlistaEstatsBD(query); //Obtenir la llista d'estats de la maquina i informacio de les alarmes     
        // Every step below uses First(), Last() or Max() on Estats, which throw on an empty
        // sequence; when no rows match, the statistics and the JSON fields are left as they were.
        if (Estats.Count > 0)
        {
            CorregirEstatsTallats(); //El primer i l'ultim estat tenen un final i inici del mateix grafic, escursar si no es aixi
            ObtenirColorProductes();
            // Must run before ObtenirAlarmesFrequents and ObtenirOEE, which both read Alarmes.
            ObtenirAlarmes();
            ObtenirLlistaCadencia(); //Calcular la llista de cadencies per la grafica de puntets                   
            ObtenirEstatsFrequents(); //Estadistica quant a percentatge de cada estat
            ObtenirAlarmesFrequents(); //Estadistica quant a les 5/6 alarmes mes frequents
            // The store statistics use NumMagatzems from the session, unlike the mail variant
            // below, which takes the count as a parameter.
            ObtenirEstadistiquesMagatzem();
            // ConvertAll creates new lists that hold the same element references; the box figure
            // passed is the last row's rebased CaixesTotals.
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x),
                                    EstatsFrequents.ConvertAll(x => x),
                                    Estats.Last().CaixesTotals,
                                    Cadencies.ConvertAll(x => x)
                                    );
            // Runs after the statistics because the OEE inputs read Estats, Alarmes, Inici and
            // Final.
            ObtenirOEE();
            #region Json
            //Convertir a json per enviar a la vista via @Html.Raw();           
            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
            #endregion
        }

    }
    /// <summary>
    /// Same pipeline as ObtenirInfoMaquina, with three differences: it calls
    /// ObtenirInformacioGenerica instead of the "New" variant, it does not call
    /// ObtenirInfoProductes, and the store statistics cover stores 1 to magatzem as given by the
    /// caller.
    /// </summary>
    public void ObtenirInfoMaquinaCorreus(int torn, int magatzem)
    {
        //Informacio generica (Codi, data inici data final, info intervals i info productes)
        ObtenirInformacioGenerica();

        string query = CrearQuery(torn);
        ObtenirLlistaEstatsBD(query); //Obtenir la llista d'estats de la maquina i informacio de les alarmes     
        if (Estats.Count > 0)
        {
            CorregirEstatsTallats(); //El primer i l'ultim estat tenen un final i inici del mateix grafic, escursar si no es aixi
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirLlistaCadencia(); //Calcular la llista de cadencies per la grafica de puntets                   
            ObtenirEstatsFrequents(); //Estadistica quant a percentatge de cada estat
            ObtenirAlarmesFrequents(); //Estadistica quant a les 5/6 alarmes mes frequents
            // magatzem must be from 0 to 4: the loop fetches CaixesTotals_{i} by reflection and
            // only the properties _1 to _4 exist.
            ObtenirEstadistiquesMagatzemCorreu(magatzem);
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x),
                                    EstatsFrequents.ConvertAll(x => x),
                                    Estats.Last().CaixesTotals,
                                    Cadencies.ConvertAll(x => x)
                                    );
            ObtenirOEE();
            #region Json
            //Convertir a json per enviar a la vista via @Html.Raw();           
            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
            #endregion
        }

    }
    /// <summary>
    /// Builds two separate CalculOEE runs over the same Estats, so _calculOEE ends up holding the
    /// internal one while OeeGeneral keeps the first run's Resultats.
    /// </summary>
    public void ObtenirOEE()
    {
        #region Calcul OEE General
        // The general OEE counts as available time the states 3, 4, 5 and 6 (see ObtenirDadesOEE).
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;
        #endregion

        #region Calcul OEE Intern
        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
        #endregion
    }
    /// <summary>
    /// Retorna les dades necesaries per calcular la OEE general de la maquina
    /// </summary>
    /// <returns></returns>
    public DadesCalculOEE ObtenirDadesOEE()
    {
        // Units differ between fields: DuracioTotal and TempsDisponible are in seconds,
        // TempsExecute is in minutes. For a 3600 s window with 2000 s in state 4, 500 s in state
        // 6, 100 s in state 3 and 1000 s in state 1, the result is TempsDisponible 2600 and
        // TempsExecute 33.33.
        DadesCalculOEE dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        // The OrderBy does not change the sum. Only states 3, 4, 5 and 6 add to the available
        // time; any other state id reduces it.
        dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        // Max of the rebased counters, so the first-row baseline is already subtracted;
        // ProductesRebutjats is always 0 here.
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }
    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        // The internal OEE takes the whole window minus the time in state 6: in the 3600 s example
        // with 500 s in state 6 this gives 3100 s, whatever the other states were.
        dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }
    /// <summary>
    /// Assignem a cada estat el color del producte
    /// </summary>
    private void ObtenirColorProductes()
    {
        //Crear la llista de productes
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());
        //Asignem els colors a cada estat
        foreach (var item in Estats)
        {
            // Each ProducteId here, including "-" for rows without a CaixaId, is one of the keys
            // just passed to AssignarColorProducte.
            item.ColorProducte = InfosProductes[item.ProducteId].Color;
        }
    }
    /// <summary>
    /// Metode per crear el query corresponent a la taula de la maquina per obtenir el llistat d'estats que ha realitzat la maquina i la informacio del productes
    /// </summary>
    /// <returns></returns>
    private string CrearQuery(int torn)
    {
        if (torn != 0)
        {
            TimeSpan horaFi;
            // IntervalTorn returns the shift's start time and hands back its end time through
            // horaFi.
            TimeSpan horaInici = sessio.IntervalTorn(torn, out horaFi);

            // The CTE adds [temps], the time of day of each row's Inici, and the outer query keeps
            // rows whose start falls inside the shift. When the shift does not cross midnight the
            // two bounds are joined with AND; otherwise with OR. For 22:00–06:00 a row starting at
            // 23:15 or 02:00 matches and one starting at 12:00 does not. Only the start time is
            // tested, so a row that starts before the shift but runs into it is dropped.
            return "WITH CTE AS " +
                "(SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, Magatzem, CaixaId, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixesTotals_1, CaixesTotals_2, CaixesTotals_3, CaixesTotals_4, cast(Inici as time)[temps] " +
                "FROM " + NomTaula(Nom) + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND" +
                " (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) " +
                "SELECT Inici, Duracio, Final, EstatId, InfoId, AlarmaId, Magatzem, CaixaId, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, CaixesTotals, CaixesTotals_1, CaixesTotals_2, CaixesTotals_3, CaixesTotals_4, cast(Inici as time)[temps] FROM CTE " +
                "WHERE [temps] >= '" + horaInici.ToString() + "' " + (horaInici <= horaFi ? "AND" : "OR") + " [temps] <= '" + horaFi.ToString() + "' ORDER BY Inici";
        }
        else
        {
            // Without a shift, every column is selected and only the overlap test applies; the
            // ORDER BY Inici is what the row loop and the First()/Last() calls depend on.
            return "SELECT * FROM " + NomTaula(Nom) + " WHERE " +
                "(Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND" +
                " (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) ORDER BY Inici";
        }

    }
    /// <summary>
    /// Retorna el nom de la taula delimitat com a identificador SQL
    /// </summary>
    private static string NomTaula(string nom)
    {
        // Wraps the name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]"; a
        // null name gives "[]".
        return "[" + (nom ?? string.Empty).Replace("]", "]]") + "]";
    }
    /// <summary>
    /// Obtenir info dels estats i les alarmes d'una maquina mitjançant el query que en resulta de seleccionar
    /// </summary>
    /// <param name="query"></param>
    private void ObtenirLlistaEstatsBD(string query)
    {
        // One flag and one baseline for the total counter and for each of the four stores; they
        // are set from the first row and passed by ref to CalcularProductesTotals, so their values
        // can carry from one row to the next.
        bool totalAnteriorsDisponibles = false, magatzem1AnteriorsDisponibles = false,
            magatzem2AnteriorsDisponibles = false, magatzem3AnteriorsDisponibles = false,
            magatzem4AnteriorsDisponibles = false;

        int caixesAnteriorsTotals = 0, caixesAnteriorsMagatzem1 = 0, caixesAnteriorsMagatzem2 = 0,
        caixesAnteriorsMagatzem3 = 0, caixesAnteriorsMagatzem4 = 0;

        using (SqlConnection cnn = new SqlConnection(ConexioStr))
        {
            using (SqlCommand cmd = new SqlCommand(query, cnn))
            {
                cnn.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var estat = new EstatFormadora
                    {
                        Inici = (DateTime)reader["Inici"],
                        Duracio = (TimeSpan)reader["Duracio"],
                        Final = (DateTime)reader["Final"],
                        EstatId = Convert.ToInt32((byte)reader["EstatId"]),
                        InfoId = (Int16)reader["InfoId"],
                        Visible = true
                    };
                    // The link points 30 seconds before the state starts, with the date and time
                    // parts separated by semicolons; a state starting at 10:15:40 links to
                    // 10:15:10.
                    estat.EnllacVideo = EnllacAxxonBase + estat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");
                    estat.AlarmaId = (Int16)reader["AlarmaId"];
                    // Unknown state ids keep a null Estat and Color; the same applies to Info for
                    // unknown InfoIds below.
                    if (InfosEstats.ContainsKey(estat.EstatId))
                    {
                        estat.Estat = InfosEstats[estat.EstatId].Nom;
                        estat.Color = InfosEstats[estat.EstatId].Color;
                    }
                    if (InfosDescripcions.ContainsKey(estat.InfoId))
                    {
                        estat.Info = InfosDescripcions[estat.InfoId].Descripcio;
                    }
                    if (reader["Magatzem"] != DBNull.Value)
                    {
                        estat.Magatzem = Convert.ToInt32((byte)reader["Magatzem"]);
                    }
                    // "-" stays the product id when CaixaId is NULL or of a type not handled
                    // below.
                    estat.ProducteId = "-";
                    if (reader["CaixaId"] != DBNull.Value)
                    {
                        #region TipusDades ProducteId
                        string productId = "-";
                        // CaixaId can come back as int, smallint or string, and each one is turned
                        // into the same string key used by InfosProductes.
                        if (reader["CaixaId"] is int)
                        {
                            productId = ((Int32)reader["CaixaId"]).ToString();
                        }
                        else if (reader["CaixaId"] is Int16)
                        {
                            productId = ((Int16)reader["CaixaId"]).ToString();
                        }
                        else if (reader["CaixaId"] is string)
                        {
                            productId = (string)reader["CaixaId"];
                        }
                        #endregion

                        estat.ProducteId = productId;
                        // A known product gets its name and colour; an unknown one shows its id as
                        // the name and gets "orange" until ObtenirColorProductes replaces the
                        // colour.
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
                    if (reader["ProducteId_1"] != DBNull.Value)
                    {
                        estat.ProducteId_1 = (Int16)reader["ProducteId_1"];
                    }
                    if (reader["ProducteId_2"] != DBNull.Value)
                    {
                        estat.ProducteId_2 = (Int16)reader["ProducteId_2"];
                    }
                    if (reader["ProducteId_3"] != DBNull.Value)
                    {
                        estat.ProducteId_3 = (Int16)reader["ProducteId_3"];
                    }
                    if (reader["ProducteId_4"] != DBNull.Value)
                    {
                        estat.ProducteId_4 = (Int16)reader["ProducteId_4"];
                    }
                    // A NULL counter stays 0 and is passed to CalcularProductesTotals or the
                    // baseline logic as 0.
                    if (reader["CaixesTotals"] != DBNull.Value)
                    {
                        estat.CaixesTotals = (Int32)reader["CaixesTotals"];
                    }
                    if (reader["CaixesTotals_1"] != DBNull.Value)
                    {
                        estat.CaixesTotals_1 = (Int32)reader["CaixesTotals_1"];
                    }
                    if (reader["CaixesTotals_2"] != DBNull.Value)
                    {
                        estat.CaixesTotals_2 = (Int32)reader["CaixesTotals_2"];
                    }
                    if (reader["CaixesTotals_3"] != DBNull.Value)
                    {
                        estat.CaixesTotals_3 = (Int32)reader["CaixesTotals_3"];
                    }
                    if (reader["CaixesTotals_3"] != DBNull.Value)
                    {
                        estat.CaixesTotals_3 = (Int32)reader["CaixesTotals_3"];
                    }
                    if (reader["CaixesTotals_4"] != DBNull.Value)
                    {
                        estat.CaixesTotals_4 = (Int32)reader["CaixesTotals_4"];
                    }

                    // Every row after the first is compared with the last row already stored,
                    // which by the ORDER BY is the previous one in time.
                    if (Estats.Count() > 0) //Si ja ha llegit estats de la bd
                    {
                        #region CalculCaixesTotals
                        // Rows with EstatId 0 copy the previous counters unchanged and count no
                        // production. Other rows give CalcularProductesTotals the previous rebased
                        // value, the current raw value and that counter's flag and baseline.
                        if (!estat.EstatId.Equals(0))
                        {
                            estat.CaixesTotals = CalcularProductesTotals(Estats.Last().CaixesTotals, estat.CaixesTotals, ref totalAnteriorsDisponibles, ref caixesAnteriorsTotals);
                            estat.CaixesTotals_1 = CalcularProductesTotals(Estats.Last().CaixesTotals_1, estat.CaixesTotals_1, ref magatzem1AnteriorsDisponibles, ref caixesAnteriorsMagatzem1);
                            estat.CaixesTotals_2 = CalcularProductesTotals(Estats.Last().CaixesTotals_2, estat.CaixesTotals_2, ref magatzem2AnteriorsDisponibles, ref caixesAnteriorsMagatzem2);
                            estat.CaixesTotals_3 = CalcularProductesTotals(Estats.Last().CaixesTotals_3, estat.CaixesTotals_3, ref magatzem3AnteriorsDisponibles, ref caixesAnteriorsMagatzem3);
                            estat.CaixesTotals_4 = CalcularProductesTotals(Estats.Last().CaixesTotals_4, estat.CaixesTotals_4, ref magatzem4AnteriorsDisponibles, ref caixesAnteriorsMagatzem4);
                            // Boxes made during this state: if the previous row holds 120 and this
                            // one 135, the value is 15.
                            estat.ProductesFabricatsEstat = estat.CaixesTotals - Estats.Last().CaixesTotals;
                        }
                        else
                        {
                            estat.ProductesFabricatsEstat = 0;
                            estat.CaixesTotals = Estats.Last().CaixesTotals;
                            estat.CaixesTotals_1 = Estats.Last().CaixesTotals_1;
                            estat.CaixesTotals_2 = Estats.Last().CaixesTotals_2;
                            estat.CaixesTotals_3 = Estats.Last().CaixesTotals_3;
                            estat.CaixesTotals_4 = Estats.Last().CaixesTotals_4;
                        }
                        #endregion
                    }
                    else //Primer estat
                    {
                        #region CalculCaixesTotals
                        // On the first row each positive raw counter becomes the baseline and its
                        // flag is set; for example, a raw total of 5000 is stored as the baseline
                        // and the row itself keeps 0.
                        if (estat.CaixesTotals > 0)
                        {
                            totalAnteriorsDisponibles = true;
                            caixesAnteriorsTotals = estat.CaixesTotals;
                        }
                        if (estat.CaixesTotals_1 > 0)
                        {
                            magatzem1AnteriorsDisponibles = true;
                            caixesAnteriorsMagatzem1 = estat.CaixesTotals_1;
                        }
                        if (estat.CaixesTotals_2 > 0)
                        {
                            magatzem2AnteriorsDisponibles = true;
                            caixesAnteriorsMagatzem2 = estat.CaixesTotals_2;
                        }
                        if (estat.CaixesTotals_3 > 0)
                        {
                            magatzem3AnteriorsDisponibles = true;
                            caixesAnteriorsMagatzem3 = estat.CaixesTotals_3;
                        }
                        if (estat.CaixesTotals_4 > 0)
                        {
                            magatzem4AnteriorsDisponibles = true;
                            caixesAnteriorsMagatzem4 = estat.CaixesTotals_4;
                        }
                        // The first row is stored with zeros so that charts and the
                        // last-minus-first differences start from 0 at the beginning of the
                        // window.
                        estat.ProductesFabricatsEstat = 0;
                        estat.CaixesTotals = 0;
                        estat.CaixesTotals_1 = 0;
                        estat.CaixesTotals_2 = 0;
                        estat.CaixesTotals_3 = 0;
                        estat.CaixesTotals_4 = 0;
                        #endregion
                    }
                    Estats.Add(estat);
                }
            }
        }
    }
    /// <summary>
    /// Mitjançant el datetime Final i el Inici de la maquina es corrigen els temps dels primers registres que no tenen un inici i un final comprés dins el rang de temps.
    /// </summary>
    private void CorregirEstatsTallats()
    {
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
        }
        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }
    /// <summary>
    /// Mitjançant els estats de la maquina creem la llista d'estats frequents que poden donar informacio sobre temps sense funcionar, el temps que ha estat fabricant o els temps de cada estat.
    /// </summary>
    private void ObtenirEstatsFrequents()
    {
        // Percentages are taken over the full window, not over the summed state time, so gaps
        // between rows make them add up to less than 100. A zero-length window gives NaN or
        // infinity rather than an exception.
        TimeSpan duracioRegistre = (Final - Inici);
        // One statistic per distinct EstatId; all row durations of that id are summed in seconds.
        var nouLlistaEstats = Estats.GroupBy(e => e.EstatId);
        foreach (var estatAgrupat in nouLlistaEstats)
        {
            EstadistiquesEstat estat = new EstadistiquesEstat
            {
                Duracio = TimeSpan.FromSeconds(estatAgrupat.Sum(e => e.Duracio.TotalSeconds)),
                EstatId = estatAgrupat.Key
            };

            if (InfosEstats.ContainsKey(estat.EstatId))
            {
                estat.Estat = InfosEstats[estat.EstatId].Nom;
                estat.Color = InfosEstats[estat.EstatId].Color;
            }
            else
            {
                // Unknown state ids get an empty name and no colour.
                estat.Estat = "";
            }
            // 2700 s of one state in a 3600 s window gives 75.0, rounded to two decimals on the
            // next line.
            estat.Percentatge = (estat.Duracio.TotalMilliseconds / duracioRegistre.TotalMilliseconds) * 100;
            estat.Percentatge = Math.Round(estat.Percentatge, 2);
            this.EstatsFrequents.Add(estat);
        }
        // Only the six largest shares are kept, with no remainder entry, unlike alarms.
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }
    /// <summary>
    /// Obtenir l'estadistica de caixes acumulades de tots els magatzems
    /// </summary>
    /// <returns></returns>
    private double ObtenirProductesTotalsMagatzem()
    {
        double result = 0;
        for (int i = 1; i <= NumMagatzems; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";

            // NumMagatzems above 4 makes GetProperty return null for CaixesTotals_5, and the
            // GetValue call then throws NullReferenceException.
            result += ((int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last()) - (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First()));
        }
        return result;
    }
    /// <summary>
    /// Same sum as above, but the store count comes from the caller instead of the session.
    /// </summary>
    private double ObtenirProductesTotalsMagatzemCorreu(int almacen)
    {
        double result = 0;
        for (int i = 1; i <= almacen; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";

            result += ((int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last()) - (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First()));
        }
        return result;
    }
    /// <summary>
    /// Obtenir informacio sobre els percentatges i les diferencies de caixes que ha acumulat cada magatzem.
    /// </summary>
    private void ObtenirEstadistiquesMagatzem()
    {
        double caixesTotalsMagatzems = ObtenirProductesTotalsMagatzem();

        for (int i = 1; i <= NumMagatzems; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";

            var magatzem = new EstadistiquesMagatzem
            {
                QuantitatCaixes = (int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last()) - (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First()),
                Id = i,
                Nom = Recursos.Idioma.Magatzem + $"{i}"
            };
            // The division is done in double because the total is a double: 40 boxes out of 100
            // gives 40.0. With no boxes at all, 0/0 gives NaN.
            magatzem.Percentatge = (magatzem.QuantitatCaixes / caixesTotalsMagatzems) * 100;
            // Constants.LlistaColors needs at least as many entries as there are stores, or this
            // index throws.
            magatzem.Color = Constants.LlistaColors[i - 1];
            EstadistiquesUsMagatzems.Add(magatzem);
        }

    }
    /// <summary>
    /// Mail variant of the store statistics; stores 1 to magatzem are used, with the same 0-to-4
    /// limit as the reflection lookups.
    /// </summary>
    private void ObtenirEstadistiquesMagatzemCorreu(int magatzem)
    {
        double caixesTotalsMagatzems = ObtenirProductesTotalsMagatzemCorreu(magatzem);

        for (int i = 1; i <= magatzem; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";

            var magatzemcaja = new EstadistiquesMagatzem
            {
                QuantitatCaixes = (int)Estats.Last().GetType().GetProperty(magatzemActual).GetValue(Estats.Last()) - (int)Estats.First().GetType().GetProperty(magatzemActual).GetValue(Estats.First()),
                Id = i,
                Nom = Recursos.Idioma.Magatzem + $"{i}"
            };
            magatzemcaja.Percentatge = (magatzemcaja.QuantitatCaixes / caixesTotalsMagatzems) * 100;
            magatzemcaja.Color = Constants.LlistaColors[i - 1];
            EstadistiquesUsMagatzems.Add(magatzemcaja);
        }

    }
    /// <summary>
    /// Llegir la informacio sobre les alarmes i guardar-les a la llista d'alarmes
    /// </summary>
    private void ObtenirAlarmes()
    {
        IEnumerable<EstatFormadora> llistaAlarmes = Estats.Where(e => e.AlarmaId != 0);
        // Starts at 0, and every filtered row has a nonzero id, so the first row always takes the
        // else branch and Alarmes.Last() is never called on an empty list.
        int llavorAlarmaId = 0;
        foreach (var item in llistaAlarmes)
        {
            var alarma = new AlarmaFormadora
            {
                AlarmaId = item.AlarmaId,
                Inici = item.Inici,
                Duracio = item.Duracio,
                Final = item.Final,
                ProducteId = item.ProducteId,
                Producte = item.Producte,
                MagatzemFRM = item.Magatzem,
                Magatzem = item.Magatzem,
                EnllacVideo = EnllacAxxonBase + item.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true
            };
            // Merging needs both the same id and an exact match between the previous Final and
            // this Inici; the seed id changes only when a new alarm is added.
            if (alarma.AlarmaId == llavorAlarmaId && Alarmes.Last().Final == alarma.Inici)
            {
                Alarmes.Last().Final = alarma.Final;
                Alarmes.Last().Duracio = Alarmes.Last().Duracio + alarma.Duracio;
            }
            else
            {
                llavorAlarmaId = alarma.AlarmaId;
                // Description and component are looked up only for a new alarm; merged rows extend
                // an alarm that already has them.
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
    /// Obtenir la llista d'alarmes classificada per numero d'alarma i la quantitat de cada una, per obtenir les alarmes que saltan mes sovint
    /// </summary>
    private void ObtenirAlarmesFrequents()
    {
        var llistaAlarmes = Alarmes.GroupBy(a => a.AlarmaId);
        foreach (var grupAlarmes in llistaAlarmes)
        {
            var LlistaAlarma = grupAlarmes.ToList();
            var Alarma = new EstadistiquesAlarma
            {
                AlarmaId = grupAlarmes.Key
            };
            if (InfosAlarmes.ContainsKey(Alarma.AlarmaId))
            {
                Alarma.Descripcio = InfosAlarmes[Alarma.AlarmaId].Nom;
                // Estat in an alarm statistic holds the component text, not a state name.
                Alarma.Estat = InfosAlarmes[Alarma.AlarmaId].Component;
            }
            Alarma.Quantitat = LlistaAlarma.Count();
            // Casting to double avoids integer division: 3 of 20 alarms gives 15.0.
            Alarma.Percentatge = Math.Round((Alarma.Quantitat / (double)Alarmes.Count()) * 100, 2);
            AlarmesFrequents.Add(Alarma);
        }

        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(x => x.Percentatge).Take(6).ToList();
            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                // Colours come from Constants.LlistaColorsAlarmes in rank order, so that list
                // needs at least six entries.
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }
            // llistaAlarmes is a deferred GroupBy, so Count() re-enumerates Alarmes and gives the
            // number of distinct ids. With 20 alarms over 8 ids and 17 in the top six, "Altres"
            // gets 3 alarms and 100 minus the top six's rounded percentages.
            if (llistaAlarmes.Count() > 6)
            {
                var alarmaEmmagatzemada = new EstadistiquesAlarma
                {
                    AlarmaId = 0,
                    Descripcio = "*" + Recursos.Idioma.Altres,
                    Estat = "Altres",
                    Color = "red",
                    Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat),
                    Percentatge = Math.Round((100 - AlarmesFrequents.Sum(e => e.Percentatge)), 2)
                };
                AlarmesFrequents.Add(alarmaEmmagatzemada);
            }
        }
    }
    /// <summary>
    /// Obtenir el valor del objecte amb la reflexio per poder obtenir el valor dels objectes de la llista d'estats sense saber el nom de l'objecte.
    /// </summary>
    /// <param name="src"></param>
    /// <param name="propName"></param>
    /// <returns></returns>
    private int ObtenirPropietatReflexion(object src, string propName)
    {
        return (int)src.GetType().GetProperty(propName).GetValue(src, null);
    }
    /// <summary>
    /// Generar anàlisi del procés productiu en format PDF
    /// </summary>
    public void GenerarPDF()
    {
        SettingsController settingCon = new SettingsController();
        #region Creacio PDF i estadistiques comunes
        MemoryStream memoryStream = new MemoryStream();
        Document documento = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(documento, memoryStream);
        TimeSpan durada = Final - Inici;
        // Duration label in days, hours, minutes and seconds: 26 h 3 m 4 s becomes "1d 2h 3m 4s".
        string temps = durada.Days.ToString() + "d " + durada.Hours.ToString() + "h " + durada.Minutes.ToString() + "m " + durada.Seconds.ToString() + "s";

        #region Inicialitzar CreadorPDF

        // Stored in the inherited CreadorPDF property; every later Add call goes through this
        // instance, which receives copies of the state and alarm lists.
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settingCon.ObtenirFabrica(), temps, DadesGeneriques);
        #endregion
        #region Init Inicialitzacio dels Linecharts based on Number of Magatzems
        // Chart order is cadence first, then total boxes, then one chart per store; the rendering
        // loop below relies on the cadence chart being first.
        List<CreadorPDF.Linechart> linecharts = new List<CreadorPDF.Linechart>();
        List<int> productesPerMagatzem = new List<int>();
        linecharts.Add(new CreadorPDF.Linechart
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
        linecharts.Add(new CreadorPDF.Linechart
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
        for (int i = 1; i <= NumMagatzems; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";
            // Boxes made by each store in the window, passed to the summary table.
            productesPerMagatzem.Add(ObtenirPropietatReflexion(Estats.Last(), magatzemActual) - ObtenirPropietatReflexion(Estats.First(), magatzemActual));
            linecharts.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Magatzem + " " + i,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.GetType().GetProperty(magatzemActual).GetValue(e)
                }).ToList()
            });
        }
        #endregion 
        #endregion 

        #region Inici Creació del Docuement

        documento.Open();
        documento.AddAuthor("Drabetec");

        // DirectContent draws at absolute page coordinates, above the flowing document content.
        PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(documento, cb, NomTraduit, Inici.ToString(), Final.ToString(), temps, settingCon.ObtenirFabrica());

        // The index gets the same store count used for the store charts, so its page numbers match
        // the pages actually produced.
        CrearIndex(documento, cb, writer, NumMagatzems);

        CreadorPDF.AddLogoText(documento, Inici, Final, temps, cb, writer);

        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

        cb.BeginText();
        // Title centred at x 290, y 730 points, near the top of an A4 page of 595 by 842 points.
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();
        #region General Estadistiques per totes les maquines
        double duradaTotalMilis = durada.TotalMilliseconds;
        // Vertical cursor in points, passed by ref so each Add call places its block below the
        // previous one.
        float posInicialPDF = 700;
        // Computed once and shared by every chart drawn along the time axis.
        var llistaPares = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
        // The extra count is the number of rows in state 5, which ObtenirInformacioUltimes24Hores
        // maps to the CanviDeFormat flag.
        CreadorPDF.AddDadesTableFormadora(documento, Inici, Final, ref posInicialPDF, cb, temps, Recursos.Idioma.LlistaAlarmes, writer, Estats.Last().CaixesTotals, productesPerMagatzem, Estats.Where(e => e.EstatId == 5).Count(), OeeGeneral, OeeIntern); 
        #endregion

        #region Informació Diagrama barres
        //Informacio grafica de barres
        CreadorPDF.AddBarchartFormer(Estats.Select(e => new EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), documento, Inici, Final, temps, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, Recursos.Idioma.Producte, writer);

        #endregion

        #region Informació General
        // Index 0 holds the total box count and indexes 1 to n hold each store's difference; the
        // switch covers stores 1 to 4 only, so higher indexes add nothing.
        List<int> caixesTotalsPerMagatzem = new List<int>();
        caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals);
        for (int i = 1; i <= NumMagatzems; i++)
        {
            switch (i)
            {
                case 1:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_1 - Estats.First().CaixesTotals_1);
                break;
                }
                case 2:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_2 - Estats.First().CaixesTotals_2);
                break;
                }
                case 3:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_3 - Estats.First().CaixesTotals_3);
                break;
                }
                case 4:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_4 - Estats.First().CaixesTotals_4);
                break;
                }
            }
        }
        CreadorPDF.AddPiechart(EstadistiquesUsMagatzems.Select(e => new EstadistiquesMagatzem
        {
            Nom = e.Nom,
            Id = e.Id,
            QuantitatCaixes = e.QuantitatCaixes,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(),
        documento, Inici, Final, temps, ref posInicialPDF, caixesTotalsPerMagatzem, cb, Recursos.Idioma.InformacioGeneral, writer); 
        #endregion

        #region Informacio linecharts i barcharts
        // Only the first chart, cadence, is drawn as a line chart; total boxes and each store are
        // drawn as bar charts.
        bool primer = true;
        foreach (var item in linecharts)
        {
            if (primer)
            {
                CreadorPDF.AddLinechart(documento, item.LlistaLinechart, Inici, Final, temps, true, false, false, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, item.TitolGrafica, writer);
                primer = false;
            }
            else
            {
                CreadorPDF.AddBarChart(documento, item.LlistaLinechart, Inici, Final, temps, true, false, false, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, item.TitolGrafica, writer);
            }
        }

        // Adds one blank block when NumMagatzems is 0, 1 or above 3, two when it is 3 and none
        // when it is 2. NumMagatzems is read from the session again at each test.
        if (NumMagatzems < 2 || NumMagatzems > 3)
        {
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
        }
        if (NumMagatzems == 3)
        {
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
        }
        #endregion
        #region Informacio Gràficas i PieCharts

        // Remaining sections follow the order of the last two index pages: states, state shares
        // and OEE, then the alarm chart, alarm shares and alarm list.
        CreadorPDF.AddBarchart(documento, Inici, Final, temps, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), documento, Inici, Final, temps, ref posInicialPDF, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, documento, Inici, Final, temps, ref posInicialPDF, cb, writer);
        CreadorPDF.AddAlarmeschart(documento, Inici, Final, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, temps, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), documento, Inici, Final, temps, ref posInicialPDF, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        #endregion

        #region Informació tables
        CreadorPDF.AddAlarmesTableFormadora(documento, Inici, Final, ref posInicialPDF, cb, temps, Recursos.Idioma.LlistatAlarmes, writer);
        #endregion

        #region Tancament i guardat del PDF
        // Close finishes the PDF; ToArray still works on a MemoryStream after it has been closed.
        documento.Close();
        byte[] fitxerEnMemoria = memoryStream.ToArray();


        // The file is saved under the translated machine name and the window's start and end.
        CreadorPDF.GuardarPDF(fitxerEnMemoria, NomTraduit, Inici.ToString(), Final.ToString());
        #endregion

        #endregion
    }
    /// <summary>
    /// Same report as GenerarPDF, except that the store count comes from the caller, every chart in
    /// the list is drawn as a line chart, and the bytes are returned instead of saved.
    /// </summary>
    public byte[] GenerarPDFAPI(int magatzems)
    {
        SettingsController settingCon = new SettingsController();
        #region Creacio PDF i estadistiques comunes
        MemoryStream memoryStream = new MemoryStream();
        Document documento = new Document(PageSize.A4);
        PdfWriter writer = PdfWriter.GetInstance(documento, memoryStream);
        TimeSpan durada = Final - Inici;
        string temps = durada.Days.ToString() + "d " + durada.Hours.ToString() + "h " + durada.Minutes.ToString() + "m " + durada.Seconds.ToString() + "s";

        #region Inicialitzar CreadorPDF

        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, settingCon.ObtenirFabrica(), temps, DadesGeneriques);
        #endregion
        #region Init Inicialitzacio dels Linecharts based on Number of Magatzems
        List<CreadorPDF.Linechart> linecharts = new List<CreadorPDF.Linechart>();
        List<int> productesPerMagatzem = new List<int>();
        linecharts.Add(new CreadorPDF.Linechart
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
        linecharts.Add(new CreadorPDF.Linechart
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
        // magatzems must be from 0 to 4; higher values make the reflection lookup of
        // CaixesTotals_{i} fail.
        for (int i = 1; i <= magatzems; i++)
        {
            var magatzemActual = $"CaixesTotals_{i}";
            productesPerMagatzem.Add(ObtenirPropietatReflexion(Estats.Last(), magatzemActual) - ObtenirPropietatReflexion(Estats.First(), magatzemActual));
            linecharts.Add(new CreadorPDF.Linechart
            {
                TitolGrafica = Recursos.Idioma.Magatzem + " " + i,
                LlistaLinechart = Estats.Select(e => new CreadorPDF.DadesLinechart
                {
                    Inici = e.Inici,
                    Final = e.Final,
                    Duracio = e.Duracio,
                    Valor = (int)e.GetType().GetProperty(magatzemActual).GetValue(e)
                }).ToList()
            });
        }
        #endregion 
        #endregion 

        #region Inici Creació del Docuement

        documento.Open();
        documento.AddAuthor("Drabetec");

        PdfContentByte cb = writer.DirectContent;

        CreadorPDF.CrearPortadaPDF(documento, cb, NomTraduit, Inici.ToString(), Final.ToString(), temps, settingCon.ObtenirFabrica());

        CrearIndex(documento, cb, writer, magatzems);

        CreadorPDF.AddLogoText(documento, Inici, Final, temps, cb, writer);

        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);

        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();
        #region General Estadistiques per totes les maquines
        double duradaTotalMilis = durada.TotalMilliseconds;
        float posInicialPDF = 700;
        var llistaPares = CreadorPDF.GetDateTimePairs(Inici, Final, 10);
        CreadorPDF.AddDadesTableFormadora(documento, Inici, Final, ref posInicialPDF, cb, temps, Recursos.Idioma.LlistatAlarmes, writer, Estats.Last().CaixesTotals, productesPerMagatzem, Estats.Where(e => e.EstatId == 5).Count(), OeeGeneral, OeeIntern);
        #endregion

        #region Informació Diagrama barres
        //Informacio grafica de barres
        CreadorPDF.AddBarchartFormer(Estats.Select(e => new EstatMaquina
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), documento, Inici, Final, temps, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, Recursos.Idioma.Producte, writer);

        #endregion

        #region Informació General
        List<int> caixesTotalsPerMagatzem = new List<int>();
        caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals);
        for (int i = 1; i <= magatzems; i++)
        {
            switch (i)
            {
                case 1:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_1 - Estats.First().CaixesTotals_1);
                break;
                }
                case 2:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_2 - Estats.First().CaixesTotals_2);
                break;
                }
                case 3:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_3 - Estats.First().CaixesTotals_3);
                break;
                }
                case 4:
                {
                caixesTotalsPerMagatzem.Add(Estats.Last().CaixesTotals_4 - Estats.First().CaixesTotals_4);
                break;
                }
            }
        }
        CreadorPDF.AddPiechart(EstadistiquesUsMagatzems.Select(e => new EstadistiquesMagatzem
        {
            Nom = e.Nom,
            Id = e.Id,
            QuantitatCaixes = e.QuantitatCaixes,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(),
        documento, Inici, Final, temps, ref posInicialPDF, caixesTotalsPerMagatzem, cb, Recursos.Idioma.InformacioGeneral, writer); 
        #endregion

        #region Informacio linecharts i barcharts
        // Unlike GenerarPDF, total boxes and each store are drawn as line charts too.
        foreach (var item in linecharts)
        {
            CreadorPDF.AddLinechart(documento, item.LlistaLinechart, Inici, Final, temps, true, false, false, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, item.TitolGrafica, writer);
        }

        if (magatzems < 2 || magatzems > 3)
        {
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
        }
        if (magatzems == 3)
        {
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
            CreadorPDF.AddEmptySpace(documento, Inici, Final, temps, ref posInicialPDF, llistaPares, cb, writer);
        }
        #endregion

        #region Informacio Gràficas i PieCharts

        CreadorPDF.AddBarchart(documento, Inici, Final, temps, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, Recursos.Idioma.MaquinaEstats, writer);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), documento, Inici, Final, temps, ref posInicialPDF, cb, Recursos.Idioma.PercentatgeEstats, writer);

        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, documento, Inici, Final, temps, ref posInicialPDF, cb, writer);
        CreadorPDF.AddAlarmeschart(documento, Inici, Final, duradaTotalMilis, ref posInicialPDF, llistaPares, cb, temps, Recursos.Idioma.GraficaAlarmes, writer);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), documento, Inici, Final, temps, ref posInicialPDF, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
        #endregion

        #region Informació tables
        CreadorPDF.AddAlarmesTableFormadora(documento, Inici, Final, ref posInicialPDF, cb, temps, Recursos.Idioma.LlistatAlarmes, writer);
        #endregion

        #region Tancament i guardat del PDF
        documento.Close();
        byte[] fitxerEnMemoria = memoryStream.ToArray();

        // The caller owns the returned bytes; nothing is written to storage here.
        return fitxerEnMemoria;
        #endregion

        #endregion
    }
    /// <summary>
    /// Creacio del index de les graficas del PDF.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="cb"></param>
    /// <param name="writer"></param>
    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer, int magatzems)
    {
        int pag = 3;
        float posicio = 645;
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        // Eight empty lines move the flowing text below the index title before the entries are
        // added.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }
        #region Columnes index
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref posicio, pag, writer);
        pag++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.InformacioGeneral, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref posicio, pag, writer);
        pag++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref posicio, pag, writer);
        for (int i = 1; i <= magatzems; i++)
        {
            // Stores 1 and 2 share the total-boxes page, and a new page starts at store 3 and
            // again at store 5.
            if (i == 3)
            {
                pag++;
            }
            else if (i == 5)
            {
                pag++;
            }
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Magatzem + " " + i, ref posicio, pag, writer);
        }
        pag++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref posicio, pag, writer);
        pag++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref posicio, pag, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref posicio, pag, writer);
        #endregion
        // Ends the index page, so the following content starts on a new page.
        doc.NewPage();
    }

    #endregion
    /// <summary>
    /// Obtenir informacio generica de bd per crear el panell principal que mostra la informacio de totes les maquines.
    /// </summary>
    /// <param name="nomMaquina"></param>
    /// <param name="idMaquina"></param>
    /// <returns></returns>
    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        Formadora maquinaactual = new Formadora()
        {
            Nom = nomMaquina,
            IniciStr = DateTime.Now.AddDays(-1).ToString(),
            FinalStr = DateTime.Now.ToString(),
            IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(),
            FinalAnteriorStr = DateTime.Now.ToString(),
            TipusMaquina = "Formadora",
            IdMaquina = idMaquina

        };

        var maquina = maquinaactual;
        // Default panel: all state flags false, counts 0 and empty texts; this is what is returned
        // when the machine has had no recent data.
        InformacioMaquina24Hores informacio = new InformacioMaquina24Hores
        {
            Nom = maquina.Nom,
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
        #region Obtenir informacio més actualitzada de base de dades
        maquina.ObtenirIntervalDB();
        // DataMaxima is read only after ObtenirIntervalDB.
        DateTime maxData = maquina.DataMaxima;
        // The full load runs only when the newest record falls within the past day.
        if (maxData > DateTime.Now.AddDays(-1)) //Si ha trebaiat les darrere 24h
        {
            // torn 0 loads the whole 24-hour window without a shift filter.
            maquina.ObtenirInfoMaquina(0);
            if (maquina.Estats.Count() > 0)
            {
                // Each flag matches the last row's EstatId from 0 to 7, so at most one is true;
                // ProductesTotals is the highest rebased box counter in the window.
                InformacioMaquina24Hores infoMaquinaFormadora24Hores = new InformacioMaquina24Hores
                {
                    Nom = maquina.Nom,
                    ProductesTotals = maquina.Estats.Max(e => e.CaixesTotals),
                    HoraActualitzacio = maquina.Estats.Last().Final.ToString(),
                    ProducteActual = maquina.Estats.Last().Producte,
                    Desconegut = maquina.Estats.Last().EstatId == 0,
                    Esperant = maquina.Estats.Last().EstatId == 1,
                    Aturat = maquina.Estats.Last().EstatId == 2,
                    Restablint = maquina.Estats.Last().EstatId == 3,
                    Funcionament = maquina.Estats.Last().EstatId == 4,
                    CanviDeFormat = maquina.Estats.Last().EstatId == 5,
                    Interromput = maquina.Estats.Last().EstatId == 6,
                    Retingut = maquina.Estats.Last().EstatId == 7,
                    Estat = maquina.Estats.Last().Estat,
                    UrlAxxon = maquina.Estats.Last().EnllacVideo
                };
                // Replaces the default object; cadence and alarm count are then set on the
                // replacement.
                informacio = infoMaquinaFormadora24Hores;
            }
            else
            {
                // With no rows the video link points at the current time instead of a state start.
                informacio.UrlAxxon = maquina.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }

            #region BLock Cadencia
            if (maquina.Cadencies.Count() > 0)
            {
                // Plain average of the cadence values, with no weighting by interval length.
                informacio.Cadencia = maquina.Cadencies.Average(c => c.Valor);
            }
            else
            {
                informacio.Cadencia = 0;
            }
            #endregion
            #region Block Alarmes
            if (maquina.Alarmes.Count() > 0)
            {
                // Counts alarms after merging, so contiguous rows with the same alarm id count
                // once.
                informacio.NumeroAlarmes = maquina.Alarmes.Count();
            }
            else
            {
                informacio.NumeroAlarmes = 0;
            }
            #endregion
        }
        #endregion
        return informacio;
    }
    #endregion
}
