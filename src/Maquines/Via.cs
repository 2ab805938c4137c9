/*
 * Represents a line built from submachines of type Robot, Entrada, Sortida, Apilador and Girador,
 * and produces its combined PDF report. ObtenirLlistaElements loads each submachine from
 * CFG_SubMaquines through a pair of methods per type. A Filtre passed by reference links these
 * calls, so the interval settled for one submachine seeds the next. GenerarPDF and GenerarPDFAPI
 * then write one A4 document: a cover for the line, then for each submachine either a full section
 * or a cover with a notification when it has no states. CrearIndex writes each section's index
 * page and keeps the running page number.
 */
using IoT_Web;
using IoT_Web.Controllers.Settings;
using IoT_Web.Maquines;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;

public class Via : IoT_Web.Maquines.Maquina
{
    /// <summary>
    /// An immutable interval filter. It holds the current period (inici, final) and a comparison
    /// period (iniciAnterior, finalAnterior) as strings, plus a shift number that defaults to 0.
    /// Each single-row Obtenir method replaces it with a new value after loading a submachine.
    /// </summary>
    public struct Filtre
    {
        public Filtre(string inici, string final, string iniciAnterior, string finalAnterior, int torn = 0)
        {
            this.inici = inici;
            this.final = final;
            this.iniciAnterior = iniciAnterior;
            this.finalAnterior = finalAnterior;
            this.torn = torn;
        }

        public string inici { get; }

        public string final { get; }

        public string iniciAnterior { get; }

        public string finalAnterior { get; }

        public int torn { get; }
    }

    /// <summary>
    /// A machine state that also carries the running pallet total; Sortida's PDF section reads it
    /// for its totals.
    /// </summary>
    public class EstatVia : EstatMaquina
    {
        public int PaletsTotals { get; set; }
    }
    
    public class AlarmesTotals
    {
        public string Nom { get; set; }
        public int NumAlarmesTotals { get; set; }
        public double Percentatge { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// States, alarms and their statistics for the line itself. GenerarPDF feeds these to the first
    /// CreadorPDF and to every fallback cover of an empty section.
    /// </summary>
    public List<Alarma> Alarmes { get; set; }

    public List<EstatVia> Estats { get; set; }

    public List<EstadistiquesEstat> EstatsFrequents { get; set; }

    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }

    public List<AlarmesTotals> LlistaAlarmesTotalsEntrades;

    /// <summary>
    /// Each submachine property holds the last row loaded for its type, or a new empty object when
    /// no row matched.
    /// </summary>
    public Robot Robot { get; set; }

    public Entrada Entrada { get; set; }

    public Sortida Sortida { get; set; }

    public Apilador Apilador { get; set; }

    public Girador Girador { get; set; }

    /// <summary>
    /// Starts every list empty and every submachine as a new object, so Count() and ConvertAll on
    /// them never meet null before ObtenirLlistaElements runs.
    /// </summary>
    public Via()
    {
        Estats = new List<EstatVia>();
        Alarmes = new List<Alarma>();
        EstatsFrequents = new List<EstadistiquesEstat>();
        AlarmesFrequents = new List<EstadistiquesAlarma>();
        Robot = new Robot();
        Entrada = new Entrada();
        Sortida = new Sortida();
        Apilador = new Apilador();
        Girador = new Girador();
    }

    /// <summary>
    /// Loads the translated name and then the five submachines in a fixed order: Robot, Entrada,
    /// Sortida, Apilador, Girador. The via argument supplies the id and name, and the results are
    /// stored on this instance. check is passed unchanged to every loader.
    /// </summary>
    public void ObtenirLlistaElements(Via via, ref Filtre filtre, bool check)
    {
        // The language is the session user's, or else the default UI culture when it is one of the
        // application's languages, or else "ca". The name is read from the column named after that
        // code.
        via.NomTraduit = ObtenirNomTraduitMaquina(via.IdMaquina, IoT_Web.InfoSessio.Sessio.getLanguageCurrentUser());
        Robot = ObtenirRobots(via.IdMaquina, via.Nom, ref filtre, filtre.inici, filtre.final, check);
        // ObtenirInfoMaquina runs with the filter's shift only for a submachine that has states.
        // An empty one, as returned when no row matches, is skipped.
        if(Robot.Estats.Count() > 0)
        {
            Robot.ObtenirInfoMaquina(filtre.torn);
        }
        // filtre.inici and filtre.final are read at the moment of this call, after the robot has
        // rewritten filtre. Once any submachine has stored parsed dates there, every later one
        // receives a non-empty explicit interval and takes the explicit-interval branch of its
        // loader.
        Entrada = ObtenirEntrades(via.IdMaquina, via.Nom, ref filtre, filtre.inici, filtre.final, check);
        if (Entrada.Estats.Count() > 0)
        {
            Entrada.ObtenirInfoMaquina(filtre.torn);
        }
        Sortida = ObtenirSortides(via.IdMaquina, via.Nom, ref filtre, filtre.inici, filtre.final, check);
        if (Sortida.Estats.Count() > 0)
        {
            Sortida.ObtenirInfoMaquina(filtre.torn);
        }
        Apilador = ObtenirApiladors(via.IdMaquina, via.Nom, ref filtre, filtre.inici, filtre.final, check);
        if (Apilador.Estats.Count() > 0)
        {
            Apilador.ObtenirInfoMaquina(filtre.torn);
        }
        Girador = ObtenirGiradors(via.IdMaquina, via.Nom, ref filtre, filtre.inici, filtre.final, check);
        if (Girador.Estats.Count() > 0)
        {
            Girador.ObtenirInfoMaquina(filtre.torn);
        }
    }

