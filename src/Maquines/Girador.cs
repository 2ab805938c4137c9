using IoT_Web;
using IoT_Web.Controllers.Settings;
using IoT_Web.Maquines;
using IoT_Web.OEE;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using static IoT_Web.CreadorPDF;
using static IoT_Web.Maquines.Maquina;
using static IoT_Web.Models.HomeModel;

public class Girador : IoT_Web.Maquines.Maquina
{

    #region Parametres

    public List<EstatGirador> Estats { get; set; }
    public List<Alarma> Alarmes { get; set; }
    public List<EstadistiquesEstat> EstatsFrequents { get; set; }
    public List<EstadistiquesAlarma> AlarmesFrequents { get; set; }
    public List<EstadistiquesProducte> ProductesAlarmaFrequents { get; set; }
    public List<Producte> Productes { get; set; }

    public class EstatGirador : EstatMaquina
    {
        public int CaixesTotals { get; set; }
    }
    #endregion

    public Girador()
    {
        this.Estats = new List<EstatGirador>();
        this.Alarmes = new List<Alarma>();
        this.Productes = new List<Producte>();
        this.EstatsFrequents = new List<EstadistiquesEstat>();
        this.AlarmesFrequents = new List<EstadistiquesAlarma>();
        this.ProductesAlarmaFrequents = new List<EstadistiquesProducte>();
    }

    #region Maquines
    public void ObtenirInfoMaquina(int torn)
    {
        string tipusMaquina = "Giradors";

        ObtenirInformacioGenericaNew(tipusMaquina);
        ObtenirLlistaEstatsBD(CrearQuery(torn));
        if (Estats.Count > 0)
        {
            CorregirEstatsTallats();
            ObtenirColorProductes();
            ObtenirAlarmes();
            ObtenirProductes();
            ObtenirLlistaCadencia();
            ObtenirEstatsFrequents();
            ObtenirAlarmesFrequents();
            ObtenirProductesAlarmaFrequents();

            //Valors generals de la màquina
            CalcularDadesGenerals(Estats.ConvertAll(x => (EstatMaquina)x), EstatsFrequents.ConvertAll(x => x), Estats.Last().CaixesTotals, Cadencies.ConvertAll(x => x));
            ObtenirOEE();

            //Ajustem al format que necessita la gràfica
            EstatsJson = JsonConvert.SerializeObject(Estats);
            AlarmesJson = JsonConvert.SerializeObject(Alarmes);
            CadenciesJson = JsonConvert.SerializeObject(Cadencies);
        }
    }

    public void ObtenirOEE()
    {
        _calculOEE = new CalculOEE(ObtenirDadesOEE());
        _calculOEE.CalcularOEE();
        OeeGeneral = _calculOEE.Resultats;

        _calculOEE = new CalculOEE(ObtenirDadesOEEIntern());
        _calculOEE.CalcularOEEIntern();
        OeeIntern = _calculOEE.Resultats;
    }

    public DadesCalculOEE ObtenirDadesOEE()
    {
        DadesCalculOEE dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        dades.TempsDisponible = Estats.Where(e => e.EstatId == 4 || e.EstatId == 5 || e.EstatId == 6 || e.EstatId == 3).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }

    public DadesCalculOEE ObtenirDadesOEEIntern()
    {
        DadesCalculOEE dades = new DadesCalculOEE();

        dades.DuracioTotal = (Final - Inici).TotalSeconds;
        dades.TempsDisponible = dades.DuracioTotal - Estats.Where(e => e.EstatId == 6).OrderBy(e => e.Inici).Sum(e => e.Duracio.TotalSeconds);
        dades.TempsExecute = Estats.Where(e => e.EstatId == 4).Sum(e => e.Duracio.TotalMinutes);
        dades.NAlarmes = Alarmes.Count();
        dades.ProductesTotals = Estats.Max(e => e.CaixesTotals);
        dades.ProductesRebutjats = 0;
        dades.CapaitatProductiva = CapacitatProductiva;

        return dades;
    }

    private void ObtenirColorProductes()
    {
        //Assignem un color a cada nou producte
        AssignarColorProducte(Estats.GroupBy(e => e.ProducteId).Select(g => g.Key).ToList());

        // Assignem un color a cada estat segons el nou producte
        foreach (var estat in Estats)
        {
            estat.ColorProducte = InfosProductes[estat.ProducteId].Color;
        }
    }

