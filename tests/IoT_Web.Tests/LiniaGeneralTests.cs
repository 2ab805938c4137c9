/*
 * Checks the general line's dashboard, the parent page of its Conjunt machine, its partial and its
 * PDF, with rows that LiniaTests.InfeedIStrapex writes for each machine's infeed and strapex. Each
 * test signs in with yesterday's period from 0 to 23 h already in the cookies.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The general line's dashboard and parent page (sums of its infeeds and strapex), its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class LiniaGeneralTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // LiniaGeneral1 (its own table, an infeed and a strapex, ×1) and LiniaGeneral2 (Conjunt, ×2): see LiniaTests.InfeedIStrapex.
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabrica("usuari@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "LiniaGeneral1", "LiniaGeneral");
            Dades.CrearMaquina(connexio, 2, "LiniaGeneral2", "LiniaGeneral", conjunt: true);
            LiniaTests.InfeedIStrapex(connexio, "LiniaGeneral1", 1, 1, 1);
            // Each call takes submachine ids id and id + 1, so LiniaGeneral2 starts at 3; its k =
            // 2 doubles every counter.
            LiniaTests.InfeedIStrapex(connexio, "LiniaGeneral2", 2, 3, 2);
            Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            return connexio;
        }

        static Task<HttpClient> Entrar(string fabrica) => Dades.Entrar(fabrica, Crear, Dades.GaletesAhir());

        static Task<string> Parcial(HttpClient n, double inici, double final, int torn = 0) => Dades.Parcial(n, "LiniaGeneral", inici, final, torn);

        [Fact]
        public async Task LaPaginaILaDelConjuntSumenLesAlimentacionsIElsStrapex()
        {
            var n = await Entrar("F_LiniaGeneralPagina");

            var pagina = await Dades.Pagina(n, "LiniaGeneral");
            // With k = 1 the infeed grows from 80 to 170 on L1 and from 160 to 340 on L2, 90 + 180
            // = 270; rejected grow from 8 to 17, 9.
            Dades.Xifres(pagina, ("caixes-totals", "270"), ("rebuig-totals", "9"));
            Assert.Contains("<tr><th>L1</th><td>90</td><th>L2</th><td>180</td></tr>", pagina);
            Assert.Contains("Plotly.newPlot", pagina);

            var conjunt = await n.GetStringAsync("/LiniaGeneral/LiniaGeneralParentBaseView?nomMaquina=LiniaGeneral2&idMaquina=2");
            Dades.Xifres(conjunt, ("caixes-totals", "540"), ("rebuig-totals", "18"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var n = await Entrar("F_LiniaGeneralParcial");

            // Rows of 9, 10 and 11 h: L1 from 90 to 110 and L2 from 180 to 220 give 60, rejected 9
            // to 11 give 2. Shift 1 takes rows 8 to 12 (4 rejected); no rows from 20 h.
            Dades.Xifres(await Parcial(n, 9.5, 11.5), ("caixes-totals", "60"), ("rebuig-totals", "2"));
            Dades.Xifres(await Parcial(n, 0, 23, 1), ("rebuig-totals", "4"));
            Dades.Xifres(await Parcial(n, 20, 22), ("caixes-totals", "0"));
        }

        [Fact]
        public async Task ElPdfEsDescarregaAmbElNomIElPeriode() =>
            await Dades.Pdf(await Entrar("F_LiniaGeneralPdf"), "LiniaGeneral", "Inici: " + Ahir.ToString(new System.Globalization.CultureInfo("ca-ES")));
    }
}