    /// <summary>
    /// Builds one Robot from the current CFG_SubMaquines row, reads its stored data range with
    /// ObtenirIntervalDB, and then picks the interval to load. With check, ComprovarInterval runs
    /// and the data is loaded. Without check but with a stored range, an explicit inici/final wins,
    /// and otherwise the last day up to DataMaxima is used. Without check and without a range, the
    /// filter's strings are kept and nothing is loaded.
    /// </summary>
    private static Robot ObtenirRobot(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
    {
        // The robot's name is the first '_' part of the line name plus the row's Nom. For example,
        // "L1_V2" and "R" give "L1_R". A name with no '_' is used whole as the prefix.
        string[] s = nomMaquina.Split('_');
        string origen = s[0].Trim();
        Robot robot = new Robot
        {
            IdMaquina = (int)reader["Id"],
            Nom = origen + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Robot"
        };

        robot.ObtenirIntervalDB();
        // With check, the data is loaded whether or not a stored range was found.
        if (check)
        {
            robot.ComprovarInterval();
            robot.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            // A DataMaxima still equal to DateTime.MinValue is taken to mean no stored range. The
            // object then keeps the filter's strings.
            if (robot.DataMaxima != DateTime.MinValue)
            {
                //Típic. Si arriba algún filtre no serà èl que hi havia, si no, el que calgui
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    robot.FinalStr = final;
                    robot.IniciStr = inici;
                    // In both branches the comparison period becomes the whole stored range,
                    // DataMinima to DataMaxima.
                    robot.IniciAnteriorStr = robot.DataMinima.ToString();
                    robot.FinalAnteriorStr = robot.DataMaxima.ToString();
                    robot.ObtenirInfoMaquina(filtre.torn);
                }
                //o  enviem la última informació
                else
                {
                    robot.FinalStr = robot.DataMaxima.ToString();
                    // The start is set one day before the robot's Final value. If Final is at
                    // 18:00, the start is 18:00 the previous day.
                    robot.IniciStr = robot.Final.AddDays(-1).ToString();
                    robot.IniciAnteriorStr = robot.DataMinima.ToString();
                    robot.FinalAnteriorStr = robot.DataMaxima.ToString();
                    robot.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }

        // Parse and ToString bring all four strings to the current culture's date format before
        // they pass to the next submachine. All four must parse as dates at this point, so when no
        // range was found the incoming filter must already hold dates. The shift number is carried
        // over unchanged.
        filtre = new Filtre(DateTime.Parse(robot.IniciStr).ToString(), DateTime.Parse(robot.FinalStr).ToString(), DateTime.Parse(robot.IniciAnteriorStr).ToString(), DateTime.Parse(robot.FinalAnteriorStr).ToString(), filtre.torn);

        return robot;
    }

    /// <summary>
    /// Reads every CFG_SubMaquines row of this line whose Tipus marks a robot, and builds each one
    /// through ObtenirRobot. Each row replaces the previous result and updates filtre again, so
    /// with several rows the last one wins. With no rows, an empty Robot is returned and filtre is
    /// left untouched. The connection string comes from the session and has to be set.
    /// </summary>
    public static Robot ObtenirRobots(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        Robot robot = new Robot();
        string queryString = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaVia = {0} AND Tipus = 5;", idMaquina);
        using (SqlConnection connection = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    robot = ObtenirRobot(reader, nomMaquina, ref filtre, inici, final, check);
                }
            }
        }
        return robot;
    }

    /// <summary>
    /// Follows the same steps as ObtenirRobot, but builds an Entrada and uses a two-part name
    /// prefix.
    /// </summary>
    private static Entrada ObtenirEntrada(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check)
    {
        string[] s = nomMaquina.Split('_');
        // The prefix keeps the first two '_' parts. For example, "L1_V2_X" and "E" give "L1_V2_E".
        // The line name needs at least one '_', or s[1] throws IndexOutOfRangeException.
        string origen = s[0].Trim() + "_" + s[1].Trim();

        Entrada entrada = new Entrada
        {
            IdMaquina = (int)reader["Id"],
            Nom = origen + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Entrada"
        };

        entrada.ObtenirIntervalDB();
        if (check)
        {
            entrada.ComprovarInterval();
            entrada.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (entrada.DataMaxima != DateTime.MinValue)
            {
                //Típic. Si arriba algún filtre no serà èl que hi havia, si no, el que calgui
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    entrada.FinalStr = final;
                    entrada.IniciStr = inici;
                    entrada.IniciAnteriorStr = entrada.DataMinima.ToString();
                    entrada.FinalAnteriorStr = entrada.DataMaxima.ToString();
                    entrada.ObtenirInfoMaquina(filtre.torn);
                }
                //o  enviem la última informació
                else
                {
                    entrada.FinalStr = entrada.DataMaxima.ToString();
                    // Defaults to the last day up to the stored maximum, the same as the robot
                    // fallback.
                    entrada.IniciStr = entrada.Final.AddDays(-1).ToString();
                    entrada.IniciAnteriorStr = entrada.DataMinima.ToString();
                    entrada.FinalAnteriorStr = entrada.DataMaxima.ToString();
                    entrada.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }

        // This interval becomes the input for Sortida, the next loader called by
        // ObtenirLlistaElements.
        filtre = new Filtre(DateTime.Parse(entrada.IniciStr).ToString(), DateTime.Parse(entrada.FinalStr).ToString(), DateTime.Parse(entrada.IniciAnteriorStr).ToString(), DateTime.Parse(entrada.FinalAnteriorStr).ToString(), filtre.torn);

        return entrada;
    }

    /// <summary>
    /// Works the same way as ObtenirRobots, filtered on the Entrada Tipus: the last matching row
    /// wins, and with no row an empty Entrada comes back.
    /// </summary>
    public static Entrada ObtenirEntrades(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        Entrada entrada = new Entrada();
        string queryString = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaVia = {0} AND Tipus = 3;", idMaquina);
        using (SqlConnection connection = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    entrada = ObtenirEntrada(reader, nomMaquina, ref filtre, inici, final, check);
                }
            }
        }
        return entrada;
    }

