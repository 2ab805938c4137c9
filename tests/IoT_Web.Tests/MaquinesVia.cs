using System;
using System.Collections.Generic;

namespace IoT_Web.Tests
{
    // A palletizer (Pal1) with two machines of one type on its via, named as the palletizer names them:
    // Pal1_Via1_<Tipus>1 (id 11) over yesterday's two shifts, 8:00-18:00, with a stop (alarm 5), a format change and
    // a wait (alarm 7), the counter going 100 -> 900 (800) and product 1 then 2;
    // Pal1_Via1_<Tipus>2 (id 12) with a row nine days before its last day, its counter going 10 -> 90 (80) that day.
    // The shifts: Mati 6:00-14:00 and Tarda 14:00-22:00.
    public static class MaquinesVia
    {
        public static readonly DateTime Ahir = DateTime.Today.AddDays(-1);

        public static (string connexio, int mati, int tarda) Crear(string fabrica, string tipus, string info, string comptador, string producte)
        {
            var connexio = Dades.CrearFabrica(tipus.ToLower() + "@" + fabrica + ".example", fabrica, "Linia 1");
            Dades.CrearMaquina(connexio, 1, "Pal1", "Paletitzador");
            Dades.CrearSubMaquina(connexio, 11, "Pal1_Via1_" + tipus + "1", tipus, 1);
            Dades.CrearSubMaquina(connexio, 12, "Pal1_Via1_" + tipus + "2", tipus, 1);
            Lloc.Sql(connexio, "INSERT INTO [Info_" + info + "_Alarmes] (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (5, 'Cinta', 'Cinta', 'Belt', 'Encallament', 'Atasco', 'Jam')");
            Lloc.Sql(connexio, "INSERT INTO [Info_" + info + "_Alarmes] (Id, grup_ca, grup_es, grup_en, ca, es, en) VALUES (7, 'Porta', 'Puerta', 'Door', 'Porta oberta', 'Puerta abierta', 'Door open')");
            var mati = Dades.Torn(connexio, "Mati", TimeSpan.FromHours(6), TimeSpan.FromHours(14));
            var tarda = Dades.Torn(connexio, "Tarda", TimeSpan.FromHours(14), TimeSpan.FromHours(22));
            void Fila(int k, double hora, double hores, int estat, int alarma, int valor, int prod)
            {
                var altres = new List<(string, object)>();
                if (comptador != null) altres.Add((comptador, valor));
                if (producte != null) altres.Add((producte, prod));
                Dades.Estat(connexio, "Pal1_Via1_" + tipus + k, Ahir.AddHours(hora), TimeSpan.FromHours(hores), estat, alarma, altres.ToArray());
            }
            Fila(1, 8, 2, 4, 0, 100, 1);
            Fila(1, 10, 0.5, 2, 5, 150, 1);
            Fila(1, 10.5, 2.5, 4, 0, 400, 1);
            Fila(1, 13, 1, 5, 0, 400, 2);
            Fila(1, 14, 2, 4, 0, 700, 2);
            Fila(1, 16, 0.5, 1, 7, 700, 2);
            Fila(1, 16.5, 1.5, 4, 0, 900, 2);
            Dades.Cadencia(connexio, "Pal1_Via1_" + tipus + "1", Ahir.AddHours(8), 1.5);
            Dades.Cadencia(connexio, "Pal1_Via1_" + tipus + "1", Ahir.AddHours(14), 2.5);
            Fila(2, -9 * 24 + 6, 1, 4, 0, 5, 3);
            Fila(2, 7, 2, 4, 0, 10, 3);
            Fila(2, 9, 0.5, 2, 5, 50, 3);
            Fila(2, 9.5, 6.5, 4, 0, 90, 3);
            return (connexio, mati, tarda);
        }
    }
}
