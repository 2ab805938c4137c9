/*
 * Checks the transfer dashboard, partial view and PDF download through direct HTTP requests,
 * reading figures with Dades.Valor. Crear builds a factory with two transfers, a jam alarm text
 * and two shifts, Mati 6–14 h and Tarda 14–22 h. It writes hourly rows whose counters grow with
 * the hour and with each machine's factor k. Each test logs in as the factory's transfer user and
 * asks for a period given in hours after Ahir. The expected figures are counter differences across
 * the rows that the period covers.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The transfer's dashboard, its period and shift partial and its PDF action.
    [Collection("Lloc")]
    public class TransferTests
    {
        /// <summary>
        /// Every period below is built by adding hours to this midnight.
        /// </summary>
        static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        // Two transfers over yesterday's two shifts, hourly rows from 8 h to 17 h (counters ×1 and ×2),
        // two jam alarms; Transfer2 also has a row nine days before.
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("transfer@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Transfer1", "Transfer", magatzems: 2);
            Dades.CrearMaquina(connexio, 2, "Transfer2", "Transfer", magatzems: 2);
            Lloc.Sql(connexio, "INSERT INTO Info_Transfers_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Palet', 'Palet', 'Pallet', 'Palet encallat', 'Palet atascado', 'Pallet jammed')");
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            // All counters come from n: simple picks and drops are n, double ones are n / 2 in
            // integer division, manoeuvres are 3n and pallets are n.
            void Fila(string nom, double hora, int estat, int alarma, int n) => Dades.Estat(connexio, nom, Ahir.AddHours(hora), TimeSpan.FromHours(1), estat, alarma,
                ("AgafadesSimples", n), ("DeixadesSimples", n), ("AgafadesDobles", n / 2), ("DeixadesDobles", n / 2), ("Maniobres", 3 * n), ("PaletsTotals", n));
            foreach (var (nom, k) in new[] { ("Transfer1", 1), ("Transfer2", 2) })
                foreach (var h in new[] { 8, 9, 10, 11, 12, 15, 16, 17 })
                {
                    // Hours 10 and 16 get state 2 with alarm 7, hour 12 gets state 1 and the rest
                    // get state 4. With n = 10·h·k, Transfer1 runs from 80 to 170 and Transfer2
                    // from 160 to 340, and hours 13 and 14 have no row.
                    Fila(nom, h, h == 10 || h == 16 ? 2 : h == 12 ? 1 : 4, h == 10 || h == 16 ? 7 : 0, 10 * h * k);
                    Dades.Cadencia(connexio, nom, Ahir.AddHours(h), h);
                }
            // This row lies nine days back with n = 5, and the long-period test expects it to be
            // left out.
            Fila("Transfer2", -9 * 24 + 8, 4, 0, 5);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElPeriodeDeLesGaletes()
        {
            Crear("F_TransferPagina");
            var galetes = new CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("inici", Dades.Data(Ahir)));
            // The base view takes its period from these two cookies, yesterday from 0 h to 23 h.
            galetes.Add(new Uri(Lloc.Adreca), new Cookie("final", Dades.Data(Ahir.AddHours(23))));
            var navegador = await Dades.Entrar("transfer@F_TransferPagina.example", "F_TransferPagina", galetes: galetes);

            var pagina = await navegador.GetStringAsync("/Transfer/TransferBaseView?nomMaquina=Transfer1&idMaquina=1");
            Assert.Contains("<h1>Transfer1</h1>", pagina);
            Assert.Contains("action=\"/Transfer/TransferPartial\"", pagina);
            // Pallets are 170 − 80 = 90 and manoeuvres are 510 − 240 = 270, from the 8 h row to
            // the 17 h row. The 2 alarms are the rows at hours 10 and 16.
            Assert.Equal("90", Dades.Valor(pagina, "palets-totals"));
            Assert.Equal("270", Dades.Valor(pagina, "maniobres"));
            Assert.Equal("2", Dades.Valor(pagina, "numero-alarmes"));
            Assert.Contains("Palet encallat", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            var segona = await navegador.GetStringAsync("/Transfer/TransferBaseView?nomMaquina=Transfer2&idMaquina=2");
            // Transfer2's doubled counters give 340 − 160 = 180.
            Assert.Equal("180", Dades.Valor(segona, "palets-totals"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            Crear("F_TransferParcial");
            var navegador = await Dades.Entrar("transfer@F_TransferParcial.example", "F_TransferParcial");
            async Task<string> Parcial(double inici, double final, int torn) => await navegador.GetStringAsync(
                "/Transfer/TransferPartial?" + Dades.Periode("Transfer1", 1, Ahir.AddHours(inici), Ahir.AddHours(final), torn));

            // The 9 h row overlaps 9.5 h, so the window spans counters 90 to 110, giving 20.
            Assert.Equal("20", Dades.Valor(await Parcial(9.5, 11.5, 0), "palets-totals"));
            // Shift 1 covers the rows from 8 h to 12 h: 120 − 80 = 40 pallets, plus the 10 h
            // alarm.
            var mati = await Parcial(0, 23, 1);
            Assert.Equal("40", Dades.Valor(mati, "palets-totals"));
            Assert.Equal("1", Dades.Valor(mati, "numero-alarmes"));
            // Shift 2 covers the rows from 15 h to 17 h: 170 − 150 = 20 pallets and 510 − 450 = 60
            // manoeuvres. The 16 h row's state 2 appears as data-estat.
            var tarda = await Parcial(0, 23, 2);
            Assert.Equal("20", Dades.Valor(tarda, "palets-totals"));
            Assert.Equal("60", Dades.Valor(tarda, "maniobres"));
            Assert.Contains("data-estat=\"2\"", tarda);
        }

        [Fact]
        public async Task ElPdfEsUnAdjuntAmbElsPaletsDelPeriode()
        {
            Crear("F_TransferPdf");
            var navegador = await Dades.Entrar("transfer@F_TransferPdf.example", "F_TransferPdf");

            var resposta = await navegador.GetAsync("/Transfer/GenerarPDF?" + Dades.Periode("Transfer1", 1, Ahir, Ahir.AddHours(23)));
            Assert.Equal("application/pdf", resposta.Content.Headers.ContentType.MediaType);
            // The report comes as an attachment whose file name starts with Informe_ followed by
            // the machine name.
            Assert.Contains("attachment;filename=Informe_Transfer1_", resposta.Content.Headers.ToString());
            var text = Dades.TextPdf(await resposta.Content.ReadAsByteArrayAsync());
            Assert.Contains("Transfer1", text);
            Assert.Contains("Palets totals: 90", text);
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var connexio = Crear("F_TransferLimits");
            Dades.CrearMaquina(connexio, 3, "Transfer3", "Transfer");
            var navegador = await Dades.Entrar("transfer@F_TransferLimits.example", "F_TransferLimits");
            var ca = new CultureInfo("ca-ES");

            // Transfer3 has no rows and Transfer1 has none between 20 h and 22 h, so both
            // responses show the no-data marker.
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync("/Transfer/TransferBaseView?nomMaquina=Transfer3&idMaquina=3"));
            Assert.Contains("class=\"sense-dades\"", await navegador.GetStringAsync(
                "/Transfer/TransferPartial?" + Dades.Periode("Transfer1", 1, Ahir.AddHours(20), Ahir.AddHours(22))));

            var abans = await navegador.GetStringAsync("/Transfer/TransferPartial?" + Dades.Periode("Transfer1", 1, Ahir.AddDays(-1), Ahir.AddHours(23)));
            // When the request starts a day earlier, the shown period starts at the first row, 8 h
            // yesterday, and the total is still 90.
            Assert.StartsWith(Ahir.AddHours(8).ToString(ca) + " ", Dades.Valor(abans, "periode-dades"));
            Assert.Equal("90", Dades.Valor(abans, "palets-totals"));

            var llarg = await navegador.GetStringAsync("/Transfer/TransferPartial?" + Dades.Periode("Transfer2", 2, Ahir.AddDays(-12), Ahir.AddDays(1)));
            // A 13-day request for Transfer2 is cut to start seven days before now, which drops
            // the row nine days back, so pallets stay at 180.
            Assert.StartsWith(DateTime.Now.AddDays(-7).ToString("d", ca) + " ", Dades.Valor(llarg, "periode-dades"));
            Assert.Equal("180", Dades.Valor(llarg, "palets-totals"));
        }
    }
}
