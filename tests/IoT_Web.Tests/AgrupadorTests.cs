/*
 * Seeds a grouping-machine factory through Crear and checks, through the site, its dashboard, its
 * partial view for a period or shift, its PDF and its handling of periods with no rows. Each test
 * hands Crear to Dades.Entrar under its own factory name, so the tests never share data, and the
 * shared "Lloc" collection keeps xUnit from running these test classes in parallel with one
 * another.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The grouping machine's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class AgrupadorTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two grouping machines: Agrupador1 over yesterday's two shifts (900 products: 300 of product 1 and 600 of
        // product 2, 8 rejected, two alarms, a format change), Agrupador2 with a row nine days before its last day
        // (80 products on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Agrupador", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_Agrupadors_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Cinta', 'Cinta', 'Belt', 'Cinta encallada', 'Cinta atascada', 'Belt jammed')");
            // E writes one state row of the named machine, starting hora hours after Ahir and
            // lasting hores, with three counters. ProductesTotals and RebuigTotal keep rising from
            // row to row, so every figure tested is a difference between rows.
            void E(string nom, double hora, double hores, int estat, int alarma, int productes, int rebuig, int producte) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma,
                    ("ProductesTotals", productes), ("RebuigTotal", rebuig), ("ProducteId", producte));
            // The day's figures follow from the counters: 1000 - 100 = 900 products and 10 - 2 = 8
            // rejects. Product 1 runs from 100 to 400 (300) and product 2 from 400 to 1000 (600).
            // The switch to product 2 at 13 h is the one format change.
            E("Agrupador1", 6, 2, 4, 0, 100, 2, 1);
            E("Agrupador1", 8, 0.5, 2, 12, 100, 2, 1);
            E("Agrupador1", 8.5, 4.5, 4, 0, 400, 5, 1);
            E("Agrupador1", 13, 2, 5, 0, 400, 5, 2);
            E("Agrupador1", 15, 5, 4, 0, 900, 9, 2);
            E("Agrupador1", 20, 0.25, 2, 13, 900, 9, 2);
            E("Agrupador1", 20.25, 1.75, 4, 0, 1000, 10, 2);
            Dades.Cadencia(connexio, "Agrupador1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Agrupador1", Ahir.AddHours(15), 3.5);
            // This row falls nine days before Agrupador2's last day, so its counter of 5 is left
            // out of that day's 90 - 10 = 80.
            E("Agrupador2", -9 * 24 + 6, 1, 4, 0, 5, 0, 1);
            E("Agrupador2", 7, 2, 4, 0, 10, 0, 1);
            E("Agrupador2", 9, 0.5, 2, 12, 50, 1, 1);
            E("Agrupador2", 9.5, 6.5, 4, 0, 90, 1, 1);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_AgrupadorPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Agrupador");
            Dades.Xifres(pagina, ("productes-totals", "900"), ("rebuig-totals", "8"), ("numero-alarmes", "2"), ("canvis-format", "1"));
            Assert.Contains("Cinta encallada", pagina);
            // Cutting the page at each product's row makes the check read that product's quantity
            // rather than one shown earlier.
            Dades.Xifres(pagina.Substring(pagina.IndexOf("data-producte=\"1\"")), ("quantitat", "300"));
            Dades.Xifres(pagina.Substring(pagina.IndexOf("data-producte=\"2\"")), ("quantitat", "600"));
            Dades.Xifres(await Dades.Pagina(navegador, "Agrupador", 2), ("productes-totals", "80"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_AgrupadorParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Agrupador", inici, final, torn);
            Dades.Xifres(await Parcial(8, 20.5), ("productes-totals", "900"), ("rebuig-totals", "8"));
            // Shift 1's 300 and single alarm match the rows from 6 h to 13 h (400 - 100, with
            // alarm 12). Shift 2's 100 and 1 match the rows from 15 h (1000 - 900 and 10 - 9),
            // which are all product 2, hence no format change.
            Dades.Xifres(await Parcial(0, 23, 1), ("productes-totals", "300"), ("numero-alarmes", "1"));
            Dades.Xifres(await Parcial(0, 23, 2), ("productes-totals", "100"), ("rebuig-totals", "1"), ("canvis-format", "0"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_AgrupadorPdf", Crear), "Agrupador", "Productes totals: 900", "Canvis de format : 1");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (abans, llarg) = await Dades.Limits("Agrupador", Crear, 3, (2, -5 * 24, -4 * 24), 13.5);
            Dades.Xifres(abans, ("productes-totals", "300"));
            Dades.Xifres(llarg, ("productes-totals", "80"));
        }
    }
}