    /// <summary>
    /// Builds a Sortida with the two-part prefix. check defaults to false here, but the only caller
    /// passes it explicitly.
    /// </summary>
    private static Sortida ObtenirSortida(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        string[] s = nomMaquina.Split('_');
        string origen = s[0].Trim() + "_" + s[1].Trim();

        Sortida sortida = new Sortida
        {
            IdMaquina = (int)reader["Id"],
            Nom = origen + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Sortida"
        };

        sortida.ObtenirIntervalDB();
        if (check)
        {
            sortida.ComprovarInterval();
            sortida.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (sortida.DataMaxima != DateTime.MinValue)
            {
                //Típic. Si arriba algún filtre no serà èl que hi havia, si no, el que calgui
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    sortida.FinalStr = final;
                    sortida.IniciStr = inici;
                    sortida.IniciAnteriorStr = sortida.DataMinima.ToString();
                    sortida.FinalAnteriorStr = sortida.DataMaxima.ToString();
                    sortida.ObtenirInfoMaquina(filtre.torn);
                }
                //o  enviem la última informació
                else
                {
                    sortida.FinalStr = sortida.DataMaxima.ToString();
                    sortida.IniciStr = sortida.Final.AddDays(-1).ToString();
                    sortida.IniciAnteriorStr = sortida.DataMinima.ToString();
                    sortida.FinalAnteriorStr = sortida.DataMaxima.ToString();
                    sortida.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }

        // Passes the Sortida's interval on to Apilador.
        filtre = new Filtre(DateTime.Parse(sortida.IniciStr).ToString(), DateTime.Parse(sortida.FinalStr).ToString(), DateTime.Parse(sortida.IniciAnteriorStr).ToString(), DateTime.Parse(sortida.FinalAnteriorStr).ToString(), filtre.torn);

        return sortida;
    }

    /// <summary>
    /// Uses the same query-and-keep-last loop, for the Sortida Tipus.
    /// </summary>
    public static Sortida ObtenirSortides(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        Sortida sortida = new Sortida();
        string queryString = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaVia = {0} AND Tipus = 4;", idMaquina);
        using (SqlConnection connection = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    sortida = ObtenirSortida(reader, nomMaquina, ref filtre, inici, final, check);
                }
            }
        }
        return sortida;
    }

    /// <summary>
    /// Builds an Apilador with the same fallbacks and the two-part prefix as ObtenirEntrada.
    /// </summary>
    private static Apilador ObtenirApilador(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        string[] s = nomMaquina.Split('_');
        string origen = s[0].Trim() + "_" + s[1].Trim();

        Apilador apilador = new Apilador
        {
            IdMaquina = (int)reader["Id"],
            Nom = origen + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Apilador"
        };

        apilador.ObtenirIntervalDB();
        if (check)
        {
            apilador.ComprovarInterval();
            apilador.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (apilador.DataMaxima != DateTime.MinValue)
            {
                //Típic. Si arriba algún filtre no serà èl que hi havia, si no, el que calgui
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    apilador.FinalStr = final;
                    apilador.IniciStr = inici;
                    apilador.IniciAnteriorStr = apilador.DataMinima.ToString();
                    apilador.FinalAnteriorStr = apilador.DataMaxima.ToString();
                    apilador.ObtenirInfoMaquina(filtre.torn);
                }
                //o  enviem la última informació
                else
                {
                    apilador.FinalStr = apilador.DataMaxima.ToString();
                    apilador.IniciStr = apilador.Final.AddDays(-1).ToString();
                    apilador.IniciAnteriorStr = apilador.DataMinima.ToString();
                    apilador.FinalAnteriorStr = apilador.DataMaxima.ToString();
                    apilador.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }

        // Passes the Apilador's interval on to Girador, the last submachine to be loaded.
        filtre = new Filtre(DateTime.Parse(apilador.IniciStr).ToString(), DateTime.Parse(apilador.FinalStr).ToString(), DateTime.Parse(apilador.IniciAnteriorStr).ToString(), DateTime.Parse(apilador.FinalAnteriorStr).ToString(), filtre.torn);

        return apilador;
    }

    /// <summary>
    /// Uses the same loop for the Apilador Tipus; an empty Apilador is returned when no row
    /// matches.
    /// </summary>
    public static Apilador ObtenirApiladors(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        Apilador apilador = new Apilador();
        string queryString = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaVia = {0} AND Tipus = 2;", idMaquina);
        using (SqlConnection connection = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    apilador = ObtenirApilador(reader, nomMaquina, ref filtre, inici, final, check);
                }
            }
        }
        return apilador;
    }

    /// <summary>
    /// Builds a Girador with the same fallbacks and the two-part prefix as ObtenirEntrada.
    /// </summary>
    private static Girador ObtenirGirador(SqlDataReader reader, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        string[] s = nomMaquina.Split('_');
        string origen = s[0].Trim() + "_" + s[1].Trim();

        Girador girador = new Girador
        {
            IdMaquina = (int)reader["Id"],
            Nom = origen + "_" + (string)reader["Nom"],
            IniciStr = filtre.inici,
            FinalStr = filtre.final,
            IniciAnteriorStr = filtre.iniciAnterior,
            FinalAnteriorStr = filtre.finalAnterior,
            TipusMaquina = "Girador"
        };

        girador.ObtenirIntervalDB();
        if (check)
        {
            girador.ComprovarInterval();
            girador.ObtenirInfoMaquina(filtre.torn);
        }
        else
        {
            if (girador.DataMaxima != DateTime.MinValue)
            {
                //Típic. Si arriba algún filtre no serà èl que hi havia, si no, el que calgui
                if (!string.IsNullOrEmpty(inici) && !string.IsNullOrEmpty(final))
                {
                    girador.FinalStr = final;
                    girador.IniciStr = inici;
                    girador.IniciAnteriorStr = girador.DataMinima.ToString();
                    girador.FinalAnteriorStr = girador.DataMaxima.ToString();
                    girador.ObtenirInfoMaquina(filtre.torn);
                }
                //o  enviem la última informació
                else
                {
                    girador.FinalStr = girador.DataMaxima.ToString();
                    girador.IniciStr = girador.Final.AddDays(-1).ToString();
                    girador.IniciAnteriorStr = girador.DataMinima.ToString();
                    girador.FinalAnteriorStr = girador.DataMaxima.ToString();
                    girador.ObtenirInfoMaquina(filtre.torn);
                }
            }
        }

        // Girador is loaded last, so this is the filter value the caller of ObtenirLlistaElements
        // ends up with.
        filtre = new Filtre(DateTime.Parse(girador.IniciStr).ToString(), DateTime.Parse(girador.FinalStr).ToString(), DateTime.Parse(girador.IniciAnteriorStr).ToString(), DateTime.Parse(girador.FinalAnteriorStr).ToString(), filtre.torn);

        return girador;
    }

    /// <summary>
    /// Uses the same loop for the Girador Tipus.
    /// </summary>
    public static Girador ObtenirGiradors(int idMaquina, string nomMaquina, ref Filtre filtre, string inici, string final, bool check = false)
    {
        Girador girador = new Girador();
        string queryString = string.Format("SELECT * FROM CFG_SubMaquines WHERE MaquinaVia = {0} AND Tipus = 1005;", idMaquina);
        using (SqlConnection connection = new SqlConnection(IoT_Web.InfoSessio.Sessio.GetConnexio()))
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    girador = ObtenirGirador(reader, nomMaquina, ref filtre, inici, final, check);
                }
            }
        }
        return girador;
    }

    /// <summary>
    /// Reads the translated name from the CFG_SubMaquines column named after the language code;
    /// QuoteIdentifier turns "ca" into [ca]. The id is compared with LIKE against its quoted
    /// digits. The method returns "" when no row matches and the last row's value when several do.
    /// A NULL cell makes the string cast throw InvalidCastException.
    /// </summary>
    private string ObtenirNomTraduitMaquina(int idMaquina, string Language)
    {
        string text = "";
        string language = Language;
        string wsConnexio = IoT_Web.InfoSessio.Sessio.GetConnexio();
        string queryString = string.Format("SELECT {0} FROM CFG_SubMaquines WHERE Id LIKE '{1}'", new SqlCommandBuilder().QuoteIdentifier(language), idMaquina);
        using (SqlConnection connection = new SqlConnection(wsConnexio))
        {
            connection.Open();
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    text = (string)reader[language];
                }
                reader.Close();
            }
        }
        return text;
    }

    //Generar el document PDF de la línia
    public void GenerarPDF(Via via, Entrada entrada, Sortida sortida, Girador girador, Apilador apilador)
    {
        //Variables generals i creadorPDF
        SettingsController s = new SettingsController();
        // Builds the report in memory and, after Close, hands it to GuardarPDF with the line's
        // name and period. Sections appear in this order: line cover, Entrada, Girador, Apilador,
        // Sortida. A null argument skips its section. A section with no states gets only a cover
        // and a notification, and only when it has a translated name.
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, ms);
        // cb is the writer's direct content, drawn on by every section of this one document.
        document.Open();
        document.AddAuthor("Drabetec");
        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        // Turns the total span into text. For example, 1 day and 2:03:04 gives "1d 2h 3m 4s". Days
        // carries the whole days, so Hours stays below 24.
        TimeSpan ts = Final - Inici;
        string tempsTotal = ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s";
        // CreadorPDF is a member that gets replaced before each section. The line's own states,
        // alarms and statistics feed this first instance and the line cover.
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
        // ObtenirFabrica supplies the factory name shown on every cover. The line cover uses the
        // line's own period strings.
        CreadorPDF.CrearPortadaPDF(document, cb, via.NomTraduit, IniciStr, FinalStr, tempsTotal, s.ObtenirFabrica());
        document.NewPage();

        // Page counter for the index entries. CrearIndex returns the updated value, and each empty
        // section with a name adds 2 for its cover and notification page.
        int nPagina = 4;
        //PDF Entrada
        if (entrada != null)
        {
            if (entrada.Estats.Count() > 0)
            {
                TimeSpan ts1 = entrada.Final - entrada.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                // Rebuilt from the Entrada's states, alarms and statistics, so the instance used
                // for this section holds the Entrada's data and not the line's.
                CreadorPDF = new CreadorPDF(entrada.Estats.ConvertAll(x => (EstatMaquina)x), entrada.Alarmes.ConvertAll(x => (Alarma)x), entrada.EstatsFrequents, entrada.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, entrada.DadesGeneriques);
                // Two line series: the cadence readings, cast to int, and the running box total
                // taken from each state.
                List<CreadorPDF.Linechart> listOfAllCharts = new List<CreadorPDF.Linechart>
                {
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.Cadencia,
                        LlistaLinechart = entrada.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList(),
                    },
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.CaixesTotals,
                        LlistaLinechart = entrada.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList(),
                    }                    
                };

                // This cover shows the Entrada's own Inici and Final, unlike the fallback covers,
                // which show the line's period.
                CreadorPDF.CrearPortadaPDF(document, cb, entrada.NomTraduit, entrada.Inici.ToString(), entrada.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // Index for a full production section (no check, no Alarma), drawn on the page
                // after the cover.
                nPagina = CrearIndex(document, cb, writer, nPagina);
                // CrearIndex ends with NewPage, so this header goes on the page after the index.
                CreadorPDF.AddLogoText(document, entrada.Inici, entrada.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                // height is the vertical position shared by reference through the drawing calls
                // below. Each call can move it, so their order sets the layout from the top down.
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                // Section title, centred at x 290, just under the header line at 780.
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, entrada.NomTraduit, 290f, 730, 0);
                cb.EndText();

                // Time intervals over the section period, shared by every time-axis chart in this
                // section.
                var myList = CreadorPDF.GetDateTimePairs(entrada.Inici, entrada.Final, 10);
                // The totals come from the last state's CaixesTotals and from the number of states
                // with EstatId 5. Estats is non-empty in this branch, so Last() always has an
                // item.
                CreadorPDF.AddDadesTable(document, entrada.Inici, entrada.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer, entrada.Estats.Last().CaixesTotals, entrada.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, entrada.OeeGeneral, entrada.OeeIntern, false);
                // The mosaic copies only the listed fields into new EstatMaquina objects and takes
                // ColorProducte as their colour, so the bars are coloured by product.
                CreadorPDF.AddBarchart(entrada.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.Mosaic, writer);
                foreach (CreadorPDF.Linechart chart in listOfAllCharts)
                {
                    // Both series use the same flags and intervals; only the data and the title
                    // change.
                    CreadorPDF.AddLinechart(document, chart.LlistaLinechart, entrada.Inici, entrada.Final, tempsTotalE, true, false, false, TotalMilliseconds, ref height, myList, cb, chart.TitolGrafica, writer);
                }
                // This overload of the state bar chart is given no list, so it draws from what
                // this CreadorPDF was built with.
                CreadorPDF.AddBarchart(document, entrada.Inici, entrada.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.MaquinaEstats, writer);

                // Copies the frequent-state statistics into new objects that carry only these five
                // fields.
                CreadorPDF.AddPiechart(entrada.EstatsFrequents.Select(e => new EstadistiquesEstat
                {
                    Estat = e.Estat,
                    EstatId = e.EstatId,
                    Duracio = e.Duracio,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);
                CreadorPDF.AddAlarmeschart(document, entrada.Inici, entrada.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                // The donut receives new alarm-statistics objects that carry only these six
                // fields.
                CreadorPDF.AddDonutchart(entrada.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, entrada.Inici, entrada.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                // Ends the section so the next one starts on a fresh page.
                document.NewPage();
            }
            else
            {
                // Without a translated name no cover is drawn, the counter is left alone, and only
                // the page break below is requested.
                if(entrada.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    // There is no Entrada data, so the instance is rebuilt from the line's own
                    // data. The cover shows the line's IniciStr and FinalStr, with "-" as the
                    // duration.
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, entrada.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    // The notification is centred at x 290 (40 + 500 / 2) and y 650 (700 - 50).
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth/2), height - 50, 0);
                }   
                document.NewPage();
            }
        }

        //PDF Girador
        if (girador != null)
        {
            // Girador gets an alarms-only section: a cover, an index with Alarma set, the header,
            // then the alarm chart, the donut and the table, with no production charts.
            if (girador.Estats.Count() > 0)
            {
                // Same span text as for the line, but computed from the Girador's own Inici and
                // Final.
                TimeSpan ts1 = girador.Final - girador.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(girador.Estats.ConvertAll(x => (EstatMaquina)x), girador.Alarmes.ConvertAll(x => (Alarma)x), girador.EstatsFrequents, girador.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, girador.DadesGeneriques);
                CreadorPDF.CrearPortadaPDF(document, cb, girador.NomTraduit, girador.Inici.ToString(), girador.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // With Alarma set, the index lists only the three alarm entries, all on page
                // nPagina, and the counter moves on by 3.
                nPagina = CrearIndex(document, cb, writer, nPagina, false, true);
                CreadorPDF.AddLogoText(document, girador.Inici, girador.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, girador.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(girador.Inici, girador.Final, 10);
                // The page goes straight to the alarm chart at height 700, with no mosaic, line or
                // state charts before it.
                CreadorPDF.AddAlarmeschart(document, girador.Inici, girador.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(girador.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, girador.Inici, girador.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, girador.Inici, girador.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                document.NewPage();
            }
            else
            {
                if (girador.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    // Same fallback as for Entrada: the line's data, "-" as duration, and the
                    // notification at (290, 650).
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, girador.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth/2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        //PDF Apilador
        if (apilador != null)
        {
            // Apilador uses the same alarms-only layout and index call as Girador.
            if (apilador.Estats.Count() > 0)
            {
                TimeSpan ts1 = apilador.Final - apilador.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(apilador.Estats.ConvertAll(x => (EstatMaquina)x), apilador.Alarmes.ConvertAll(x => (Alarma)x), apilador.EstatsFrequents, apilador.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, apilador.DadesGeneriques);
                CreadorPDF.CrearPortadaPDF(document, cb, apilador.NomTraduit, apilador.Inici.ToString(), apilador.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                nPagina = CrearIndex(document, cb, writer, nPagina, false, true);
                CreadorPDF.AddLogoText(document, apilador.Inici, apilador.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, apilador.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(apilador.Inici, apilador.Final, 10);
                CreadorPDF.AddAlarmeschart(document, apilador.Inici, apilador.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(apilador.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, apilador.Inici, apilador.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, apilador.Inici, apilador.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);
                document.NewPage();
            }
            else
            {
                if (apilador.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    // Empty Apilador: a fallback cover from the line's data and a notification,
                    // counted as two pages.
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, apilador.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth/2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        //PDF Sortida
        if (sortida != null)
        {
            // Laid out like Entrada, except that the second series is PaletsTotals and the index
            // is built with check set.
            if (sortida.Estats.Count() > 0)
            {
                TimeSpan ts1 = sortida.Final - sortida.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(sortida.Estats.ConvertAll(x => (EstatMaquina)x), sortida.Alarmes.ConvertAll(x => (Alarma)x), sortida.EstatsFrequents, sortida.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, sortida.DadesGeneriques);
                // The second series carries the running pallet total from each EstatVia instead of
                // the box total.
                List<CreadorPDF.Linechart> listOfAllCharts = new List<CreadorPDF.Linechart>
                {
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.Cadencia,
                        LlistaLinechart = sortida.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList(),
                    },
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.PaletsTotals,
                        LlistaLinechart = sortida.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.PaletsTotals }).ToList(),
                    }
                };

                CreadorPDF.CrearPortadaPDF(document, cb, sortida.NomTraduit, sortida.Inici.ToString(), sortida.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // check set and Alarma clear, so the index lists PaletsTotals where Entrada lists
                // CaixesTotals.
                nPagina = CrearIndex(document, cb, writer, nPagina, true, false);
                CreadorPDF.AddLogoText(document, sortida.Inici, sortida.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, sortida.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(sortida.Inici, sortida.Final, 10);
                // The total passed here is the last state's PaletsTotals; the state count again
                // uses EstatId 5.
                CreadorPDF.AddDadesTable(document, sortida.Inici, sortida.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer, sortida.Estats.Last().PaletsTotals, sortida.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, sortida.OeeGeneral, sortida.OeeIntern, false);
                CreadorPDF.AddBarchart(sortida.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.Mosaic, writer);
                foreach (CreadorPDF.Linechart chart in listOfAllCharts)
                {
                    CreadorPDF.AddLinechart(document, chart.LlistaLinechart, sortida.Inici, sortida.Final, tempsTotalE, true, false, false, TotalMilliseconds, ref height, myList, cb, chart.TitolGrafica, writer); ;
                }
                CreadorPDF.AddBarchart(document, sortida.Inici, sortida.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.MaquinaEstats, writer);
                CreadorPDF.AddPiechart(sortida.EstatsFrequents.Select(e => new EstadistiquesEstat
                {
                    Estat = e.Estat,
                    EstatId = e.EstatId,
                    Duracio = e.Duracio,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);
                CreadorPDF.AddAlarmeschart(document, sortida.Inici, sortida.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(sortida.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, sortida.Inici, sortida.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                document.NewPage();
            }
            else
            {
                if (sortida.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, sortida.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth/2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        // Close finishes the PDF inside the stream, and ToArray is read only afterwards, so the
        // bytes form the complete file.
        document.Close();
        byte[] content = ms.ToArray();

        // Saved under the line's NomTraduit and the line's own Inici and Final, not the
        // submachines' periods.
        CreadorPDF.GuardarPDF(content, NomTraduit, Inici.ToString(), Final.ToString());
    }

    //Generar el document PDF de la línia
    public byte[] GenerarPDFAPI(Via via, Entrada entrada, Sortida sortida, Girador girador, Apilador apilador)
    {
        //Variables generals i creadorPDF
        SettingsController s = new SettingsController();
        // Builds the same document as GenerarPDF, step for step. Instead of saving it through
        // GuardarPDF, it returns the bytes to the caller.
        System.IO.MemoryStream ms = new System.IO.MemoryStream();
        var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, ms);
        document.Open();
        document.AddAuthor("Drabetec");
        iTextSharp.text.pdf.PdfContentByte cb = writer.DirectContent;

        // Line span as text. For example, 36 hours gives "1d 12h 0m 0s".
        TimeSpan ts = Final - Inici;
        string tempsTotal = ts.Days + "d " + ts.Hours + "h " + ts.Minutes + "m " + ts.Seconds + "s";
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
        CreadorPDF.CrearPortadaPDF(document, cb, via.NomTraduit, IniciStr, FinalStr, tempsTotal, s.ObtenirFabrica());
        document.NewPage();

        // Index numbering starts at 4, as in GenerarPDF.
        int nPagina = 4;
        //PDF Entrada
        if (entrada != null)
        {
            if (entrada.Estats.Count() > 0)
            {
                TimeSpan ts1 = entrada.Final - entrada.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                // Switches the member CreadorPDF to the Entrada's data before any of its pages are
                // drawn.
                CreadorPDF = new CreadorPDF(entrada.Estats.ConvertAll(x => (EstatMaquina)x), entrada.Alarmes.ConvertAll(x => (Alarma)x), entrada.EstatsFrequents, entrada.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, entrada.DadesGeneriques);
                List<CreadorPDF.Linechart> listOfAllCharts = new List<CreadorPDF.Linechart>
                {
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.Cadencia,
                        LlistaLinechart = entrada.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList(),
                    },
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.CaixesTotals,
                        LlistaLinechart = entrada.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.CaixesTotals }).ToList(),
                    }
                };

                CreadorPDF.CrearPortadaPDF(document, cb, entrada.NomTraduit, entrada.Inici.ToString(), entrada.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // Production index at the current counter. Starting from 4, it returns 10.
                nPagina = CrearIndex(document, cb, writer, nPagina);
                CreadorPDF.AddLogoText(document, entrada.Inici, entrada.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, entrada.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(entrada.Inici, entrada.Final, 10);
                // The totals here are the last box total and the count of states with EstatId 5.
                CreadorPDF.AddDadesTable(document, entrada.Inici, entrada.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer, entrada.Estats.Last().CaixesTotals, entrada.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, entrada.OeeGeneral, entrada.OeeIntern, false);
                CreadorPDF.AddBarchart(entrada.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.Mosaic, writer);
                foreach (CreadorPDF.Linechart chart in listOfAllCharts)
                {
                    CreadorPDF.AddLinechart(document, chart.LlistaLinechart, entrada.Inici, entrada.Final, tempsTotalE, true, false, false, TotalMilliseconds, ref height, myList, cb, chart.TitolGrafica, writer);
                }
                CreadorPDF.AddBarchart(document, entrada.Inici, entrada.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.MaquinaEstats, writer);

                CreadorPDF.AddPiechart(entrada.EstatsFrequents.Select(e => new EstadistiquesEstat
                {
                    Estat = e.Estat,
                    EstatId = e.EstatId,
                    Duracio = e.Duracio,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);
                CreadorPDF.AddAlarmeschart(document, entrada.Inici, entrada.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(entrada.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, entrada.Inici, entrada.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, entrada.Inici, entrada.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                document.NewPage();
            }
            else
            {
                if (entrada.NomTraduit != null)
                {
                    // Counts the fallback cover and its notification page, the only two pages
                    // added in this branch.
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, entrada.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth / 2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        //PDF Girador
        if (girador != null)
        {
            // Girador section, alarm pages only.
            if (girador.Estats.Count() > 0)
            {
                TimeSpan ts1 = girador.Final - girador.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(girador.Estats.ConvertAll(x => (EstatMaquina)x), girador.Alarmes.ConvertAll(x => (Alarma)x), girador.EstatsFrequents, girador.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, girador.DadesGeneriques);
                CreadorPDF.CrearPortadaPDF(document, cb, girador.NomTraduit, girador.Inici.ToString(), girador.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // Starting from 4, this call returns 7, and all three entries point to page 4.
                nPagina = CrearIndex(document, cb, writer, nPagina, false, true);
                CreadorPDF.AddLogoText(document, girador.Inici, girador.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, girador.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(girador.Inici, girador.Final, 10);
                CreadorPDF.AddAlarmeschart(document, girador.Inici, girador.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(girador.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, girador.Inici, girador.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, girador.Inici, girador.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                document.NewPage();
            }
            else
            {
                if (girador.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, girador.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth / 2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        //PDF Apilador
        if (apilador != null)
        {
            // Apilador section, identical in shape to the Girador one.
            if (apilador.Estats.Count() > 0)
            {
                TimeSpan ts1 = apilador.Final - apilador.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(apilador.Estats.ConvertAll(x => (EstatMaquina)x), apilador.Alarmes.ConvertAll(x => (Alarma)x), apilador.EstatsFrequents, apilador.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, apilador.DadesGeneriques);
                CreadorPDF.CrearPortadaPDF(document, cb, apilador.NomTraduit, apilador.Inici.ToString(), apilador.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                nPagina = CrearIndex(document, cb, writer, nPagina, false, true);
                CreadorPDF.AddLogoText(document, apilador.Inici, apilador.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, apilador.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(apilador.Inici, apilador.Final, 10);
                CreadorPDF.AddAlarmeschart(document, apilador.Inici, apilador.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(apilador.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, apilador.Inici, apilador.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, apilador.Inici, apilador.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);
                document.NewPage();
            }
            else
            {
                if (apilador.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, apilador.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth / 2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        //PDF Sortida
        if (sortida != null)
        {
            // Sortida section, with the pallet series and the pallet index entry.
            if (sortida.Estats.Count() > 0)
            {
                TimeSpan ts1 = sortida.Final - sortida.Inici;
                string tempsTotalE = ts1.Days + "d " + ts1.Hours + "h " + ts1.Minutes + "m " + ts1.Seconds + "s";
                CreadorPDF = new CreadorPDF(sortida.Estats.ConvertAll(x => (EstatMaquina)x), sortida.Alarmes.ConvertAll(x => (Alarma)x), sortida.EstatsFrequents, sortida.AlarmesFrequents, s.ObtenirFabrica(), tempsTotalE, sortida.DadesGeneriques);
                List<CreadorPDF.Linechart> listOfAllCharts = new List<CreadorPDF.Linechart>
                {
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.Cadencia,
                        LlistaLinechart = sortida.Cadencies.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = (int)e.Valor }).ToList(),
                    },
                    new CreadorPDF.Linechart
                    {
                        TitolGrafica = Recursos.Idioma.PaletsTotals,
                        LlistaLinechart = sortida.Estats.Select(e => new CreadorPDF.DadesLinechart { Inici = e.Inici, Final = e.Final, Duracio = e.Duracio, Valor = e.PaletsTotals }).ToList(),
                    }
                };

                CreadorPDF.CrearPortadaPDF(document, cb, sortida.NomTraduit, sortida.Inici.ToString(), sortida.Final.ToString(), tempsTotalE, s.ObtenirFabrica());
                // check set: the index lists PaletsTotals.
                nPagina = CrearIndex(document, cb, writer, nPagina, true, false);
                CreadorPDF.AddLogoText(document, sortida.Inici, sortida.Final, tempsTotalE, cb, writer);

                double TotalMilliseconds = ts1.TotalMilliseconds;
                float height = 700;

                cb.SetRGBColorFill(0, 0, 0);
                cb.SetFontAndSize(iTextSharp.text.pdf.BaseFont.CreateFont(), 20);

                cb.BeginText();
                cb.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, sortida.NomTraduit, 290f, 730, 0);
                cb.EndText();

                var myList = CreadorPDF.GetDateTimePairs(sortida.Inici, sortida.Final, 10);
                // The running pallet total of the last state is the figure shown.
                CreadorPDF.AddDadesTable(document, sortida.Inici, sortida.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer, sortida.Estats.Last().PaletsTotals, sortida.Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, sortida.OeeGeneral, sortida.OeeIntern, false);
                CreadorPDF.AddBarchart(sortida.Estats.Select(e => new EstatMaquina { Inici = e.Inici, Duracio = e.Duracio, Final = e.Final, Color = e.ColorProducte, ProducteId = e.ProducteId, Estat = e.Estat, EstatId = e.EstatId }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.Mosaic, writer);
                foreach (CreadorPDF.Linechart chart in listOfAllCharts)
                {
                    CreadorPDF.AddLinechart(document, chart.LlistaLinechart, sortida.Inici, sortida.Final, tempsTotalE, true, false, false, TotalMilliseconds, ref height, myList, cb, chart.TitolGrafica, writer); ;
                }
                CreadorPDF.AddBarchart(document, sortida.Inici, sortida.Final, tempsTotalE, TotalMilliseconds, ref height, myList, cb, Recursos.Idioma.MaquinaEstats, writer);
                CreadorPDF.AddPiechart(sortida.EstatsFrequents.Select(e => new EstadistiquesEstat
                {
                    Estat = e.Estat,
                    EstatId = e.EstatId,
                    Duracio = e.Duracio,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeEstats, writer);
                CreadorPDF.AddAlarmeschart(document, sortida.Inici, sortida.Final, TotalMilliseconds, ref height, myList, cb, tempsTotalE, Recursos.Idioma.GraficaAlarmes, writer);
                CreadorPDF.AddDonutchart(sortida.AlarmesFrequents.Select(e => new EstadistiquesAlarma
                {
                    Estat = e.Estat,
                    Descripcio = e.Descripcio,
                    AlarmaId = e.AlarmaId,
                    Color = e.Color,
                    Percentatge = e.Percentatge,
                    Quantitat = e.Quantitat,
                }).ToList(), document, sortida.Inici, sortida.Final, tempsTotalE, ref height, cb, Recursos.Idioma.PercentatgeAlarmes, writer);
                CreadorPDF.AddAlarmesTable(document, sortida.Inici, sortida.Final, ref height, cb, tempsTotalE, Recursos.Idioma.LlistatAlarmes, writer);

                document.NewPage();
            }
            else
            {
                if (sortida.NomTraduit != null)
                {
                    nPagina += 2;
                    double startX = 40;
                    int rectWidth = 500;
                    float height = 700;
                    // Fallback for a Sortida with no states but with a name: the line's data and a
                    // "-" duration.
                    CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => (Alarma)x), EstatsFrequents, AlarmesFrequents, s.ObtenirFabrica(), tempsTotal, DadesGeneriques);
                    CreadorPDF.CrearPortadaPDF(document, cb, sortida.NomTraduit, IniciStr, FinalStr, "-", s.ObtenirFabrica());
                    CreadorPDF.AfegirNotificacio(cb, Convert.ToInt32(startX + rectWidth / 2), height - 50, 0);
                }
                document.NewPage();
            }
        }

        document.Close();
        // Read after Close, so the array holds the finished PDF.
        return ms.ToArray();
    }

    /// <summary>
    /// Draws an index page at the current position and returns the page counter for the next
    /// section. With Alarma set, only the three alarm entries are listed, all on page nPagina.
    /// Otherwise nine production entries are spread over four consecutive pages, and check chooses
    /// PaletsTotals over CaixesTotals.
    /// </summary>
    private int CrearIndex(iTextSharp.text.Document doc, iTextSharp.text.pdf.PdfContentByte cb, iTextSharp.text.pdf.PdfWriter writer, int nPagina, bool check = false, bool Alarma = false)
    {
        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        float height = 645;
        // Adds eight line breaks to the document before the entries, which are drawn from height
        // 645 downward, with height moved by reference.
        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }

        if(!Alarma)
        {
            // Trace from 4: ResumProduccio on 4; Mosaic, Cadencia and the totals entry on 5;
            // MaquinaEstats, PercentatgeEstats and GraficaAlarmes on 6; PercentatgeAlarmes and
            // LlistatAlarmes on 7.
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref height, nPagina, writer); nPagina++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Mosaic, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref height, nPagina, writer);
            if (check == false)
            {
                CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref height, nPagina, writer);
            }
            else
            {
                CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PaletsTotals, ref height, nPagina, writer);
            }
            nPagina++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref height, nPagina, writer); nPagina++;
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref height, nPagina, writer);
        }
        else
        {
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref height, nPagina, writer);
            CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref height, nPagina, writer);
        }

        // The index keeps its own page; the section header is drawn on the next one.
        doc.NewPage();
        // Skips three more numbers, so the production trace returns 10 and the alarm-only one
        // returns 7.
        nPagina = nPagina + 3;

        return nPagina;
    }
}