    private string CrearQuery(int torn)
    {
        // Dependrà del torn que ens passen per paràmetre, farem una query diferent
        if (torn != 0)
        {
            TimeSpan inici, final;
            
            //Obtenim les dades del torn que s'ha seleccionat
            inici = sessio.IntervalTorn(torn, out final);

            //Crear la consulta
            string query = "WITH CTE AS (SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM " + NomTaulaSql() + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss") + "', 120))) SELECT Duracio, Inici, Final, EstatId, InfoId, Cadencia, Magatzem, AlarmaId, EnllacVideo, ProducteId, CaixesTotals, ProducteId_1, ProducteId_2, ProducteId_3, ProducteId_4, cast(Inici as time)[temps] FROM CTE WHERE [temps] >= '" + inici.ToString() + "' " + (inici <= final ? "AND" : "OR") + " [temps] <= '" + final.ToString() + "' ORDER BY Inici";

            return query;
        }
        else
        {
            string query = "SELECT * FROM " + NomTaulaSql()
            + " WHERE (Inici >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss")
            + "', 120) OR Final >= Convert(datetime, '" + Inici.ToString("yyyy-MM-dd HH:mm:ss")
            + "', 120)) AND (Inici <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss")
            + "', 120) OR Final <= Convert(datetime, '" + Final.ToString("yyyy-MM-dd HH:mm:ss")
            + "', 120)) ORDER BY Inici";

