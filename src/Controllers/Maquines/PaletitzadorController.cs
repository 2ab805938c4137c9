/*
 * Gathers, for one Paletitzador parent machine, the lists of its vies, robots, entrades, sortides,
 * apiladors and giradors, plus the alarm, stop and product totals built from them. It then renders
 * them in a full view or partial, or hands them to a PDF builder. A Paletitzador.Filtre value
 * carries the current and previous windows and the torn. It is passed by ref to each fetch, so a
 * fetch can change the window that later fetches read. Private helpers read display names and ids
 * from CFG_Maquines and CFG_SubMaquines on the session's connection.
 */
using Plotly.NET;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IoT_Web.InfoSessio;
using IoT_Web.Models.Maquines;
using IoT_Web;

public class PaletitzadorController : Controller
{
    // GET: /Paletitzador/
    public ActionResult PaletitzadorParentBaseView(string nomMaquina, int idMaquina)
    {
        //Hem d'obtenir el nom de la màquina traduit a l'idioma de l'usuari loguejat.
        string nomPare = ObtenirNomTraduitMaquina(1, nomMaquina, Sessio.getLanguageCurrentUser());

        //Comprovem si tenim les cookies plenes.
        HttpCookie cookieIni = Request.Cookies["inici"];
        HttpCookie cookieFin = Request.Cookies["final"];
        // With both cookies set, only the current window comes from them; the previous window is
        // fixed to the last 24 hours, whereas the single-machine base views copy the cookie
        // window.
        if ((cookieIni != null && !String.IsNullOrEmpty(cookieIni.Value)) && (cookieFin != null && !String.IsNullOrEmpty(cookieFin.Value)))
        {
            string inici = cookieIni.Value;
            string final = cookieFin.Value;
            string iniciAnt = DateTime.Now.AddDays(-1).ToString();
            string finalAnt = DateTime.Now.ToString();
            // The first load uses torn 0; the partial passes the caller's torn instead.
            Paletitzador.Filtre filtre = new Paletitzador.Filtre(inici, final, iniciAnt, finalAnt, 0);
            // Each fetch reads filtre.inici and filtre.final just before its own call, after any
            // change the previous ref call made, so the order of these fetches decides which
            // window each list gets. The last argument is false on this page and true in the
            // partial and PDF actions.
            List<Via> vies = Paletitzador.ObtenirVies(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            List<Robot> robots = Paletitzador.ObtenirRobots(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            List<Entrada> entrades = Paletitzador.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            List<Sortida> sortides = Paletitzador.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            List<Apilador> apiladors = Paletitzador.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            List<Girador> giradors = Paletitzador.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, false);
            // Every total takes the first robot, so at least one robot is needed: First() throws
            // InvalidOperationException on an empty list.
            List<Paletitzador.AlarmesTotals> alarmesTotals = Paletitzador.ObtenirProductesTotals(robots.First(), sortides);
            List<Paletitzador.AlarmesTotals> alarmesTotalsTotals = Paletitzador.ObtenirAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);
            List<Paletitzador.ParadesTotals> paradesTotalsTotals = Paletitzador.ObtenirParadesFrequentsTotals(sortides, robots.First());
            List<Paletitzador.AlarmesTotals> alarmesProductesTotalsTotals = Paletitzador.ObtenirProductesAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);
            // The windows are read back from filtre rather than the local strings, so any change
            // the fetches made reaches the view. The constructor takes the alarm, stop and
            // product-alarm totals, then the product totals that were computed first.
            return View("~/Views/Maquines/PaletitzadorParentBaseView.cshtml", new IoT_Web.Models.Maquines.PaletitzadorParentModel(idMaquina, nomMaquina, nomPare, filtre.inici, filtre.iniciAnterior, filtre.final, filtre.finalAnterior,
                vies, robots, entrades, sortides, apiladors, giradors, alarmesTotalsTotals, paradesTotalsTotals, alarmesProductesTotalsTotals, alarmesTotals));
        }

