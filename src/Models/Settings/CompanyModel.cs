using System.Collections.Generic;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Model de la vista per escollir la fàbrica
    /// </summary>
    public class CompanyModel
    {
        public List<Companies> LlistaFabriques { get; set; }

        public CompanyModel(List<Companies> llistaFabriques)
        {
            LlistaFabriques = llistaFabriques;
        }

        /// <summary>
        ///     Fàbrica de l'usuari i la seva posició al mapa
        /// </summary>
        public class Companies
        {
            public string Name { get; set; }

            public string Continent { get; set; }

            public int X { get; set; }

            public int Y { get; set; }
        }
    }
}
