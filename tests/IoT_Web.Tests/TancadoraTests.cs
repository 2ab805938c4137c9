using System;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The case sealer's dashboard, its period and shift partial and its PDF report.
    [Collection("Lloc")]
    public class TancadoraTests
    {
        static readonly DateTime Ahir = Dades.Ahir;

        // Two sealers: Tancadora1 over yesterday's two shifts (700 boxes, one tape alarm, a format change),
        // Tancadora2 with a row nine days before its last day (80 boxes on its last day).
        static string Crear(string fabrica)
        {
            var connexio = Dades.CrearFabricaDelTipus("Tancadora", fabrica);
            Lloc.Sql(connexio, "INSERT INTO Info_Tancadores_Alarmes (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (12, 'Cinta', 'Cinta', 'Tape', 'Falta cinta', 'Falta cinta', 'Tape missing')");
            void T1(double hora, double hores, int estat, int alarma, int caixes, int caixa) => Dades.Estat(connexio, "Tancadora1",
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", caixa));
            // The day's boxes are last minus first: 800 - 100 = 700.
            T1(6, 4, 4, 0, 100, 1);
            T1(10, 1, 2, 12, 300, 1);
            T1(11, 4, 4, 0, 500, 2);
            T1(15, 0.5, 5, 0, 500, 2);
            T1(15.5, 1.5, 4, 0, 800, 2);
            Dades.Cadencia(connexio, "Tancadora1", Ahir.AddHours(6), 1.5);
            Dades.Cadencia(connexio, "Tancadora1", Ahir.AddHours(15.5), 3.5);
            void T2(double hora, double hores, int estat, int alarma, int caixes) => Dades.Estat(connexio, "Tancadora2",
                Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, ("CaixesTotals", caixes), ("CaixaId", 7));
            // Nine days back, so only the last day counts: 90 - 10 = 80.
            T2(-9 * 24 + 6, 1, 4, 0, 5);
            T2(7, 2, 4, 0, 10);
            T2(9, 0.5, 2, 12, 50);
            T2(9.5, 6.5, 4, 0, 90);
            return connexio;
        }

        [Fact]
        public async Task LaPaginaMostraElDarrerDiaDeCadaMaquina()
        {
            var navegador = await Dades.Entrar("F_TancadoraPagina", Crear);
            var pagina = await Dades.Pagina(navegador, "Tancadora");
            Dades.Xifres(pagina, ("caixes-totals", "700"), ("canvis-format", "1"), ("numero-alarmes", "1"));
            Assert.Contains("Falta cinta", pagina);
            Assert.Contains("<td>95</td>", pagina); // disponibilitat: 9 h 30 min funcionant de 10 h disponibles
            Dades.Xifres(await Dades.Pagina(navegador, "Tancadora", 2), ("caixes-totals", "80"));

            // Only the start of a period chosen before (its end cookie gone): the page still shows the last day.
            var galetes = new System.Net.CookieContainer();
            galetes.Add(new Uri(Lloc.Adreca), new System.Net.Cookie("inici", Dades.Data(Ahir)));
            var nomesInici = await Dades.Entrar("usuari@F_TancadoraPagina.example", "F_TancadoraPagina", galetes: galetes);
            Dades.Xifres(await Dades.Pagina(nomesInici, "Tancadora"), ("caixes-totals", "700"));
        }

        [Fact]
        public async Task LaParcialMostraElPeriodeIElTornDemanats()
        {
            var navegador = await Dades.Entrar("F_TancadoraParcial", Crear);
            Task<string> Parcial(double inici, double final, int torn = 0) => Dades.Parcial(navegador, "Tancadora", inici, final, torn);
            // The rows from 6 h to 11 h overlap 9 h to 12 h: 500 - 100 = 400.
            Dades.Xifres(await Parcial(9, 12), ("caixes-totals", "400"));
            // Shift 1 holds the rows from 6 h to 11 h: 500 - 100 = 400 boxes and the 10 h alarm.
            Dades.Xifres(await Parcial(0, 23, 1), ("caixes-totals", "400"), ("numero-alarmes", "1"));
            // Shift 2 holds the 15 h and 15.5 h rows: 800 - 500 = 300 boxes and no alarm.
            Dades.Xifres(await Parcial(0, 23, 2), ("caixes-totals", "300"), ("numero-alarmes", "0"), ("canvis-format", "1"));
            // A night shift, 14:00 to 2:00, holds the afternoon's rows.
            var nit = Dades.Torn(Dades.Connexio("F_TancadoraParcial"), "Nit", TimeSpan.FromHours(14), TimeSpan.FromHours(2));
            Dades.Xifres(await Parcial(0, 23, nit), ("caixes-totals", "300"), ("canvis-format", "1"));
        }

        // The report names the user's factory, not the first one of the users database.
        [Fact]
        public async Task ElPdfEsDescarregaAmbLesXifresDelPeriode()
        {
            // Another factory made first: a report that took the first factory would name it
            // instead of F_TancadoraPdf.
            Crear("F_AltraTancadora");
            await Dades.Pdf(await Dades.Entrar("F_TancadoraPdf", Crear), "Tancadora", "F_TancadoraPdf", "Caixes totals: 700", "Canvis de format : 1");
        }

        // A machine whose tables the README's exec mode (another process) creates while the site runs, after the site has
        // served the factory's pages, shows its rows without a restart.
        [Fact]
        public async Task UnaMaquinaAfegidaAmbElLlocEnMarxaMostraLesSevesFiles()
        {
            var navegador = await Dades.Entrar("F_TancadoraAfegida", Crear);
            // This first visit serves the factory's page before Tancadora3's tables exist.
            await Dades.Pagina(navegador, "Tancadora");
            var connexio = Dades.Connexio("F_TancadoraAfegida");
            Lloc.Sql(connexio, "INSERT INTO CFG_Maquines (Id, Nom, Linia, Tipus, Conjunt, Magatzems, ca, es, en) VALUES (3, 'Tancadora3', 1, 7, 0, 1, 'Tancadora3', 'Tancadora3', 'Tancadora3')");
            // The tables come from the machine's SQL script, run by another process and not by the
            // site.
            Lloc.Exec("F_TancadoraAfegida", "--file src/App_Data/Maquines/Tancadora.sql --var Nom=Tancadora3");
            Dades.Estat(connexio, "Tancadora3", Ahir.AddHours(6), TimeSpan.FromHours(2), 4, 0, ("CaixesTotals", 10), ("CaixaId", 1));
            Dades.Estat(connexio, "Tancadora3", Ahir.AddHours(8), TimeSpan.FromHours(2), 4, 0, ("CaixesTotals", 70), ("CaixaId", 1));
            // Last minus first of its two rows: 70 - 10 = 60.
            Dades.Xifres(await Dades.Pagina(navegador, "Tancadora", 3), ("caixes-totals", "60"));
        }

        [Fact]
        public async Task PeriodesSenseFilesAbansDeLaPrimeraOMesLlargsDeSetDies()
        {
            var (abans, llarg) = await Dades.Limits("Tancadora", Crear, 3, (1, 20, 22), 12);
            Dades.Xifres(abans, ("caixes-totals", "400"));
            Dades.Xifres(llarg, ("caixes-totals", "80"));
        }
    }
}