        // This is the fallback when either cookie is missing: 06:00 today to now, with the last 24
        // hours as the previous window. The steps below repeat the cookie branch on this filter.
        string iniciAct = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0).ToString();
        string finalAct = DateTime.Now.ToString();
        string iniciAnterior = DateTime.Now.AddDays(-1).ToString();
        string finalAnterior = DateTime.Now.ToString();
        Paletitzador.Filtre filtroInicial = new Paletitzador.Filtre(iniciAct, finalAct, iniciAnterior, finalAnterior, 0);
        List<Via> viesInit = Paletitzador.ObtenirVies(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Robot> robotsInit = Paletitzador.ObtenirRobots(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Entrada> entradesInit = Paletitzador.ObtenirEntrades(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Sortida> sortidesInit = Paletitzador.ObtenirSortides(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Apilador> apiladorsInit = Paletitzador.ObtenirApiladors(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Girador> giradorsInit = Paletitzador.ObtenirGiradors(idMaquina, nomMaquina, ref filtroInicial, filtroInicial.inici, filtroInicial.final, false);
        List<Paletitzador.AlarmesTotals> alarmesTotalsInit = Paletitzador.ObtenirProductesTotals(robotsInit.First(), sortidesInit);
        List<Paletitzador.AlarmesTotals> alarmesTotalsTotalsInit = Paletitzador.ObtenirAlarmesTotals(robotsInit.First(), entradesInit, sortidesInit, apiladorsInit, giradorsInit);
        List<Paletitzador.ParadesTotals> paradesTotalsTotalsInit = Paletitzador.ObtenirParadesFrequentsTotals(sortidesInit, robotsInit.First());
        List<Paletitzador.AlarmesTotals> alarmesProductesTotalsTotalsInit = Paletitzador.ObtenirProductesAlarmesTotals(robotsInit.First(), entradesInit, sortidesInit, apiladorsInit, giradorsInit);
        return View("~/Views/Maquines/PaletitzadorParentBaseView.cshtml", new IoT_Web.Models.Maquines.PaletitzadorParentModel(idMaquina, nomMaquina, nomPare, filtroInicial.inici, filtroInicial.iniciAnterior, filtroInicial.final,
                filtroInicial.finalAnterior, viesInit, robotsInit, entradesInit, sortidesInit, apiladorsInit, giradorsInit, alarmesTotalsTotalsInit, paradesTotalsTotalsInit, alarmesProductesTotalsTotalsInit, alarmesTotalsInit));
    }

    public ActionResult PaletitzadorParentPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
    {
        // Here the filter carries the chosen torn and the caller's previous window, and every
        // fetch gets true as its last argument.
        Paletitzador.Filtre filtre = new Paletitzador.Filtre(inici, final, iniciAnt, finalAnt, torn);

        // Type 1 is used for the parent lookup, and the name is read from the column named after
        // the current user's language.
        string nomPare = ObtenirNomTraduitMaquina(1, nomMaquina, Sessio.getLanguageCurrentUser());
        // The vies list only feeds the model; none of the totals below use it.
        List<Via> vies = Paletitzador.ObtenirVies(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Robot> robots = Paletitzador.ObtenirRobots(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Entrada> entrades = Paletitzador.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Sortida> sortides = Paletitzador.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Apilador> apiladors = Paletitzador.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Girador> giradors = Paletitzador.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Paletitzador.AlarmesTotals> alarmesTotals = Paletitzador.ObtenirProductesTotals(robots.First(), sortides);
        List<Paletitzador.AlarmesTotals> alarmesTotalsTotals = Paletitzador.ObtenirAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);
        List<Paletitzador.ParadesTotals> paradesTotalsTotals = Paletitzador.ObtenirParadesFrequentsTotals(sortides, robots.First());
        List<Paletitzador.AlarmesTotals> alarmesProductesTotalsTotals = Paletitzador.ObtenirProductesAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);

        return PartialView("~/Views/Maquines/_PaletitzadorParentPartial.cshtml", new IoT_Web.Models.Maquines.PaletitzadorParentModel(idMaquina, nomMaquina, nomPare, filtre.inici, filtre.iniciAnterior, filtre.final, filtre.finalAnterior,
                vies, robots, entrades, sortides, apiladors, giradors, alarmesTotalsTotals, paradesTotalsTotals, alarmesProductesTotalsTotals, alarmesTotals));
    }

    public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
    {
        //Inicialitzem els filtres.
        Paletitzador.Filtre filtre = new Paletitzador.Filtre(inici, final, inici, final, torn);

        //Declarem el maquinari com a nou.
        Paletitzador paletitzadorPare = new Paletitzador();
        // The filter above sets the current and previous windows both to inici..final, so the PDF
        // has no separate comparison period. This object holds only identity, windows and the
        // translated name; the sub-unit lists come from the static fetches.
        paletitzadorPare.IdMaquina = idMaquina;
        paletitzadorPare.Nom = nomMaquina;
        paletitzadorPare.IniciStr = inici;
        paletitzadorPare.FinalStr = final;
        paletitzadorPare.IniciAnteriorStr = inici;
        paletitzadorPare.FinalAnteriorStr = final;
        paletitzadorPare.TipusMaquina = "Paletitzador";
        paletitzadorPare.NomTraduit = ObtenirNomTraduitMaquina(1, nomMaquina, Sessio.getLanguageCurrentUser());

        //Obtenim les llistes de les maquines de l'intern del parental.
        List<Robot> robots = Paletitzador.ObtenirRobots(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Entrada> entrades = Paletitzador.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Sortida> sortides = Paletitzador.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Apilador> apiladors = Paletitzador.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Girador> giradors = Paletitzador.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        // Vies are not fetched for the PDF. The totals again need at least one robot, because
        // First() throws on an empty list.
        List<Paletitzador.AlarmesTotals> alarmesTotals = Paletitzador.ObtenirProductesTotals(robots.First(), sortides);
        List<Paletitzador.AlarmesTotals> alarmesTotalsTotals = Paletitzador.ObtenirAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);
        List<Paletitzador.ParadesTotals> paradesTotalsTotals = Paletitzador.ObtenirParadesFrequentsTotals(sortides, robots.First());
        // GenerarPDFParent below takes giradors before apiladors, the reverse of the fetch order,
        // and the totals in the same order as the view model.
        List<Paletitzador.AlarmesTotals> alarmesProductesTotalsTotals = Paletitzador.ObtenirProductesAlarmesTotals(robots.First(), entrades, sortides, apiladors, giradors);

        //Generem el PDF.
        paletitzadorPare.GenerarPDFParent(robots, entrades, sortides, giradors, apiladors, alarmesTotalsTotals, paradesTotalsTotals, alarmesProductesTotalsTotals, alarmesTotals);

        // The PDF is produced by GenerarPDFParent; the action itself answers with an empty result.
        return new EmptyResult();
    }

    public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina)
    {
        //Inicialitzem els filtres.
        Paletitzador.Filtre filtre = new Paletitzador.Filtre(inici, final, inici, final, torn);

        //Declarem el maquinari com a nou.
        Paletitzador paletitzadorPare = new Paletitzador();
        // The setup matches GenerarPDF: both windows equal inici..final, and the translated name
        // uses the session's language.
        paletitzadorPare.IdMaquina = idMaquina;
        paletitzadorPare.Nom = nomMaquina;
        paletitzadorPare.IniciStr = inici;
        paletitzadorPare.FinalStr = final;
        paletitzadorPare.IniciAnteriorStr = inici;
        paletitzadorPare.FinalAnteriorStr = final;
        paletitzadorPare.TipusMaquina = "Paletitzador";
        paletitzadorPare.NomTraduit = ObtenirNomTraduitMaquina(1, nomMaquina, Sessio.getLanguageCurrentUser());

        //Obtenim les llistes de les maquines de l'intern del parental.
        List<Robot> robots = Paletitzador.ObtenirRobots(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Entrada> entrades = Paletitzador.ObtenirEntrades(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Sortida> sortides = Paletitzador.ObtenirSortides(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Apilador> apiladors = Paletitzador.ObtenirApiladors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);
        List<Girador> giradors = Paletitzador.ObtenirGiradors(idMaquina, nomMaquina, ref filtre, filtre.inici, filtre.final, true);

        // Only the five sub-unit lists are passed; no totals are computed on this path, and the
        // bytes from GenerarPDFAPI are returned as they are.
        return paletitzadorPare.GenerarPDFAPI(robots, entrades, sortides, giradors, apiladors);
    }
    

    //Mètode per obtenir el nom penjat del que es mostrarà d'una màquina.
    private string ObtenirNomTraduitMaquina(int tipus, string nom, string Language)
    {
        // Returns the value from the column named by Language. It stays empty when no row matches
        // and takes the last row read when several do.
        string result = "";
        string LanguageUsuari = Language;
        string connessio = Sessio.GetConnexio();
        // The language is a column name, so it cannot be a parameter. It is wrapped in brackets
        // with each ']' doubled, so the text stays one identifier. A null Language throws
        // NullReferenceException here.
        string sqlCommand = String.Format("SELECT [{0}] FROM CFG_Maquines WHERE Nom LIKE @nom AND Tipus LIKE @tipus", LanguageUsuari.Replace("]", "]]"));

        using (SqlConnection connection = new SqlConnection(connessio))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                // Name and type are bound as parameters. Under LIKE, '%' and '_' inside nom act as
                // wildcards, and a null name becomes an empty string that matches only an empty
                // Nom.
                command.Parameters.AddWithValue("@nom", nom ?? String.Empty);
                command.Parameters.AddWithValue("@tipus", tipus.ToString());
                SqlDataReader executa = command.ExecuteReader();
                while (executa.Read())
                {
                    // The reader is indexed with the unescaped language, which is the column name
                    // the query returns. A NULL value throws InvalidCastException, since DBNull
                    // cannot be cast to string.
                    result = (string)executa[LanguageUsuari];
                }
                executa.Close();
            }
        }
        return result;
    }

    //Mètode per obtenir el nom penjat del que es mostrarà d'una submaquina.
    private string ObtenirNomTraduitSubMaquina(int maquinaPare, int tipus, string nom, string Language)
    {
        string result = "";
        string LanguageUsuari = Language;
        string connessio = Sessio.GetConnexio();
        // This is the same lookup on CFG_SubMaquines, narrowed by the parent id. The id is an int,
        // so it is formatted into the text rather than bound.
        string sqlCommand = String.Format("SELECT [{0}] FROM CFG_SubMaquines WHERE Nom LIKE @nom AND Tipus LIKE @tipus AND MaquinaPare Like {1}",
                                        LanguageUsuari.Replace("]", "]]"), maquinaPare);

        using (SqlConnection connection = new SqlConnection(connessio))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                command.Parameters.AddWithValue("@nom", nom ?? String.Empty);
                command.Parameters.AddWithValue("@tipus", tipus.ToString());
                SqlDataReader executa = command.ExecuteReader();
                while (executa.Read())
                {
                    // The last matching row wins; the result stays empty when none match.
                    result = (string)executa[LanguageUsuari];
                }
                executa.Close();
            }
        }
        return result;
    }

    //Mètode que obté el Nom de la seccio entradavia dependen de L'Id de la màquina pare.
    private string ObtenirEntradavia(int maquinaPare)
    {
        string connessio = Sessio.GetConnexio();
        string result = "";
        // Matches rows whose MaquinaVia is the given id and whose Tipus is 3, and returns the Nom
        // of the last row read, or an empty string when there is none.
        string sqlCommand = String.Format("SELECT Nom FROM CFG_SubMaquines WHERE MaquinaVia Like {0} AND Tipus = 3", maquinaPare);

        using (SqlConnection connection = new SqlConnection(connessio))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                SqlDataReader executa = command.ExecuteReader();
                while (executa.Read())
                {
                    result = (string)executa["Nom"];
                }
                executa.Close();
            }
        }
        return result;
    }

    //Mètode que obté el Id de la seccio entradavia dependen de L'Id de la màquina pare.
    private int ObtenirIdEntradavia(int maquinaPare)
    {
        string connessio = Sessio.GetConnexio();
        int result = 0;
        // Uses the same filter as ObtenirEntradavia but returns Id. A result of 0 means no row
        // matched, and the cast needs a non-null int column.
        string sqlCommand = String.Format("SELECT Id FROM CFG_SubMaquines WHERE MaquinaVia Like {0} AND Tipus = 3", maquinaPare);

        using (SqlConnection connection = new SqlConnection(connessio))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand(sqlCommand, connection))
            {
                SqlDataReader executa = command.ExecuteReader();
                while (executa.Read())
                {
                    result = (int)executa["Id"];
                }
                executa.Close();
            }
        }
        return result;
    }
}
