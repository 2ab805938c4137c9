/*
 * Drives the Correu actions against a factory with two machines, Tancadora1 and Entrada2. New
 * reports go through the form, while the edit and delete tests insert rows straight into
 * CI_Correus with Correu. Files flattens the table for one exact comparison, and Avisat reads the
 * flag the web actions raise for the mail service. The posted weekdays and send time are stored as
 * a schedule string, and one form can fan out into a row for each machine and language chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    // The reports e-mailed by the factory's mail service (CI_Correus): list, new, edit, delete.
    [Collection("Lloc")]
    public class CorreuTests
    {
        static async Task<(string connexio, HttpClient navegador)> Fabrica(string nom)
        {
            var email = "marta@" + nom.ToLower() + ".example";
            var connexio = Dades.CrearFabrica(email, nom, "Linia A");
            Dades.CrearMaquina(connexio, 1, "Tancadora1", "Tancadora");
            Dades.CrearMaquina(connexio, 2, "Entrada2", "Entrada");
            return (connexio, await Dades.Entrar(email, nom));
        }

        static Task<HttpResponseMessage> Enviar(HttpClient navegador, string accio, params string[] camps) =>
            navegador.PostAsync("/Correu/" + accio, new FormUrlEncodedContent(camps.Select(c => c.Split(new[] { '=' }, 2))
                .Select(c => new KeyValuePair<string, string>(c[0], c[1]))));

        /// <summary>
        /// Returns the new row's id as MAX(Id), read in the same batch; the report window is always
        /// 06:00 to 14:00.
        /// </summary>
        static int Correu(string connexio, string nom, string enviament, string receptor, string idioma) =>
            Convert.ToInt32(Lloc.Sql(connexio, "INSERT INTO CI_Correus (Nom, IniciInforme, FinalInforme, Enviament, CorreuReceptor, Idioma) VALUES (@n, @i, @f, @e, @r, @l); SELECT MAX(Id) FROM CI_Correus",
                ("@n", nom), ("@i", TimeSpan.FromHours(6)), ("@f", TimeSpan.FromHours(14)), ("@e", enviament), ("@r", receptor), ("@l", idioma))[0][0]);

        /// <summary>
        /// Columns are joined with ';' and rows, in id order, with '|'; a table with no rows gives
        /// "".
        /// </summary>
        static string Files(string connexio) => string.Join("|", Lloc.Sql(connexio,
            "SELECT Nom, IniciInforme, FinalInforme, Enviament, CorreuReceptor, Idioma FROM CI_Correus ORDER BY Id").Select(f => string.Join(";", f)));

        /// <summary>
        /// A direct insert through Correu leaves this flag false, so after a web action a true
        /// value shows that the action set it.
        /// </summary>
        static bool Avisat(string connexio) => (bool)Lloc.Sql(connexio, "SELECT Actualitzar FROM ActualitzarServei WHERE Id = 1")[0][0];

        [Fact]
        public async Task CrearDosCorreus()
        {
            var (connexio, navegador) = await Fabrica("F_CorreuNou");
            var formulari = await navegador.GetStringAsync("/Correu/CrearNouCorreu");
            // The form offers every machine as a choice, Entrada2 among them.
            Assert.Contains("name=\"LlistaNomSubmaquina\" value=\"Entrada2\"", formulari);

            // 07:30 on Monday and Wednesday is stored as "00 30 07 ? * MON,WED *": seconds,
            // minutes and hours first, and the days in the next-to-last place.
            var u = await Enviar(navegador, "CrearNouCorreu", "LlistaNomSubmaquina=Tancadora1", "IniciInforme=06:00", "FinalInforme=14:00",
                "TimeEnviament=07:30", "Dilluns=true", "Dimecres=true", "CorreuReceptor=a@correu.example", "Catala=true");
            Assert.Equal("/Correu", u.Headers.Location.OriginalString);
            Assert.True(Avisat(connexio));
            // All machines with two languages give four rows with the same schedule: Tancadora1
            // then Entrada2 for es, then the same pair for en.
            var dos = await Enviar(navegador, "CrearNouCorreu", "TotesSubmaquines=true", "IniciInforme=22:00", "FinalInforme=06:00",
                "TimeEnviament=06:15", "Divendres=true", "CorreuReceptor=b@correu.example", "Espanyol=true", "Angles=true");
            Assert.Equal(302, (int)dos.StatusCode);

            Assert.Equal("Tancadora1;06:00:00;14:00:00;00 30 07 ? * MON,WED *;a@correu.example;ca"
                + "|Tancadora1;22:00:00;06:00:00;00 15 06 ? * FRI *;b@correu.example;es|Entrada2;22:00:00;06:00:00;00 15 06 ? * FRI *;b@correu.example;es"
                + "|Tancadora1;22:00:00;06:00:00;00 15 06 ? * FRI *;b@correu.example;en|Entrada2;22:00:00;06:00:00;00 15 06 ? * FRI *;b@correu.example;en",
                Files(connexio));
            var llista = await navegador.GetStringAsync("/Correu");
            Assert.Contains("<td class=\"dies\">MON,WED</td>", llista);
            // Splitting on the receiver cell gives one piece more than the number of cells, hence
            // the minus one.
            Assert.Equal(4, llista.Split(new[] { "<td class=\"receptor\">b@correu.example</td>" }, StringSplitOptions.None).Length - 1);
            // The list names the language, HTML-encoded.
            Assert.Contains("<td class=\"idioma\">Angl&#232;s</td>", llista);
            // There are five rows in all, so the last has id 5.
            Assert.Contains("/Correu/EditarCorreu/5", llista);
        }

        [Fact]
        public async Task EditarUnCorreu()
        {
            var (connexio, navegador) = await Fabrica("F_CorreuEditat");
            var id = Correu(connexio, "Tancadora1", "00 30 07 ? * MON,WED *", "a@correu.example", "ca");
            var formulari = await navegador.GetStringAsync("/Correu/EditarCorreu/" + id);
            // The stored MON,WED schedule is read back as ticked boxes: Wednesday is checked and
            // Tuesday is not.
            Assert.Matches("checked=\"checked\"[^>]*id=\"Dimecres\"", formulari);
            Assert.DoesNotMatch("checked=\"checked\"[^>]*id=\"Dimarts\"", formulari);
            Assert.Contains("name=\"TimeEnviament\" step=\"1\" type=\"time\" value=\"07:30:00\"", formulari);
            Assert.Contains("<option selected=\"selected\" value=\"Tancadora1\">", formulari);

            // The edit posts the language code in Idioma and the machine in Nom, not the checkbox
            // fields of the create form.
            var desat = await Enviar(navegador, "ActualitzarCorreu", "Id=" + id, "Nom=Entrada2", "IniciInforme=05:00:00", "FinalInforme=13:00:00",
                "TimeEnviament=08:15:00", "Dimarts=true", "Divendres=true", "CorreuReceptor=c@correu.example", "Idioma=en");
            Assert.Equal("/Correu", desat.Headers.Location.OriginalString);
            Assert.Equal("Entrada2;05:00:00;13:00:00;00 15 08 ? * TUE,FRI *;c@correu.example;en", Files(connexio));
            Assert.True(Avisat(connexio));
            var llista = await navegador.GetStringAsync("/Correu");
            Assert.Contains("<td class=\"receptor\">c@correu.example</td>", llista);
            Assert.Contains("<td class=\"dies\">TUE,FRI</td>", llista);
        }

        [Fact]
        public async Task EliminarUnCorreu()
        {
            var (connexio, navegador) = await Fabrica("F_CorreuEliminat");
            var queda = Correu(connexio, "Tancadora1", "00 30 07 ? * MON *", "a@correu.example", "ca");
            var id = Correu(connexio, "Entrada2", "00 00 18 ? * SAT *", "b@correu.example", "es");

            var eliminat = await navegador.GetAsync("/Correu/EliminarCorreu/" + id);
            Assert.Equal("/Correu", eliminat.Headers.Location.OriginalString);
            // Only the deleted row goes; the other keeps all its fields.
            Assert.Equal("Tancadora1;06:00:00;14:00:00;00 30 07 ? * MON *;a@correu.example;ca", Files(connexio));
            Assert.True(Avisat(connexio));
            var llista = await navegador.GetStringAsync("/Correu");
            Assert.Contains("id=\"correu-" + queda + "\"", llista);
            Assert.DoesNotContain("b@correu.example", llista);
        }

        // A receiver left empty cannot be stored (CorreuReceptor NOT NULL): the action's catch gives the form again.
        [Fact]
        public async Task UnReceptorBuitTornaElFormulari()
        {
            var (connexio, navegador) = await Fabrica("F_CorreuBuit");
            var nou = await Enviar(navegador, "CrearNouCorreu", "LlistaNomSubmaquina=Tancadora1", "IniciInforme=06:00", "FinalInforme=14:00",
                "TimeEnviament=07:30", "Dilluns=true", "CorreuReceptor=", "Catala=true");
            Assert.Equal(200, (int)nou.StatusCode);
            Assert.Contains("<form action=\"/Correu/CrearNouCorreu\" method=\"post\">", await nou.Content.ReadAsStringAsync());
            Assert.Equal("", Files(connexio));
            Assert.False(Avisat(connexio));

            var id = Correu(connexio, "Tancadora1", "00 30 07 ? * MON *", "a@correu.example", "ca");
            var editat = await Enviar(navegador, "ActualitzarCorreu", "Id=" + id, "Nom=Entrada2", "IniciInforme=05:00:00", "FinalInforme=13:00:00",
                "TimeEnviament=08:15:00", "Dimarts=true", "CorreuReceptor=", "Idioma=en");
            Assert.Equal(200, (int)editat.StatusCode);
            var formulari = await editat.Content.ReadAsStringAsync();
            Assert.Contains("<form action=\"/Correu/ActualitzarCorreu\" method=\"post\">", formulari);
            // The returned form keeps the posted machine, while the stored row is left untouched.
            Assert.Contains("<option selected=\"selected\" value=\"Entrada2\">", formulari);
            Assert.Equal("Tancadora1;06:00:00;14:00:00;00 30 07 ? * MON *;a@correu.example;ca", Files(connexio));
            Assert.False(Avisat(connexio));
        }
    }
}