            return query;
        }
    }

    private string NomTaulaSql()
    {
        return "[" + Nom.Replace("]", "]]") + "]";
    }

    private void ObtenirLlistaEstatsBD(string query)
    {
        var connectionString = this.ConexioStr;
        bool potSerCurt = false;
        int minCurt = 0;
        int minTempsAlarma = 20;

        using (SqlConnection connexio = new SqlConnection(connectionString))
        using (SqlCommand comanda = new SqlCommand(query, connexio))
        {
            connexio.Open();

            SqlDataReader reader = comanda.ExecuteReader(); //una consulta o query que fa una busqueda a la bbdd i retorna diferents coses
            while (reader.Read()) //llegeix les diferents dades retornades per la consulta a la bbdd
            {
                EstatGirador nouestat = new EstatGirador
                {
                    Inici = (DateTime)reader["Inici"],
                    Duracio = (TimeSpan)reader["Duracio"],
                    Final = (DateTime)reader["Final"],
                    ProducteId = reader["ProducteId"] is DBNull ? "-" : reader["ProducteId"].ToString(),

                    Visible = true
                };

                try
                {
                    nouestat.EstatId = Convert.ToInt32((byte)reader["EstatId"]);
                    nouestat.InfoId = (short)reader["InfoId"];
                    nouestat.AlarmaId = (short)reader["AlarmaId"];
                    nouestat.CaixesTotals = (int)reader["CaixesTotals"];
                }
                catch (Exception ex)
                {
                    nouestat.EstatId = 0;
                    nouestat.InfoId = 0;
                    nouestat.AlarmaId = 0;
                    nouestat.CaixesTotals = 0;
                }

                nouestat.EnllacVideo = EnllacAxxonBase + nouestat.Inici.AddSeconds(-30).ToString("yyyy;MM;dd;HH;mm;ss");

                // Assignem el nom i el color a cada estat segons el ID
                if (InfosEstats.ContainsKey(nouestat.EstatId))
                {
                    nouestat.Estat = InfosEstats[nouestat.EstatId].Nom;
                    nouestat.Color = InfosEstats[nouestat.EstatId].Color;
                }

                // Assignem el nom i el color a cada alarma segons el ID
                if (InfosAlarmes.ContainsKey(nouestat.AlarmaId))
                {
                    nouestat.InfoAlarma = InfosAlarmes[nouestat.AlarmaId].Nom;
                    if (nouestat.InfoAlarma.Length > minTempsAlarma)
                    {
                        nouestat.InfoAlarma = nouestat.InfoAlarma.Substring(0, minTempsAlarma);
                    }
                    nouestat.Alarma = InfosAlarmes[nouestat.AlarmaId].Id.ToString();
                    nouestat.ColorAlarma = "red";
                }
                else
                {
                    nouestat.InfoAlarma = Recursos.Idioma.Altres;
                    nouestat.Alarma = nouestat.AlarmaId.ToString();
                    nouestat.ColorAlarma = "red";
                }

                // Assignem la descripció a cada estat segons el ID
                if (InfosDescripcions.ContainsKey(nouestat.InfoId))
                {
                    nouestat.Info = InfosDescripcions[nouestat.InfoId].Descripcio;
                }
                if (InfosProductes.ContainsKey(nouestat.ProducteId))
                {
                    nouestat.Producte = InfosProductes[nouestat.ProducteId].Nom;
                    nouestat.ColorProducte = InfosProductes[nouestat.ProducteId].Color;
                }
                else
                {
                    nouestat.Producte = nouestat.ProducteId;
                    nouestat.ColorProducte = "orange";
                }

                // Afegim el nou estat
                Estats.Add(nouestat);

            }
        }
    }

    private void CorregirEstatsTallats()
    {
        //Si la fecha del primer estat es inferior a la establerta, corregim l'estat per a que comenci a la data inicial
        if (Estats.First().Inici < Inici)
        {
            Estats.First().Inici = Inici;
            Estats.First().Duracio = Estats.First().Final - Estats.First().Inici;
        }
        //Si la fecha del últim estat es superior a la establerta, corregim l'estat per a que finalitzi a la data final
        if (Estats.Last().Final > Final)
        {
            Estats.Last().Final = Final;
            Estats.Last().Duracio = Estats.Last().Final - Estats.Last().Inici;
        }
    }

    private void ObtenirEstatsFrequents()
    {
        //Obtenim la durada del torn
        TimeSpan duracioTorn = Estats.Max(e => e.Final) - Estats.Min(e => e.Inici);

        //Creem una consulta per a agrupar la llista d'estats amb el seu id
        var EstatsAgruparGrups = Estats.GroupBy(e => e.EstatId);

        //Agafem cada grup d'estats
        foreach (var estats in EstatsAgruparGrups)
        {
            EstadistiquesEstat Estat = new EstadistiquesEstat();
            Estat.Duracio = TimeSpan.FromSeconds(estats.Sum(e => e.Duracio.TotalSeconds));
            Estat.EstatId = estats.Key;

            //Obtenim i assignem el nom de l'estat a partir del seu ID
            if (InfosEstats.ContainsKey(Estat.EstatId))
            {
                Estat.Estat = InfosEstats[Estat.EstatId].Nom;
                Estat.Color = InfosEstats[Estat.EstatId].Color;
            }
            else
            {
                Estat.Estat = "";
            }

            //Calculem el % de la duració de l'estat que representa en el torn
            Estat.Percentatge = (double)Estat.Duracio.TotalMilliseconds / (double)duracioTorn.TotalMilliseconds * 100;
            Estat.Percentatge = Math.Round(Estat.Percentatge, 2);

            //Afegim l'estat freqüent
            EstatsFrequents.Add(Estat);
        }
        //Ordenem i filtrem els que representen menys
        EstatsFrequents = EstatsFrequents.OrderByDescending(e => e.Percentatge).Take(6).ToList();
    }

    private void ObtenirProductes()
    {
        string[] espaiNomMaquina = Nom.Split('_');
        string NomMaquina = espaiNomMaquina[1].Trim();
        string NomMaquina2 = espaiNomMaquina[2].Trim();

        var estatsAmbProducte = Estats.Where(a => a.ProducteId != "-").ToList();

        string idProducteAnteriorAux = "-";
        int paletAnterior = 0;

        string idProducteAnteriorDest = "-";
        int paletAnteriorDest = 0;


        for (var i = 0; i < estatsAmbProducte.Count(); i++)
        {
            Producte Prod = new Producte();
            Prod.NomMaquina = NomMaquina;
            Prod.NomMaquina2 = NomMaquina2;

            Prod.ProducteId = estatsAmbProducte[i].ProducteId;
            Prod.Inici = estatsAmbProducte[i].Inici;
            Prod.Duracio = estatsAmbProducte[i].Duracio;
            Prod.Final = estatsAmbProducte[i].Final;

            Prod.PaletsTotals = estatsAmbProducte[i].CaixesTotals;

            if (Prod.ProducteId == idProducteAnteriorAux && Productes.Last().Final == Prod.Inici)
            {
                Productes.Last().Final = Prod.Final;
                Productes.Last().PaletsTotals = Prod.PaletsTotals - paletAnterior;
                Productes.Last().Duracio += Prod.Duracio;
                idProducteAnteriorDest = Prod.ProducteId;
                paletAnteriorDest = Prod.PaletsTotals;
            }
            else
            {
                if (idProducteAnteriorDest == idProducteAnteriorAux && Productes.Count() > 0)
                {
                    Productes.Last().PaletsTotals = Prod.PaletsTotals - paletAnterior;
                }
                idProducteAnteriorAux = Prod.ProducteId;
                paletAnterior = Prod.PaletsTotals;
                Productes.Add(Prod);
            }

        }
    }

    private void ObtenirAlarmes()
    {
        var alarmesCodificat = Estats.Where(a => a.AlarmaId != 0);

        int alarmaIdAnterior = 0;

        foreach (var alarma in alarmesCodificat)
        {
            Alarma al = new Alarma
            {
                AlarmaId = alarma.AlarmaId,
                Inici = alarma.Inici,
                Duracio = alarma.Duracio,
                Final = alarma.Final,
                EnllacVideo = EnllacAxxonBase + alarma.Inici.AddSeconds(-10).ToString("yyyy;MM;dd;HH;mm;ss"),
                Visible = true,

                ProducteId = alarma.ProducteId,
                Producte = alarma.Producte,
            };

            //La alarma actual és la mateixa que l'anterior i les dues actuen de forma contigua en el temps? 
            if (al.AlarmaId == alarmaIdAnterior && Alarmes.Last().Final == al.Inici)
            {
                //Unifiquem les alarmes en una sola sumant els seus temps (això crea la duració més llarga)
                Alarmes.Last().Final = al.Final;
                Alarmes.Last().Duracio += al.Duracio;
            }
            else
            {
                alarmaIdAnterior = al.AlarmaId;

                //Obtenim la descripció de l'alarma segons el ID i l'afegim a l'object
                if (InfosAlarmes.ContainsKey(al.AlarmaId))
                {
                    al.Descripcio = InfosAlarmes[al.AlarmaId].Nom;
                }

                Alarmes.Add(al);
            }
        }
    }

    private void ObtenirProductesAlarmaFrequents()
    {
        //Agrupem les alrmes pel seu ID
        var EstatsFrequents = Alarmes.Where(a => a.AlarmaId != 0).GroupBy(a => a.ProducteId);

        //Per a cada grup d'alarmes amb ID diferents...
        foreach (var gr in EstatsFrequents)
        {
            //Convertim el conjunt d'alarmes a una llista
            List<Alarma> alarmes;
            alarmes = gr.ToList<Alarma>();

            //Creem una nova estadística d'alarma i li assignem l'ID que conté l'agrupació
            EstadistiquesProducte alar = new EstadistiquesProducte();
            alar.ProducteId = gr.Key;

            //Obtenim i assignem el nom del producte a partir de la seva ID
            if (InfosProductes.ContainsKey(alar.ProducteId))
            {
                alar.Descripcio = InfosProductes[alar.ProducteId].Nom;
                alar.Quantitat = InfosProductes[alar.ProducteId].Quantitat;
            }


            //Sumem la durada es totes les alrmes amb ID igual
            TimeSpan temps = TimeSpan.Zero;
            foreach (var al in alarmes)
            {
                temps += al.Duracio;
            }

            //Afegem el temps total de les alarmes, calculem el seu percentatge en relació al torn i afegim la seva quantitat
            alar.maquina = Nom;
            alar.Duracio = temps;
            alar.Quantitat = alarmes.Count();
            alar.Percentatge = Math.Round((double)alar.Quantitat / (double)Alarmes.Count() * 100, 2);


            //Resultat final
            ProductesAlarmaFrequents.Add(alar);
        }
    }

    private void ObtenirAlarmesFrequents()
    {

        //Agrupem les alrmes pel seu ID
        var EstatsFrequents = Alarmes.GroupBy(a => a.AlarmaId);

        //Per a cada grup d'alarmes amb ID diferents...
        foreach (var gr in EstatsFrequents)
        {
            //Convertim el conjunt d'alarmes a una llista
            List<Alarma> alarmes;
            alarmes = gr.ToList<Alarma>();

            //Creem una nova estadística d'alarma i li assignem l'ID que conté l'agrupació
            EstadistiquesAlarma alar = new EstadistiquesAlarma();
            alar.AlarmaId = gr.Key;

            //Obtenim i assignem el nom de l'estat a partir del seu ID (Component i descripció)
            if (InfosAlarmes.ContainsKey(alar.AlarmaId))
            {
                alar.Descripcio = (InfosAlarmes[alar.AlarmaId].Nom);
                alar.Estat = (InfosAlarmes[alar.AlarmaId].Component);
            }

            //Afegim la quantitat de les alarmes i calculem el seu percentatge
            alar.Quantitat = alarmes.Count();
            alar.Percentatge = Math.Round((double)alar.Quantitat / (double)Alarmes.Count() * 100, 2);

            //Resultat final
            AlarmesFrequents.Add(alar);
        }

        //Ordenem i filtrem els 6 primers (parem per 6 colors diferents)
        if (AlarmesFrequents.Count() > 0)
        {
            AlarmesFrequents = AlarmesFrequents.OrderByDescending(a => a.Percentatge).Take(6).ToList();

            for (int i = 0; i < AlarmesFrequents.Count(); i++)
            {
                AlarmesFrequents[i].Color = Constants.LlistaColorsAlarmes[i];
            }

            //SI HI HA MÉS D'SETAT DIFERENTS A MET CONTEMPLEM LA POSSIBILITAT D'AFEGIR L'ESTAT "ALTRES" COM A EXTRA I AGRUPAR LA REST JUTN AMB AQUEST
            if (EstatsFrequents.Count() > 6)
            {
                EstadistiquesAlarma estatEXTRA = new EstadistiquesAlarma();
                estatEXTRA.AlarmaId = 0;
                estatEXTRA.Descripcio = "*" + Recursos.Idioma.Altres;
                estatEXTRA.Estat = "Altres";

                estatEXTRA.Color = "red";

                estatEXTRA.Quantitat = Alarmes.Count() - AlarmesFrequents.Sum(e => e.Quantitat);
                estatEXTRA.Percentatge = Math.Round(100.00 - AlarmesFrequents.Sum(e => e.Percentatge), 2);

                AlarmesFrequents.Add(estatEXTRA);
            }
        }

    }

    #endregion

    #region PDFs

    /// <summary>
    /// Crea el PDF per l'API
    /// </summary>
    /// <returns></returns>
    public byte[] GenerarPDFAPI()
    {
        SettingsController settingsController = new SettingsController();
        //Creem el document
        MemoryStream ms = new MemoryStream(); // Es el temporal
        Document doc = new Document(iTextSharp.text.PageSize.A4); //Format del pdf
        PdfWriter pw = PdfWriter.GetInstance(doc, ms);

        //Calculem la duració i la formatem en un strin amb els diferents valors (dies, hores, min, seg)
        TimeSpan duracio = Final - Inici;
        string printDuracio = (duracio).Days.ToString() + "d " + (duracio).Hours.ToString() + "h " + (duracio).Minutes.ToString() + "m " + (duracio).Seconds.ToString() + "s";

        //Creem la classe auxiliar que genera els PDFs de les màquines
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => x),
                                    EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(),
                                    printDuracio, DadesGeneriques);

        //Creem una llista amb totes els gràfics Lineal que necessitarà la màquina
        List<Linechart> LlistaGraphsLinechart = new List<Linechart>();
        LlistaGraphsLinechart.Add(new Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia, //Texte que es mostrarà a la introducció del gràfic
            LlistaLinechart = Cadencies.Select(e => new DadesLinechart() //Dades que es mostraran al gràfic (en format llista). Canviem el nom per el nom del format correcte que necessita la classe
            {
                Inici = e.Inici,   //Data inici del valor del gràfic
                Final = e.Final,   //Data final del valor del gràfic
                Duracio = e.Duracio, //Duracio del valor del gràfic
                Valor = (int)e.Valor //valor de la Y que es mostrarà al gràfic
            }).ToList() //Conversió de l'objecte a llista
        });
        LlistaGraphsLinechart.Add(new Linechart()
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals, //Texte que es mostrarà a la introducció del gràfic
            LlistaLinechart = Estats.Select(e => new DadesLinechart() //Dades que es mostraran al gràfic (en format llista). Canviem el nom per el nom del format correcte que necessita la classe
            {
                Inici = e.Inici,   //Data inici del valor del gràfic
                Final = e.Final,   //Data final del valor del gràfic
                Duracio = e.Duracio, //Duracio del valor del gràfic
                Valor = e.CaixesTotals //valor de la Y que es mostrarà al gràfic
            }).ToList() //Conversió de l'objecte a llista
        });


        //Obrim el pdf
        doc.Open();
        //Afegim els metadatos
        doc.AddAuthor("Drabetec");
        PdfContentByte cb = pw.DirectContent;

        // Crear portada del pdf

        //Arguments: Document, element pdf, títol màquina, inici màquina, final màquina, duració en format String, nom de la descripció de les màquines
        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), printDuracio, settingsController.ObtenirFabrica());

        // Fer index
        // Arguments: Document, Content element del document, writer document (on s'escriu)
        CrearIndex(doc, cb, pw);

        //Seguim el format, un apartat cada cop

        CreadorPDF.AddLogoText(doc, Inici, Final, printDuracio, cb, pw);

        double durada = duracio.TotalMilliseconds;
        float coordY = 700;


        //Afegim el nom de la maquina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        List<DateTimePair> Llista = GetDateTimePairs(Inici, Final, 10);

        //Addicionem la TABLA A PRIMERA PLANA
        CreadorPDF.AddDadesTable(doc, Inici, Final, ref coordY, cb, printDuracio, Recursos.Idioma.LlistatAlarmes, pw, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);



        //TIMELINE ESTATS MÀQUINA
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina()
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), doc, Inici, Final, printDuracio, durada, ref coordY, Llista, cb, Recursos.Idioma.Producte, pw);
        foreach (var i in LlistaGraphsLinechart)
        {
            CreadorPDF.AddLinechart(doc, i.LlistaLinechart, Inici, Final, printDuracio, true, false, false, durada, ref coordY, Llista, cb, i.TitolGrafica, pw);
        }

        CreadorPDF.AddBarchart(doc, Inici, Final, printDuracio, durada, ref coordY, Llista, cb, Recursos.Idioma.MaquinaEstats, pw);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat()
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, printDuracio, ref coordY, cb, Recursos.Idioma.PercentatgeEstats, pw);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, printDuracio, ref coordY, cb, pw);
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada, ref coordY, Llista, cb, printDuracio, Recursos.Idioma.GraficaAlarmes, pw);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma()
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), doc, Inici, Final, printDuracio, ref coordY, cb, Recursos.Idioma.PercentatgeAlarmes, pw);
        CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref coordY, cb, printDuracio, Recursos.Idioma.LlistatAlarmes, pw);

        //Tanquem el document
        doc.Close();

        //Retornem el PDF en forma de Array de bytes
        return ms.ToArray();
    }

    /// <summary>
    /// Crea el PDF (Client app)
    /// </summary>
    public void GenerarPDF()
    {
        SettingsController settingsController = new SettingsController();
        //Creem el document
        MemoryStream ms = new MemoryStream(); // Es el temporal
        Document doc = new Document(iTextSharp.text.PageSize.A4); //Format del pdf
        PdfWriter pw = PdfWriter.GetInstance(doc, ms);

        //Calculem la duració i la formatem en un strin amb els diferents valors (dies, hores, min, seg)
        TimeSpan duracio = Final - Inici;
        string printDuracio = (duracio).Days.ToString() + "d " + (duracio).Hours.ToString() + "h " + (duracio).Minutes.ToString() + "m " + (duracio).Seconds.ToString() + "s";

        //Creem la classe auxiliar que genera els PDFs de les màquines
        CreadorPDF = new CreadorPDF(Estats.ConvertAll(x => (EstatMaquina)x), Alarmes.ConvertAll(x => x),
                                    EstatsFrequents, AlarmesFrequents, settingsController.ObtenirFabrica(),
                                    printDuracio, DadesGeneriques);

        //Creem una llista amb totes els gràfics Lineal que necessitarà la màquina
        List<Linechart> LlistaGraphsLinechart = new List<Linechart>();
        LlistaGraphsLinechart.Add(new Linechart()
        {
            TitolGrafica = Recursos.Idioma.Cadencia, //Texte que es mostrarà a la introducció del gràfic
            LlistaLinechart = Cadencies.Select(e => new DadesLinechart() //Dades que es mostraran al gràfic (en format llista). Canviem el nom per el nom del format correcte que necessita la classe
            {
                Inici = e.Inici,   //Data inici del valor del gràfic
                Final = e.Final,   //Data final del valor del gràfic
                Duracio = e.Duracio, //Duracio del valor del gràfic
                Valor = (int)e.Valor //valor de la Y que es mostrarà al gràfic
            }).ToList() //Conversió de l'objecte a llista
        });
        LlistaGraphsLinechart.Add(new Linechart()
        {
            TitolGrafica = Recursos.Idioma.CaixesTotals, //Texte que es mostrarà a la introducció del gràfic
            LlistaLinechart = Estats.Select(e => new DadesLinechart() //Dades que es mostraran al gràfic (en format llista). Canviem el nom per el nom del format correcte que necessita la classe
            {
                Inici = e.Inici,   //Data inici del valor del gràfic
                Final = e.Final,   //Data final del valor del gràfic
                Duracio = e.Duracio, //Duracio del valor del gràfic
                Valor = e.CaixesTotals //valor de la Y que es mostrarà al gràfic
            }).ToList() //Conversió de l'objecte a llista
        });

        //Obrim el pdf
        doc.Open();
        //Afegim els metadatos
        doc.AddAuthor("Drabetec");
        PdfContentByte cb = pw.DirectContent;

        // Crear portada del pdf

        //Arguments: Document, element pdf, títol màquina, inici màquina, final màquina, duració en format String, nom de la descripció de les màquines
        CreadorPDF.CrearPortadaPDF(doc, cb, NomTraduit, Inici.ToString(), Final.ToString(), printDuracio, settingsController.ObtenirFabrica());

        // Fer index
        // Arguments: Document, Content element del document, writer document (on s'escriu)
        CrearIndex(doc, cb, pw);

        //Seguim el format, un apartat cada cop

        CreadorPDF.AddLogoText(doc, Inici, Final, printDuracio, cb, pw);

        double durada = duracio.TotalMilliseconds;
        float coordY = 700;


        //Afegim el nom de la maquina
        cb.SetRGBColorFill(0, 0, 0);
        cb.SetFontAndSize(BaseFont.CreateFont(), 20);
        cb.BeginText();
        cb.ShowTextAligned(Element.ALIGN_CENTER, NomTraduit, 290, 730, 0);
        cb.EndText();

        List<DateTimePair> Llista = GetDateTimePairs(Inici, Final, 10);

        //Addicionem la TABLA A PRIMERA PLANA
        CreadorPDF.AddDadesTable(doc, Inici, Final, ref coordY, cb, printDuracio, Recursos.Idioma.LlistatAlarmes, pw, Estats.Last().CaixesTotals, Estats.Where(e => e.EstatId == 5).Count(), Recursos.Idioma.CaixesTotals, OeeGeneral, OeeIntern, false);



        //TIMELINE ESTATS MÀQUINA
        CreadorPDF.AddBarchart(Estats.Select(e => new EstatMaquina()
        {
            Inici = e.Inici,
            Duracio = e.Duracio,
            Final = e.Final,
            Color = e.ColorProducte,
            ProducteId = e.ProducteId,
            Estat = e.Estat,
            EstatId = e.EstatId
        }).ToList(), doc, Inici, Final, printDuracio, durada, ref coordY, Llista, cb, Recursos.Idioma.Producte, pw);
        foreach (var i in LlistaGraphsLinechart)
        {
            CreadorPDF.AddLinechart(doc, i.LlistaLinechart, Inici, Final, printDuracio, true, false, false, durada, ref coordY, Llista, cb, i.TitolGrafica, pw);
        }

        CreadorPDF.AddBarchart(doc, Inici, Final, printDuracio, durada, ref coordY, Llista, cb, Recursos.Idioma.MaquinaEstats, pw);
        CreadorPDF.AddPiechart(EstatsFrequents.Select(e => new EstadistiquesEstat()
        {
            Estat = e.Estat,
            EstatId = e.EstatId,
            Duracio = e.Duracio,
            Color = e.Color,
            Percentatge = e.Percentatge
        }).ToList(), doc, Inici, Final, printDuracio, ref coordY, cb, Recursos.Idioma.PercentatgeEstats, pw);
        CreadorPDF.AddOEEchart(OeeGeneral, OeeIntern, doc, Inici, Final, printDuracio, ref coordY, cb, pw);
        CreadorPDF.AddAlarmeschart(doc, Inici, Final, durada, ref coordY, Llista, cb, printDuracio, Recursos.Idioma.GraficaAlarmes, pw);
        CreadorPDF.AddDonutchart(AlarmesFrequents.Select(e => new EstadistiquesAlarma()
        {
            Estat = e.Estat,
            Descripcio = e.Descripcio,
            AlarmaId = e.AlarmaId,
            Color = e.Color,
            Percentatge = e.Percentatge,
            Quantitat = e.Quantitat
        }).ToList(), doc, Inici, Final, printDuracio, ref coordY, cb, Recursos.Idioma.PercentatgeAlarmes, pw);
        CreadorPDF.AddAlarmesTable(doc, Inici, Final, ref coordY, cb, printDuracio, Recursos.Idioma.LlistatAlarmes, pw);
        //Tanquem el document
        doc.Close();

        //Convertim el document a byte
        byte[] docBytes = ms.ToArray();

        //Guardem el PDF al directori
        CreadorPDF.GuardarPDF(docBytes, NomTraduit, Inici.ToString(), Final.ToString());
    }

    private void CrearIndex(Document doc, PdfContentByte cb, PdfWriter writer)
    {
        int nomPagina = 3;

        CreadorPDF.AfegirText(cb, 30, Recursos.Idioma.Index, 250, 720, 0);
        float coordY = 645;

        for (int i = 0; i < 8; i++)
        {
            CreadorPDF.AfegirSaltLinia(doc);
        }

        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.ResumProduccio, ref coordY, nomPagina, writer);
        nomPagina++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Producte, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.Cadencia, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.CaixesTotals, ref coordY, nomPagina, writer);
        nomPagina++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.MaquinaEstats, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeEstats, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaOEE, ref coordY, nomPagina, writer);
        nomPagina++;
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.GraficaAlarmes, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.PercentatgeAlarmes, ref coordY, nomPagina, writer);
        CreadorPDF.AfegirIndex(cb, doc, Recursos.Idioma.LlistatAlarmes, ref coordY, nomPagina, writer);

        doc.NewPage();
    }

    #endregion


    public InformacioMaquina24Hores ObtenirInformacioUltimes24Hores(string nomMaquina, int idMaquina)
    {
        Girador maquina = new Girador();
        maquina.Nom = nomMaquina;
        maquina.IniciStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalStr = DateTime.Now.ToString();
        maquina.IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString();
        maquina.FinalAnteriorStr = DateTime.Now.ToString();
        maquina.TipusMaquina = "Girador";
        maquina.IdMaquina = idMaquina;

        Girador m = maquina;

        InformacioMaquina24Hores informacioMaquina24Hores = new InformacioMaquina24Hores();
        informacioMaquina24Hores.Nom = m.Nom;

        informacioMaquina24Hores.Cadencia = 0;
        informacioMaquina24Hores.ProductesTotals = 0;
        informacioMaquina24Hores.HoraActualitzacio = "";
        informacioMaquina24Hores.ProducteActual = "";

        informacioMaquina24Hores.Desconegut = false;
        informacioMaquina24Hores.Esperant = false;
        informacioMaquina24Hores.Aturat = false;
        informacioMaquina24Hores.Restablint = false;
        informacioMaquina24Hores.Funcionament = false;
        informacioMaquina24Hores.CanviDeFormat = false;
        informacioMaquina24Hores.Interromput = false;
        informacioMaquina24Hores.Retingut = false;

        informacioMaquina24Hores.Estat = "";

        m.ObtenirIntervalDB();

        //Comprovar si la maquina ha enviat dades AVUI o ahir
        if (m.DataMaxima > DateTime.Now.AddDays(-1))
        {
            m.ObtenirInfoMaquina(0);

            if (m.Estats.Count() > 0)
            {
                informacioMaquina24Hores.Nom = m.Nom;
                informacioMaquina24Hores.Cadencia = m.Cadencies.Average(c => c.Valor);
                informacioMaquina24Hores.ProductesTotals = m.Estats.Max(e => e.CaixesTotals);
                informacioMaquina24Hores.HoraActualitzacio = m.Estats.Last().Final.ToString();
                informacioMaquina24Hores.ProducteActual = m.Estats.Last().Producte;

                informacioMaquina24Hores.Desconegut = (m.Estats.Last().EstatId == 0);
                informacioMaquina24Hores.Esperant = (m.Estats.Last().EstatId == 1);
                informacioMaquina24Hores.Aturat = (m.Estats.Last().EstatId == 2);
                informacioMaquina24Hores.Restablint = (m.Estats.Last().EstatId == 3);
                informacioMaquina24Hores.Funcionament = (m.Estats.Last().EstatId == 4);
                informacioMaquina24Hores.CanviDeFormat = (m.Estats.Last().EstatId == 5);
                informacioMaquina24Hores.Interromput = (m.Estats.Last().EstatId == 6);
                informacioMaquina24Hores.Retingut = (m.Estats.Last().EstatId == 7);

                informacioMaquina24Hores.Estat = m.Estats.Last().Estat;
                informacioMaquina24Hores.UrlAxxon = m.Estats.Last().EnllacVideo;
            }
            else
            {
                informacioMaquina24Hores.UrlAxxon = m.EnllacAxxonBase + DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss");
            }

            if (m.Alarmes.Count() > 0)
            {
                informacioMaquina24Hores.NumeroAlarmes = m.Alarmes.Count();
            }
            else
            {
                informacioMaquina24Hores.NumeroAlarmes = 0;
            }
        }

        return informacioMaquina24Hores;

    }

}
