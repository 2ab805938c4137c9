/*
 * Builds the line overview page for a signed-in user. Index reads the chosen production lines from
 * the session as a JSON string and takes the machines of the first line. It asks ObtenirInformacio
 * for a 24-hour summary of each machine, and that method picks the machine class from the
 * machine's type name. Saved button positions, also stored as JSON, are added when present, and
 * the model goes to the default Index view.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using IoT_Web.InfoSessio;
using IoT_Web.Maquines;
using IoT_Web.Models;
using IoT_Web.Models.LiniaModel;
using Newtonsoft.Json;

namespace IoT_Web.Controllers
{
    /// <summary>
    /// Only authenticated requests reach Index; the MVC authorization filter handles the rest.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        /// <summary>
        ///     Sinòptic de la línia escollida: cada màquina amb la seva informació de les darreres 24 hores
        /// </summary>
        public ActionResult Index()
        {
            var sessio = new Sessio();
            // With no stored line list there is nothing to draw, so the request goes to
            // Settings/ChooseCompany instead.
            if (sessio.GetJsonLinia() == null) return RedirectToAction("ChooseCompany", "Settings");

            var linies = JsonConvert.DeserializeObject<List<LiniaProduccio>>(sessio.GetJsonLinia());
            var model = new HomeModel();
            // Only the first line is shown. An empty list, or a line whose machine list is null,
            // leaves the empty list HomeModel starts with, so the loop below adds nothing.
            if (linies.Count > 0 && linies[0].listMaquines != null) model.LlistaMaquines = linies[0].listMaquines;
            foreach (var maquina in model.LlistaMaquines)
                model.LlistaInformacio.Add(ObtenirInformacio(maquina) ?? new HomeModel.InformacioMaquina24Hores { Nom = maquina.Nom });
            // Without stored positions, LlistaBotons stays the empty list HomeModel creates.
            if (sessio.GetPosicioBotons() != null)
                model.LlistaBotons = JsonConvert.DeserializeObject<List<HomeModel.PosicioBotons>>(sessio.GetPosicioBotons());
            return View(model);
        }

        private static HomeModel.InformacioMaquina24Hores ObtenirInformacio(Models.LiniaModel.Maquina m)
        {
            // Type names match exactly and case-sensitively; for example "robot" falls to default
            // and gives null.
            switch (m.NomTipusMaquina)
            {
                case "Paletitzador": return new Paletitzador().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Entrada": return new Entrada().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Sortida": return new Sortida().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Girador": return new Girador().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Apilador": return new Apilador().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Robot": return new Robot().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Aranya": return new Aranya().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Linia": return new Linia().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "LiniaGeneral": return new LiniaGeneral().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Transfer": return new Transfer().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Formadora": return new Formadora().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Alimentacio": return new Alimentacio().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Tancadora": return new Tancadora().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Tapador": return new Tapador().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Strapex": return new Strapex().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "Agrupador": return new Agrupador().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                case "RobotPiP": return new RobotPiP().ObtenirInformacioUltimes24Hores(m.Nom, m.IdMaquina);
                // Bases is the only case that is given just the name, not the machine id.
                case "Bases": return new Bases().ObtenirInformacioUltimes24Hores(m.Nom);
                default: return null;
            }
        }
    }
}
