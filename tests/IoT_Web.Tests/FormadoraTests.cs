/*
 * Checks the case erector's dashboard, partial, clip links, PDF and period limits against the rows
 * Crear writes, each test in a factory of its own name so their rows stay apart. The expected
 * figures match the growth of the counters over the rows in the period: Formadora1's 700 boxes
 * yesterday are 800 − 100, and its stores' 360 and 340 are 420 − 60 and 380 − 40.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The case erector's dashboard (with its stores), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class FormadoraTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two erectors: Formadora1 with two stores over yesterday's two shifts (700 boxes: 360 from store 1, 340 from store 2),
        // Formadora2 with one store and a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            // Formadora1 gets two stores and Formadora2 one, so Formadora2's page must show no row
            // for store 2.
            var connexio = Dades.CrearFabricaDelTipus("Formadora", fabrica, 2, 1);
            // Alarm 3 is the alarm of the 10 h stop, so its text Falta cartro shows on the page.
            Lloc.Sql(connexio, "INSERT INTO Info_Formadores_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (3, 'Cartro', 'Carton', 'Board', 'Falta cartro', 'Falta carton', 'Board missing')");
            Lloc.Sql(connexio, "INSERT INTO Info_Formadora1_Productes (Id, nom) VALUES (1, 'Caixa A')");
            Lloc.Sql(connexio, "INSERT INTO Info_Formadora1_Productes (Id, nom) VALUES (2, 'Caixa B')");
            // caixa goes to both CaixaId and ProducteId_1; caixes, caixes1 and caixes2 are running
            // totals of all boxes and of stores 1 and 2.
            void Estat(string nom, double hora, double hores, int estat, int alarma, int magatzem, int caixa, int caixes, int caixes1, int caixes2) =>
                Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("Magatzem", magatzem), ("CaixaId", caixa),
                    ("ProducteId_1", caixa), ("CaixesTotals", caixes), ("CaixesTotals_1", caixes1), ("CaixesTotals_2", caixes2));
            // Five rows from 6 to 17 h without gaps; the product changes once, from 1 to 2 at 11
            // h, and only the 10 h stop has an alarm.
            Estat("Formadora1", 6, 4, 4, 0, 1, 1, 100, 60, 40);
            Estat("Formadora1", 10, 1, 2, 3, 1, 1, 300, 180, 120);
            Estat("Formadora1", 11, 4, 4, 0, 2, 2, 500, 300, 200);
            Estat("Formadora1", 15, 0.5, 5, 0, 2, 2, 500, 300, 200);
            Estat("Formadora1", 15.5, 1.5, 4, 0, 2, 2, 800, 420, 380);
            Dades.Cadencia(connexio, "Formadora1", Ahir.AddHours(6), 2.5);
            // Nine days before Formadora2's last day, so it falls outside that day, whose 80 boxes
            // are 90 − 10, and outside the seven days that Limits keeps.
            Estat("Formadora2", -9 * 24 + 6, 1, 4, 0, 1, 7, 5, 5, 0);
            Estat("Formadora2", 7, 2, 4, 0, 1, 7, 10, 10, 0);
            Estat("Formadora2", 9, 0.5, 2, 3, 1, 7, 50, 50, 0);
            Estat("Formadora2", 9.5, 6.5, 4, 0, 1, 7, 90, 90, 0);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquinaIelsSeusMagatzems()
        {
            var navegador = await Dades.Entrar("F_FormadoraPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Formadora");
            Dades.Xifres(pagina, ("caixes-totals", "700"), ("canvis-format", "1"), ("numero-alarmes", "1"));
            Assert.Contains("<tr data-magatzem=\"1\"><td>Magatzem1</td><td class=\"caixes-magatzem\">360</td>", pagina);
            Assert.Contains("<tr data-magatzem=\"2\"><td>Magatzem2</td><td class=\"caixes-magatzem\">340</td>", pagina);
            Assert.Contains("<td>Caixa B</td><td class=\"quantitat\">500</td>", pagina);
            Assert.Contains("Falta cartro", pagina);

            var segona = await Dades.Pagina(navegador, "Formadora", 2);
            Dades.Xifres(segona, ("caixes-totals", "80"));
            Assert.DoesNotContain("data-magatzem=\"2\"", segona);
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_FormadoraParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Formadora", inici, final, torn);
            // The rows of 6, 10 and 11 h overlap 9 to 12 h: 500 − 100 = 400.
            Dades.Xifres(await Parcial(9, 12), ("caixes-totals", "400"));
            // Shift 1, Mati from 6 to 14 h, takes the same three rows; store 1 grows from 60 to
            // 300.
            Dades.Xifres(await Parcial(0, 23, 1), ("caixes-totals", "400"), ("caixes-magatzem", "240"));
            // Shift 2, Tarda from 14 to 22 h, takes the rows from 11 h on: 800 − 500 = 300, none
            // with an alarm.
            Dades.Xifres(await Parcial(0, 23, 2), ("caixes-totals", "300"), ("numero-alarmes", "0"), ("canvis-format", "1"));
        }

        // Formadora1 with cameras 2 and 3 and a second stop, with alarm 21, at 17:00: each alarm offers the clip of each camera,
        // and the states table shows each state's alarm.
        [Fact]
        public async Task CadaAlarmaOfereixElVideoDeCadaCamera()
        {
            var navegador = await Dades.Entrar("F_FormadoraVideos", f =>
            {
                var connexio = Crear(f);
                Lloc.Sql(connexio, "UPDATE CFG_Maquines SET Cameres = '2;3' WHERE Id = 1");
                Dades.Estat(connexio, "Formadora1", Ahir.AddHours(17), TimeSpan.FromMinutes(30), 2, 21, ("Magatzem", 2), ("CaixaId", 2),
                    ("ProducteId_1", 2), ("CaixesTotals", 800), ("CaixesTotals_1", 420), ("CaixesTotals_2", 380));
                return connexio;
            });
            var pagina = await Dades.Pagina(navegador, "Formadora");
            Assert.Contains("<td class=\"alarma\">21</td>", pagina);
            // The alarms are at 10 h (alarm 3) and 17 h (alarm 21), so four links are expected,
            // alarm by alarm and camera by camera, and the clip downloaded is camera 3's at 17 h.
            await Dades.Videos(navegador, "Formadora", pagina, new[] { "2", "3" }, Ahir.AddHours(10), Ahir.AddHours(17));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode() =>
            await Dades.Pdf(await Dades.Entrar("F_FormadoraPdf", Crear), "Formadora", "Caixes totals: 700", "Magatzem 2 : 340");

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            // Formadora3 has no rows and Formadora1 none from 20 to 22 h; up to 12 h gives the 400
            // of 9 to 12 h, and Formadora2's early row is left out.
            var (abans, llarg) = await Dades.Limits("Formadora", Crear, 3, (1, 20, 22), 12, magatzems: 1);
            Dades.Xifres(abans, ("caixes-totals", "400"));
            Dades.Xifres(llarg, ("caixes-totals", "80"));
        }
    }
}
