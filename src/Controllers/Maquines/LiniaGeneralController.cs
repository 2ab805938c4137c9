/*
 * Serves LiniaGeneral objects, which are loaded through a Linia.Filtre instead of a shift number.
 * The two base views share the same logic and differ only in the view they render. Each starts at
 * today 06:00 to now, swaps in the cookie window when both cookies are set, and calls
 * ObtenirInfoMaquina(F, false). The partial uses the request's ranges and shift as given. The PDF
 * actions follow the interval-loading path.
 */
using IoT_Web.Models.Maquines;
using System;
using System.Web;
using System.Web.Mvc;
using IoT_Web.Maquines;

namespace IoT_Web.Controllers.Maquines
{
    public class LiniaGeneralController : Controller
    {
        public ActionResult LiniaGeneralParentBaseView(string nomMaquina, int idMaquina)
        {

            // Today at 06:00 on the server clock; this is the default current-range start.
            DateTime inici = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 06, 00, 00);


            LiniaGeneral lin = new LiniaGeneral() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici.ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "LiniaGeneral" };
            LiniaGeneral LiniaGeneral = lin;

            // The default Filtre has the current range from today 06:00 to now, previous range of
            // the last 24 hours, and shift 0.
            Linia.Filtre F = new Linia.Filtre(inici.ToString(), DateTime.Now.ToString(), DateTime.Now.AddDays(-1).ToString(), DateTime.Now.ToString(),0);


            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            // Without both cookies, the default Filtre is used and ObtenirIntervalDB is not
            // called.
            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                LiniaGeneral.IniciStr = galletaInici.Value;

                // The previous range is made equal to the current cookie range.
                LiniaGeneral.IniciAnteriorStr = LiniaGeneral.IniciStr;


                LiniaGeneral.FinalStr = galletaFinal.Value;
                LiniaGeneral.FinalAnteriorStr = LiniaGeneral.FinalStr;


                
                // F is rebuilt from the cookie strings so the loading call below sees the same
                // window as the object.
                F = new Linia.Filtre(LiniaGeneral.IniciStr, LiniaGeneral.FinalStr, LiniaGeneral.IniciAnteriorStr, LiniaGeneral.FinalAnteriorStr, 0);


                // ObtenirIntervalDB runs only when ExisteixMaquina returns true;
                // ObtenirInfoMaquina below runs either way.
                if (LiniaGeneral.ExisteixMaquina())
                {
                    LiniaGeneral.ObtenirIntervalDB();
                }



                LiniaGeneral.ObtenirInfoMaquina(F, false);
            }
            else
            {


                // The object keeps its initialiser strings here; only F drives the loading call.
                LiniaGeneral.ObtenirInfoMaquina(F, false);
            }

            return View("~/Views/Maquines/LiniaGeneralParentBaseView.cshtml", new LiniaGeneralModel(LiniaGeneral));
        }


        public ActionResult LiniaGeneralBaseView(string nomMaquina, int idMaquina)
        {

            // Same default start as the parent view: today at 06:00.
            DateTime inici = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 06, 00, 00);


            LiniaGeneral lin = new LiniaGeneral() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici.ToString(), FinalStr = DateTime.Now.ToString(), IniciAnteriorStr = DateTime.Now.AddDays(-1).ToString(), FinalAnteriorStr = DateTime.Now.ToString(), TipusMaquina = "LiniaGeneral" };
            LiniaGeneral LiniaGeneral = lin;

            Linia.Filtre F = new Linia.Filtre(inici.ToString(), DateTime.Now.ToString(), DateTime.Now.AddDays(-1).ToString(), DateTime.Now.ToString(), 0);


            HttpCookie galletaInici = Request.Cookies["inici"];
            HttpCookie galletaFinal = Request.Cookies["final"];

            if ((galletaInici != null && !string.IsNullOrEmpty(galletaInici.Value)) && (galletaFinal != null && !string.IsNullOrEmpty(galletaFinal.Value)))
            {
                LiniaGeneral.IniciStr = galletaInici.Value;

                LiniaGeneral.IniciAnteriorStr = LiniaGeneral.IniciStr;


                LiniaGeneral.FinalStr = galletaFinal.Value;
                LiniaGeneral.FinalAnteriorStr = LiniaGeneral.FinalStr;



                // F is rebuilt from the cookie ranges, with the previous range equal to the
                // current one and shift 0.
                F = new Linia.Filtre(LiniaGeneral.IniciStr, LiniaGeneral.FinalStr, LiniaGeneral.IniciAnteriorStr, LiniaGeneral.FinalAnteriorStr, 0);


                // ObtenirIntervalDB is only run when ExisteixMaquina returns true.
                if (LiniaGeneral.ExisteixMaquina())
                {
                    LiniaGeneral.ObtenirIntervalDB();
                }



                LiniaGeneral.ObtenirInfoMaquina(F, false);
            }
            else
            {


                LiniaGeneral.ObtenirInfoMaquina(F, false);
            }

            return View("~/Views/Maquines/LiniaGeneralBaseView.cshtml", new LiniaGeneralModel(LiniaGeneral));
        }


        public ActionResult LiniaGeneralPartial(string inici, string final, int torn, string iniciAnt, string finalAnt, string nomMaquina, int idMaquina)
        {


            LiniaGeneral LiniaGeneral = new LiniaGeneral() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, IniciAnteriorStr = iniciAnt, FinalAnteriorStr = finalAnt, TipusMaquina = "LiniaGeneral" };

            
            
            // The request's shift goes only into the Filtre, which is the one input that
            // ObtenirInfoMaquina receives.
            Linia.Filtre F = new Linia.Filtre(inici, final, iniciAnt, finalAnt, torn);

            LiniaGeneral.ObtenirInfoMaquina(F, false);

            return PartialView("~/Views/Maquines/_LiniaGeneralPartial.cshtml", new LiniaGeneralModel(LiniaGeneral));
        }

        public ActionResult GenerarPDF(string nomMaquina, string inici, string final, int torn, int idMaquina)
        {
            LiniaGeneral LiniaGeneral = new LiniaGeneral() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final,  TipusMaquina = "LiniaGeneral" };
            LiniaGeneral.ObtenirIntervalDB();
            // Runs after ObtenirIntervalDB and before the info load that the PDF depends on.
            LiniaGeneral.ObtenirPropietatsMaquina();
            // Passing inici and final twice makes the previous range match the current one.
            LiniaGeneral.ObtenirInfoMaquina(new Linia.Filtre(inici, final, inici, final, torn));

            LiniaGeneral.GenerarPDF();
            // The empty result means the response gets nothing from this return value.
            return new EmptyResult();
        }

        public byte[] GenerarPDFAPI(string nomMaquina, string inici, string final, int torn, int idMaquina, string connexio, string idioma)
        {
            LiniaGeneral LiniaGeneral = new LiniaGeneral() { IdMaquina = idMaquina, Nom = nomMaquina, IniciStr = inici, FinalStr = final, TipusMaquina = "LiniaGeneral" };
            // Connection and language are set first; the PDF bytes come after ObtenirIntervalDB
            // and ComprovarInterval.
            LiniaGeneral.EstablirParametres(connexio, idioma);
            LiniaGeneral.ObtenirIntervalDB();
            LiniaGeneral.ComprovarInterval();

            return LiniaGeneral.GenerarPDFAPI();
        }
    }
}
