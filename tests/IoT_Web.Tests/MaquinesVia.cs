/*
 * Five xUnit facts are inherited by each derived test class, which passes its machine type, its
 * info-table prefix, its counter and product column names, and the figures it expects. Each fact
 * builds its own factory through Crear, then signs in with Dades.Entrar. This order matters,
 * because signing in needs the user and the factory to exist. The fact then requests the
 * dashboard, partial or PDF of a via machine and compares the text under Xifres.Classe with the
 * expected figure. The only state kept between calls is the readonly configuration set by the
 * constructor; factory names add the type, so each type's facts use separate rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The dashboard, its period and shift partial and its PDF report of a machine type on a palletizer's via.
    // A palletizer (Pal1) with two machines of the type on its via, named as the palletizer names them:
    // Pal1_Via1_<Tipus>1 (id 11) over yesterday's two shifts, 8:00-18:00, with a stop (alarm 5), a format change and
    // a wait (alarm 7), the counter going 100 -> 900 (800) and product 1 then 2;
    // Pal1_Via1_<Tipus>2 (id 12) with a row nine days before its last day, its counter going 10 -> 90 (80) that day.
    // The shifts: Mati 6:00-14:00 and Tarda 14:00-22:00.
    public abstract class MaquinesVia
    {
        public static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // The figures the type shows (under the class Classe) for those rows: its counter, or the running time for
        // types whose counter is not kept from the period's first row (their PDF's figure given).
        public class Xifres
        {
            /// <summary>
            /// Dia and Segona are the figures for the last day of machines 1 and 2. Tarda is for
            /// the cookie period from 14:00 to 18:00. Parcial is for ParcialInici to ParcialFinal.
            /// Matins and Tardes are for the two shifts. Abans and Llarg are for the limit periods.
            /// Pdf is text the report must contain.
            /// </summary>
            public string Classe, Dia, Segona, Tarda, Parcial, Matins, Tardes, Abans, Llarg, Pdf;
            public double ParcialInici, ParcialFinal;

            /// <summary>
            /// Counter figures are the last reading minus the first within the period. The 13:00
            /// row (400) is included where a period starts at 14:00: Tarda and Parcial are 900 −
            /// 400 = 500, Matins is 700 − 100 = 600, and Tardes is 900 − 700 = 200.
            /// </summary>
            public static Xifres Comptador(string classe) => new Xifres
            {
                Classe = classe, Dia = "800", Segona = "80", Tarda = "500", ParcialInici = 14, ParcialFinal = 18, Parcial = "500",
                Matins = "600", Tardes = "200", Abans = "300", Llarg = "80", Pdf = "Caixes totals: 800"
            };

            /// <summary>
            /// Running time sums the rows in state 4. On the day these are 2 + 2.5 + 2 + 1.5 = 8 h.
            /// Machine 2 has 2 + 6.5 = 8.5 h. Mati counts the 14:00 row, giving 2 + 2.5 + 2 = 6.5
            /// h, and Tarda gives 2 + 1.5 = 3.5 h.
            /// </summary>
            public static Xifres TempsFuncionament(string abans, string pdf = "Temps total de funcionament: 8h 0min 0s") => new Xifres
            {
                Classe = "temps-funcionament", Dia = "8h 0min 0s", Segona = "8h 30min 0s", Tarda = "3h 30min 0s",
                ParcialInici = 9, ParcialFinal = 13, Parcial = "3h 30min 0s", // 9:00-10:00 i 10:30-13:00
                Matins = "6h 30min 0s", Tardes = "3h 30min 0s", Abans = abans, Llarg = "8h 30min 0s",
                Pdf = pdf
            };
        }

        /// <summary>
        /// comptador or producte may be null; in that case, Fila inserts the rows without that
        /// column.
        /// </summary>
        readonly string tipus, info, comptador, producte;
        readonly Xifres x;

        protected MaquinesVia(string tipus, string info, string comptador, string producte, Xifres xifres)
        {
            this.tipus = tipus; this.info = info; this.comptador = comptador; this.producte = producte; x = xifres;
        }

        /// <summary>
        /// The user's name begins with the lowercased type, so each type's facts sign in as their
        /// own user.
        /// </summary>
        string Usuari(string fabrica) => tipus.ToLower() + "@" + fabrica + ".example";

        /// <summary>
        /// Ids 11, 12 and 13 map to the names ending in 1, 2 and 3.
        /// </summary>
        string AdrecaPagina(int id) => "/" + tipus + "/" + tipus + "BaseView?nomMaquina=Pal1_Via1_" + tipus + (id - 10) + "&idMaquina=" + id;

        string AdrecaParcial(int id, DateTime inici, DateTime final, int torn = 0) =>
            "/" + tipus + "/" + tipus + "Partial?" + Dades.Periode("Pal1_Via1_" + tipus + (id - 10), id, inici, final, torn);

        (string connexio, int mati, int tarda) Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica(Usuari(fabrica), fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Pal1", "Paletitzador");
            Dades.CrearSubMaquina(connexio, 11, "Pal1_Via1_" + tipus + "1", tipus, 1);
            Dades.CrearSubMaquina(connexio, 12, "Pal1_Via1_" + tipus + "2", tipus, 1);
            Lloc.Sql(connexio, "INSERT INTO [Info_" + info + "_Alarmes] (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (5, 'Cinta', 'Cinta', 'Belt', 'Encallament', 'Atasco', 'Jam')");
            Lloc.Sql(connexio, "INSERT INTO [Info_" + info + "_Alarmes] (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Porta', 'Puerta', 'Door', 'Porta oberta', 'Puerta abierta', 'Door open')");
            var mati = Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            var tarda = Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            // Dades.Estat gives state 4 rows InfoId 1. alarma is 0 where the row has no alarm.
            void Fila(int k, double hora, double hores, int estat, int alarma, int valor, int prod)
            {
                var altres = new List<(string, object)>();
                if (comptador != null) altres.Add((comptador, valor));
                if (producte != null) altres.Add((producte, prod));
                Dades.Estat(connexio, "Pal1_Via1_" + tipus + k, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, altres.ToArray());
            }
            // Machine 1: running from 8:00 to 10:00, an alarm 5 stop until 10:30, running until
            // 13:00, and the state 5 row from 13:00 to 14:00. That row switches to product 2. Then
            // it runs, has the alarm 7 wait from 16:00 to 16:30, and runs until 18:00.
            Fila(1, 8, 2, 4, 0, 100, 1);
            Fila(1, 10, 0.5, 2, 5, 150, 1);
            Fila(1, 10.5, 2.5, 4, 0, 400, 1);
            Fila(1, 13, 1, 5, 0, 400, 2);
            Fila(1, 14, 2, 4, 0, 700, 2);
            Fila(1, 16, 0.5, 1, 7, 700, 2);
            Fila(1, 16.5, 1.5, 4, 0, 900, 2);
            Dades.Cadencia(connexio, "Pal1_Via1_" + tipus + "1", Ahir.AddHours(8), 1.5);
            Dades.Cadencia(connexio, "Pal1_Via1_" + tipus + "1", Ahir.AddHours(14), 2.5);
            // The row nine days back lies outside the seven days that Llarg keeps, so Llarg and
            // Segona both use only yesterday's rows from 10 to 90.
            Fila(2, -9 * 24 + 6, 1, 4, 0, 5, 3);
            Fila(2, 7, 2, 4, 0, 10, 3);
            Fila(2, 9, 0.5, 2, 5, 50, 3);
            Fila(2, 9.5, 6.5, 4, 0, 90, 3);
            return (connexio, mati, tarda);
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaOElPeriodeDeLesGaletes()
        {
            var fabrica = "F_" + tipus + "Pagina";
            Crear(fabrica);
            var galetes = new CookieContainer();
            var navegador = await Dades.Entrar(Usuari(fabrica), fabrica, galetes: galetes);

            var pagina = await navegador.GetStringAsync(AdrecaPagina(11));
            Assert.Contains("<h1>Pal1_Via1_" + tipus + "1</h1>", pagina);
            Assert.Contains("action=\"/" + tipus + "/" + tipus + "Partial\"", pagina);
            Assert.Equal(x.Dia, Dades.Valor(pagina, x.Classe));
            // The two alarms are 5 at 10:00 and 7 at 16:00.
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("Porta oberta", pagina);
            Assert.Contains("<td>88,89</td>", pagina); // disponibilitat: 8 h funcionant de 9 h disponibles
            Assert.Equal(x.Segona, Dades.Valor(await navegador.GetStringAsync(AdrecaPagina(12)), x.Classe));

            // The cookies go into the container the browser was built with, so the next request
            // carries them and the page shows 14:00 to 18:00 instead of the last day. Only alarm 7
            // falls in that window.
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir.AddHours(14))));
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(18))));
            var tarda = await navegador.GetStringAsync(AdrecaPagina(11));
            Assert.Equal(x.Tarda, Dades.Valor(tarda, x.Classe));
            Assert.Equal("1", Dades.Valor(tarda, "numero-alarmes"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var fabrica = "F_" + tipus + "Parcial";
            var (_, mati, tarda) = Crear(fabrica);
            var navegador = await Dades.Entrar(Usuari(fabrica), fabrica);
            async Task<string> Parcial(double inici, double final, int torn) =>
                await navegador.GetStringAsync(AdrecaParcial(11, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            Assert.Equal(x.Parcial, Dades.Valor(await Parcial(x.ParcialInici, x.ParcialFinal, 0), x.Classe));
            // Encallament is alarm 5 at 10:00, which lies in Mati. Tardes holds only alarm 7.
            var matins = await Parcial(0, 23, mati);
            Assert.Equal(x.Matins, Dades.Valor(matins, x.Classe)); // 8:00 a 14:00, la fila de les 14:00 inclosa
            Assert.Contains("Encallament", matins);
            var tardes = await Parcial(0, 23, tarda);
            Assert.Equal(x.Tardes, Dades.Valor(tardes, x.Classe));
            Assert.Equal("1", Dades.Valor(tardes, "numero-alarmes"));
            Assert.DoesNotContain("Encallament", tardes);
        }

        // Each product's share of the alarms: with the format change at 13:00 made a third alarm (5), on product 2.
        [Fact]
        public async Task CadaProducteTeLaSevaPartDeLesAlarmes()
        {
            var fabrica = "F_" + tipus + "AlarmesProducte";
            var (connexio, _, _) = Crear(fabrica);
            // The format change becomes a third alarm 5. This gives product 1 one alarm (10:00)
            // and product 2 two alarms (13:00 and 16:00): 1/3 = 33,33 and 2/3 = 66,67.
            Lloc.Sql(connexio, "UPDATE [Pal1_Via1_" + tipus + "1] SET EstatId = 2, AlarmaId = 5 WHERE EstatId = 5");
            var navegador = await Dades.Entrar(Usuari(fabrica), fabrica);

            var parcial = await navegador.GetStringAsync(AdrecaParcial(11, Ahir, Ahir.AddHours(23)));
            // The search starts from the per-product alarm table, so cells earlier in the partial
            // cannot match.
            var taula = parcial.Substring(parcial.IndexOf("class=\"productes-alarma\""));
            Assert.Contains("<td class=\"quantitat\">1</td><td>33,33</td>", taula);
            Assert.Contains("<td class=\"quantitat\">2</td><td>66,67</td>", taula);
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            var fabrica = "F_" + tipus + "Pdf";
            Crear(fabrica);
            var navegador = await Dades.Entrar(Usuari(fabrica), fabrica);

            var resposta = await navegador.GetAsync("/" + tipus + "/GenerarPDF?" + Dades.Periode("Pal1_Via1_" + tipus + "1", 11, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("attachment;", string.Join("", resposta.Content.Headers.GetValues("Content-Disposition")));
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Pal1_Via1_" + tipus + "1", text);
            Assert.Contains(x.Pdf, text);
            // The single format change is the state 5 row at 13:00.
            Assert.Contains("Canvis de format : 1", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var fabrica = "F_" + tipus + "Limits";
            var (connexio, _, _) = Crear(fabrica);
            // Machine 13 has no rows at all.
            Dades.CrearSubMaquina(connexio, 13, "Pal1_Via1_" + tipus + "3", tipus, 1);
            var navegador = await Dades.Entrar(Usuari(fabrica), fabrica);
            var ca = new CultureInfo("ca-ES");

            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(AdrecaPagina(13)));
            // Machine 1's last row ends at 18:00, so 20:00 to 22:00 holds no rows.
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(AdrecaParcial(11, Ahir.AddHours(20), Ahir.AddHours(22))));

            // Abans de la primera fila: el període comença a la primera fila
            var abans = await navegador.GetStringAsync(AdrecaParcial(11, Ahir.AddDays(-1), Ahir.AddHours(12)));
            // A space follows the start, so the check fails if the period starts at a time other
            // than 8:00 yesterday.
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal(x.Abans, Dades.Valor(abans, x.Classe));

            // Més de set dies: els darrers set dies, sense la fila antiga
            var llarg = await navegador.GetStringAsync(AdrecaParcial(12, Ahir.AddDays(-12), Ahir.AddDays(1)));
            // Only the short date is compared, because the seven days count back from now.
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal(x.Llarg, Dades.Valor(llarg, x.Classe));
        }
    }
}
