/*
 * Runs the OEE calculation on fixed inputs and checks Sessio when no user session exists, plus a
 * night shift read from a factory's database.
 */
using System;
using System.Web;
using IoT_Web.InfoSessio;
using IoT_Web.OEE;
using Xunit;

namespace IoT_Web.Tests
{
    // The rules of the types every machine shares: OEE, and the session where there is none (Web API calls).
    [Collection("Lloc")]
    public class ReglesTests
    {
        /// <summary>
        /// The result is read only after CalcularOEE has run. duracio and disponible are in
        /// seconds; execucioMinuts is in minutes.
        /// </summary>
        static ResultOEE Oee(double duracio, double disponible, double execucioMinuts, int productes, int rebutjats, double capacitat)
        {
            var calcul = new CalculOEE(new DadesCalculOEE
            {
                DuracioTotal = duracio, TempsDisponible = disponible, TempsExecute = execucioMinuts,
                ProductesTotals = productes, ProductesRebutjats = rebutjats, CapaitatProductiva = capacitat
            });
            calcul.CalcularOEE();
            return calcul.Resultats;
        }

        [Fact]
        public void OeeDeDadesConegudes()
        {
            // 10 h of period, 8 h available, 6 h running at 10 products/min: 3 600 possible, 3 000 made, 300 rejected
            var r = Oee(36000, 28800, 360, 3000, 300, 10);
            // 360 min = 21 600 s of 28 800 s available gives 75; 3 000 of 360×10 = 3 600 possible
            // gives 83.33; 2 700 good of 3 000 gives 90; 0.75×0.8333×0.9 gives 56.25.
            Assert.Equal(75, r.Disponibilitat);
            Assert.Equal(83.33, r.Rendiment);
            Assert.Equal(90, r.Qualitat);
            Assert.Equal(56.25, r.General);
        }

        [Fact]
        public void OeeSenseTempsNiProductesEsZero()
        {
            // Cases with all zeros, with time but no products, and with products but no time or
            // capacity must each give 0 overall and no NaN.
            foreach (var r in new[] { Oee(0, 0, 0, 0, 0, 10), Oee(3600, 3600, 60, 0, 0, 10), Oee(3600, 0, 0, 50, 0, 0) })
            {
                Assert.Equal(0, r.General);
                Assert.False(double.IsNaN(r.Disponibilitat) || double.IsNaN(r.Rendiment) || double.IsNaN(r.Qualitat));
            }
        }

        [Fact]
        public void SenseSessioNoHiHaConnexioNiCameresITornEsElDia()
        {
            var sessio = new Sessio();
            Assert.Null(Sessio.GetConnexio());
            Assert.Null(sessio.GetEmail());
            Assert.Equal("", sessio.GetCameresMaquina("Entrada1"));
            // Without a session, shift 1 covers the whole day, 0:00 to 23:59:59.
            Assert.Equal(TimeSpan.Zero, sessio.IntervalTorn(1, out var final));
            Assert.Equal(new TimeSpan(23, 59, 59), final);
        }

        [Fact]
        public void UnTornDeNitAcabaAbansDeComencar()
        {
            var connexio = Dades.CrearFabrica("nit@regles.example", "F_ReglesNit", "Linia 1");
            var nit = Dades.Torn(connexio, "Nit", TimeSpan.FromHours(22), TimeSpan.FromHours(6));
            // Gives the code a current request while the shift is read; the finally clears it, so
            // the later tests again run without one.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(null));
            try
            {
                var sessio = new Sessio();
                sessio.SetConnexio(connexio);
                // The night shift's end, 6:00, comes back before its start, 22:00, unchanged.
                Assert.Equal(TimeSpan.FromHours(22), sessio.IntervalTorn(nit, out var final));
                Assert.Equal(TimeSpan.FromHours(6), final);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
