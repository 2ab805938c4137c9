/*
 * Walks a new user's way in over HTTP: an unknown email is refused, a known one is led to choose
 * the factory and the line, and the line overview then shows figures from the rows EstatsTancadora
 * writes. The second test checks that labels follow the user's Language column, read again on a
 * later request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // A new user's way in: sign in, choose the factory and the line, the line overview, a machine's page.
    [Collection("Lloc")]
    public class IniciTests
    {
        /// <summary>
        /// Two one-hour rows ending an hour before now, running then stopped with alarm 12; the
        /// overview's 60 products are 160 − 100, and its state Aturat matches the last row's state
        /// 2.
        /// </summary>
        static void EstatsTancadora(string connexio, string nom)
        {
            var ara = DateTime.Now;
            void Estat(int hores, byte estat, short alarma, int caixes) => Lloc.Sql(connexio,
                $"INSERT INTO [{nom}] (Inici, Duracio, Final, EstatId, InfoId, AlarmaId, CaixesTotals, CaixaId) VALUES (@i, @d, @f, @e, 0, @a, @c, 1)",
                ("@i", ara.AddHours(-hores)), ("@d", TimeSpan.FromHours(1)), ("@f", ara.AddHours(1 - hores)), ("@e", estat), ("@a", alarma), ("@c", caixes));
            Estat(3, 4, 0, 100);
            Estat(2, 2, 12, 160);
            Lloc.Sql(connexio, $"INSERT INTO [{nom}_Cadencies] (Inici, Cadencia) VALUES (@i, 4.5)", ("@i", ara.AddHours(-2)));
        }

        [Fact]
        public async Task UnUsuariEntraTriaFabricaILiniaIVeuLesMaquines()
        {
            var connexio = Dades.CrearFabrica("anna@inici.example", "F_Inici", "Linia A", "Linia B");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora", 1);
            Dades.CrearMaquina(connexio, 2, "Entrada2", "Entrada", 2);
            EstatsTancadora(connexio, "Tancadora1");

            var desconegut = Lloc.Navegador();
            var refusat = await desconegut.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "email", "ningu@inici.example" } }));
            // An unknown email gets the sign-in page back (200) rather than a redirect, and the
            // root still redirects that browser.
            Assert.Equal(200, (int)refusat.StatusCode);
            Assert.Equal(302, (int)(await desconegut.GetAsync("/")).StatusCode);

            var navegador = Lloc.Navegador();
            var entrada = await navegador.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "email", "anna@inici.example" } }));
            // A known email is redirected to choose the factory; GoToMachine then answers 2 for
            // this factory of two lines, and the line choice offers both.
            Assert.Equal("/Settings/ChooseCompany", entrada.Headers.Location.OriginalString);
            Assert.Contains("data-nom=\"F_Inici\"", await navegador.GetStringAsync("/Settings/ChooseCompany"));
            Assert.Equal("2", await navegador.GetStringAsync("/Settings/GoToMachine?company=F_Inici"));
            var linies = await navegador.GetStringAsync("/Settings/ChooseLinia");
            Assert.Contains("Linia A", linies);
            Assert.Contains("/Settings/GoToMenu?linia=2", linies);
            Assert.Equal(302, (int)(await navegador.GetAsync("/Settings/GoToMenu?linia=1")).StatusCode);

            var sinoptic = await navegador.GetStringAsync("/");
            Assert.Contains("<dd class=\"productes\">60</dd>", sinoptic);
            Assert.Contains("<dd class=\"alarmes\">1</dd>", sinoptic);
            Assert.Contains("<dd class=\"estat\">Aturat</dd>", sinoptic);
            Assert.DoesNotContain("Entrada2", sinoptic);
            // The & of the query is written &amp; in the page's HTML.
            Assert.Contains("/Tancadora/TancadoraBaseView?nomMaquina=Tancadora1&amp;idMaquina=1", sinoptic);
            Assert.Contains("<h1>Tancadora1</h1>", await navegador.GetStringAsync("/Tancadora/TancadoraBaseView?nomMaquina=Tancadora1&idMaquina=1"));
        }

        [Fact]
        public async Task LesEtiquetesSonEnLIdiomaDeLUsuari()
        {
            var connexio = Dades.CrearFabrica("joan@idioma.example", "F_Idioma", "Linia A");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora", 1);
            var navegador = await Dades.Entrar("joan@idioma.example", "F_Idioma");
            Assert.Contains("Productes totals", await navegador.GetStringAsync("/"));
            // The language is changed in the database while signed in; the same browser's next
            // request shows English labels without signing in again.
            Lloc.Sql(Lloc.Usuaris, "UPDATE AspNetUsers SET Language = 'en' WHERE Email = 'joan@idioma.example'");
            Assert.Contains("Total products", await navegador.GetStringAsync("/"));
        }
    }
}
