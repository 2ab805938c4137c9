/*
 * Exercises the Configuration actions the way a browser would. Entrar makes a factory with one
 * machine whose cameras are 1;2, Enviar posts form fields, Desat checks the redirect back to the
 * list, and Fila scrapes one row of the Index page. Each test checks a change three ways: the
 * database row read through Lloc.Sql, the edit form and the list row. Ids start at 1 in each new
 * factory, so tests address rows as 1 and 2. One test also reads the Tancadora partial to show
 * that a shift limits the dashboard to its hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The settings of shifts, holidays, working hours and machine cameras (Configuration), as a factory's staff use them.
    [Collection("Lloc")]
    public class ConfigurationTests
    {
        static async Task<(string connexio, HttpClient navegador)> Entrar(string fabrica)
        {
            var email = "cap@" + fabrica.ToLower() + ".example";
            var connexio = Dades.CrearFabrica(email, fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora", cameres: "1;2");
            return (connexio, await Dades.Entrar(email, fabrica));
        }

        static async Task<HttpResponseMessage> Enviar(HttpClient navegador, string accio, params string[] camps)
        {
            // Each field splits at its first '=' only, so a value may itself hold '='. A key may
            // repeat, as a checkbox and its hidden false field do.
            var valors = camps.Select(c => c.Split(new[] { '=' }, 2)).Select(c => new KeyValuePair<string, string>(c[0], c[1]));
            return await navegador.PostAsync("/Configuration/" + accio, new FormUrlEncodedContent(valors));
        }

        static void Desat(HttpResponseMessage resposta)
        {
            // A saved form answers 302 to the list, while a refused one answers 200 with the form
            // again.
            Assert.Equal(302, (int)resposta.StatusCode);
            Assert.Equal("/Configuration", resposta.Headers.Location.OriginalString);
        }

        // The row of a list on the Index page ("" when it is not there).
        static async Task<string> Fila(HttpClient navegador, string id) =>
            Regex.Match(await navegador.GetStringAsync("/Configuration/Index"), "<tr id=\"" + id + "\">(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value;

        [Fact]
        public async Task EsCreenDosTornsUnQuePassaDeMitjanit()
        {
            var (connexio, navegador) = await Entrar("F_CfgTorns");
            // Monday=true followed by Monday=false mirrors a checked box and its hidden field.
            // Dilluns is stored true, so the first value is the one bound.
            Desat(await Enviar(navegador, "Create", "Name=Mati", "BeginTime=06:00", "EndTime=14:00", "Monday=true", "Monday=false"));
            // A night shift from 22:00 to 06:00 is stored as given, with its end before its start.
            Desat(await Enviar(navegador, "Create", "Name=Nit", "BeginTime=22:00", "EndTime=06:00", "Sunday=true", "Sunday=false"));

            var torns = Lloc.Sql(connexio, "SELECT Id, Nom, Inici, Final, Dilluns, Diumenge FROM CFG_Torns ORDER BY Id");
            Assert.Equal(new object[] { 1, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14), true, false }, torns[0]);
            Assert.Equal(new object[] { 2, "Nit", TimeSpan.FromHours(22), TimeSpan.FromHours(6), false, true }, torns[1]);
            var nit = await Fila(navegador, "torn-2");
            // The list shows times with seconds, and the row links to edit and delete by id.
            Assert.Contains("<td class=\"nom\">Nit</td><td class=\"inici\">22:00:00</td><td class=\"final\">06:00:00</td>", nit);
            Assert.Contains("/Configuration/EditTorns/2", nit);
            Assert.Contains("/Configuration/EliminarTorn/2", nit);
        }

        [Fact]
        public async Task EsModificaUnTorn()
        {
            var (connexio, navegador) = await Entrar("F_CfgTornEdit");
            await Enviar(navegador, "Create", "Name=Tarda", "BeginTime=14:00", "EndTime=22:00");
            var formulari = await navegador.GetStringAsync("/Configuration/EditTorns/1");
            Assert.Contains("name=\"BeginTime\" type=\"time\" value=\"14:00\"", formulari);

            // Only Friday is posted here, and Divendres comes back true.
            Desat(await Enviar(navegador, "ActualitzarTorn", "ID=1", "Name=Tarda2", "BeginTime=13:30", "EndTime=21:30", "Friday=true"));
            Assert.Equal(new object[] { "Tarda2", new TimeSpan(13, 30, 0), new TimeSpan(21, 30, 0), true },
                Lloc.Sql(connexio, "SELECT Nom, Inici, Final, Divendres FROM CFG_Torns WHERE Id = 1")[0]);
            Assert.Contains("<td class=\"nom\">Tarda2</td><td class=\"inici\">13:30:00</td>", await Fila(navegador, "torn-1"));
        }

        [Fact]
        public async Task SEliminaUnTorn()
        {
            var (connexio, navegador) = await Entrar("F_CfgTornElim");
            await Enviar(navegador, "Create", "Name=Mati", "BeginTime=06:00", "EndTime=14:00");
            await Enviar(navegador, "Create", "Name=Tarda", "BeginTime=14:00", "EndTime=22:00");

            // Deleting is a GET on the id, and it redirects like a save.
            Desat(await navegador.GetAsync("/Configuration/EliminarTorn/1"));
            Assert.Equal("Tarda", Lloc.Sql(connexio, "SELECT Nom FROM CFG_Torns").Single()[0]);
            // The deleted row is gone from the list, while the other keeps its id 2.
            Assert.Equal("", await Fila(navegador, "torn-1"));
            Assert.Contains("Tarda", await Fila(navegador, "torn-2"));
        }

        [Fact]
        public async Task EsAfegeixModificaIEliminaUnDiaFestiu()
        {
            var (connexio, navegador) = await Entrar("F_CfgFestius");
            // The holiday is posted as yyyy-MM-dd and stored as a date.
            Desat(await Enviar(navegador, "CrearDiesFestius", "diaVacances=2024-12-25"));
            Assert.Equal(new DateTime(2024, 12, 25), Lloc.Sql(connexio, "SELECT Data FROM CFG_Festius WHERE Id = 1")[0][0]);
            Assert.Contains("2024-12-25", await Fila(navegador, "festiu-1"));

            // The edit form carries the id in a hidden field, which the update posts back.
            Assert.Contains("name=\"Id\" type=\"hidden\" value=\"1\"", await navegador.GetStringAsync("/Configuration/EditDiesFestius/1"));
            Desat(await Enviar(navegador, "ActualitzarDiesFestius", "Id=1", "diaVacances=2024-12-26"));
            Assert.Equal(new DateTime(2024, 12, 26), Lloc.Sql(connexio, "SELECT Data FROM CFG_Festius WHERE Id = 1")[0][0]);
            Assert.Contains("2024-12-26", await Fila(navegador, "festiu-1"));

            Desat(await navegador.GetAsync("/Configuration/EliminarDiaFestiu/1"));
            Assert.Empty(Lloc.Sql(connexio, "SELECT Id FROM CFG_Festius"));
            Assert.Equal("", await Fila(navegador, "festiu-1"));
        }

        [Fact]
        public async Task EsCreaModificaIEliminaUnHorariLaboral()
        {
            var (connexio, navegador) = await Entrar("F_CfgHoraris");
            Desat(await Enviar(navegador, "CrearHorariLaboral", "Nom=Estiu", "Inici=07:00", "Final=15:00",
                "IntervalInici=2024-06-01", "IntervalFinal=2024-08-31", "Dilluns=true"));
            Assert.Equal(new object[] { "Estiu", TimeSpan.FromHours(7), TimeSpan.FromHours(15), new DateTime(2024, 6, 1), new DateTime(2024, 8, 31), true, false },
                Lloc.Sql(connexio, "SELECT Nom, Inici, Final, IntervalInici, IntervalFinal, Dilluns, Dimarts FROM CFG_HorariProduccio WHERE Id = 1")[0]);
            Assert.Contains("<td class=\"interval-inici\">2024-06-01</td>", await Fila(navegador, "horari-1"));

            Assert.Contains("name=\"IntervalFinal\" type=\"date\" value=\"2024-08-31\"", await navegador.GetStringAsync("/Configuration/EditHorariLaboral/1"));
            // Dilluns is left out of the update, and the row comes back with Dilluns false and
            // Dimarts true.
            Desat(await Enviar(navegador, "ActualitzarHorariLaboral", "Id=1", "Nom=Hivern", "Inici=08:00", "Final=16:30",
                "IntervalInici=2024-11-01", "IntervalFinal=2025-02-28", "Dimarts=true"));
            Assert.Equal(new object[] { "Hivern", new TimeSpan(16, 30, 0), new DateTime(2025, 2, 28), false, true },
                Lloc.Sql(connexio, "SELECT Nom, Final, IntervalFinal, Dilluns, Dimarts FROM CFG_HorariProduccio WHERE Id = 1")[0]);
            Assert.Contains("<td class=\"nom\">Hivern</td><td class=\"inici\">08:00:00</td><td class=\"final\">16:30:00</td>", await Fila(navegador, "horari-1"));

            Desat(await navegador.GetAsync("/Configuration/EliminarHorariLaboral/1"));
            Assert.Empty(Lloc.Sql(connexio, "SELECT Id FROM CFG_HorariProduccio"));
            Assert.Equal("", await Fila(navegador, "horari-1"));
        }

        [Fact]
        public async Task EsCanvienLesCameresDUnaMaquina()
        {
            var (connexio, navegador) = await Entrar("F_CfgCameres");
            // Cameras are kept as one semicolon-separated string, shown and edited as text.
            Assert.Contains("<td class=\"cameres\">1;2</td>", await Fila(navegador, "maquina-1"));
            var formulari = await navegador.GetStringAsync("/Configuration/EditCameresMaquina/1");
            Assert.Contains("name=\"Cameres\" type=\"text\" value=\"1;2\"", formulari);

            Desat(await Enviar(navegador, "ActualitzarCameresMaquina", "Id=1", "Cameres=3;4;5"));
            Assert.Equal("3;4;5", Lloc.Sql(connexio, "SELECT Cameres FROM CFG_Maquines WHERE Id = 1")[0][0]);
            Assert.Contains("<td class=\"nom\">Tancadora1</td><td class=\"cameres\">3;4;5</td>", await Fila(navegador, "maquina-1"));
        }

        [Fact]
        public async Task UnTaulerDemanatPerTornMostraNomesLesHoresDelTorn()
        {
            var (connexio, navegador) = await Entrar("F_CfgTornTauler");
            Desat(await Enviar(navegador, "Create", "Name=Mati", "BeginTime=06:00", "EndTime=14:00"));
            // Rows at 5, 7, 10 and 15 h yesterday; those at 5, 10 and 15 h carry alarm 12, and the
            // 7 h row carries none.
            var dia = DateTime.Today.AddDays(-1);
            foreach (var (hora, alarma, caixes) in new[] { (5, 12, 100), (7, 0, 200), (10, 12, 300), (15, 12, 400) })
                Lloc.Sql(connexio, "INSERT INTO [Tancadora1] (Inici, Duracio, Final, EstatId, InfoId, AlarmaId, CaixesTotals, CaixaId) VALUES (@i, @d, @f, 2, 0, @a, @c, 1)",
                    ("@i", dia.AddHours(hora)), ("@d", TimeSpan.FromHours(1)), ("@f", dia.AddHours(hora + 1)), ("@a", (short)alarma), ("@c", caixes));

            // The period covers the whole of yesterday, up to one second before midnight, and the
            // previous-period fields are sent empty.
            string periode = "inici=" + Uri.EscapeDataString(Dades.Data(dia)) + "&final=" + Uri.EscapeDataString(Dades.Data(dia.AddDays(1).AddSeconds(-1)));
            Task<string> Tauler(int torn) => navegador.GetStringAsync("/Tancadora/TancadoraPartial?" + periode + "&iniciAnt=&finalAnt=&nomMaquina=Tancadora1&idMaquina=1&torn=" + torn);
            // Without a shift, all three alarm rows count.
            Assert.Contains("<td class=\"numero-alarmes\">3</td>", await Tauler(0));
            var mati = await Tauler(1);
            // Shift 1 is the Mati shift created above, 06:00 to 14:00. Of the alarm rows only the
            // 10 h one counts: the 5 h row ends as the shift starts, and the 15 h row starts after
            // it ends.
            Assert.Contains("<td class=\"numero-alarmes\">1</td>", mati);
            Assert.Contains(" 10:00:00</td>", mati);
            Assert.DoesNotContain(" 15:00:00</td>", mati);
        }

        [Fact]
        public async Task UnFormulariAmbDataOHoraBuidaTornaElFormulari()
        {
            var (connexio, navegador) = await Entrar("F_CfgBuits");
            // Each refused post must answer 200 with the form's title and its own action again,
            // instead of redirecting.
            async Task Formulari(string titol, string accio, params string[] camps)
            {
                var resposta = await Enviar(navegador, accio, camps);
                Assert.Equal(200, (int)resposta.StatusCode);
                var html = await resposta.Content.ReadAsStringAsync();
                Assert.Contains("<h1>" + titol + "</h1>", html);
                Assert.Contains("action=\"/Configuration/" + accio + "\"", html);
            }
            // An empty BeginTime alone is enough to refuse the whole shift.
            await Formulari("Crear torn", "Create", "Name=Mati", "BeginTime=", "EndTime=14:00");
            await Formulari("Crear dies festius", "CrearDiesFestius", "diaVacances=");
            await Formulari("Crear horari laboral", "CrearHorariLaboral", "Nom=Estiu", "Inici=07:00", "Final=15:00", "IntervalInici=", "IntervalFinal=2024-08-31");
            // Nothing was stored in any of the three tables.
            Assert.Empty(Lloc.Sql(connexio, "SELECT Id FROM CFG_Torns UNION ALL SELECT Id FROM CFG_Festius UNION ALL SELECT Id FROM CFG_HorariProduccio"));

            await Enviar(navegador, "CrearDiesFestius", "diaVacances=2024-12-25");
            // An update with an empty date returns the edit form and keeps the stored date.
            await Formulari("Editar dia festiu", "ActualitzarDiesFestius", "Id=1", "diaVacances=");
            Assert.Equal(new DateTime(2024, 12, 25), Lloc.Sql(connexio, "SELECT Data FROM CFG_Festius WHERE Id = 1")[0][0]);
        }
    }
}
