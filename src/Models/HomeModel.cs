using System.Collections.Generic;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Model del sinòptic de la línia: cada màquina amb la seva informació de les darreres 24 hores
    /// </summary>
    public class HomeModel
    {
        public List<LiniaModel.Maquina> LlistaMaquines { get; set; } = new List<LiniaModel.Maquina>();

        public List<InformacioMaquina24Hores> LlistaInformacio { get; set; } = new List<InformacioMaquina24Hores>();

        public List<PosicioBotons> LlistaBotons { get; set; } = new List<PosicioBotons>();

        /// <summary>
        ///     Resum de l'estat d'una màquina en les darreres 24 hores
        /// </summary>
        public class InformacioMaquina24Hores
        {
            public string Nom { get; set; }

            public string Estat { get; set; }

            public bool Desconegut { get; set; }

            public bool Esperant { get; set; }

            public bool Aturat { get; set; }

            public bool Restablint { get; set; }

            public bool Funcionament { get; set; }

            public bool CanviDeFormat { get; set; }

            public bool Interromput { get; set; }

            public bool Retingut { get; set; }

            public int NumeroAlarmes { get; set; }

            public double Cadencia { get; set; }

            public int ProductesTotals { get; set; }

            public string ProducteActual { get; set; }

            public string HoraActualitzacio { get; set; }

            public string UrlAxxon { get; set; }
        }

        /// <summary>
        ///     Posició del botó d'una màquina al sinòptic de la línia (CFG_Botons)
        /// </summary>
        public class PosicioBotons
        {
            public int X { get; set; }

            public int Y { get; set; }

            public string NomMaquina { get; set; }
        }
    }
}
