using System;
using System.Collections.Generic;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Correu programat amb l'informe d'una màquina (CI_Correus)
    /// </summary>
    public class CorreuElectronic
    {
        public int Id { get; set; }

        /// <summary>
        ///     Nom de la màquina de l'informe
        /// </summary>
        public string Nom { get; set; }

        public string NomTraduit { get; set; }

        public string CorreuReceptor { get; set; }

        public string CorreuReceptorCC { get; set; }

        public List<string> ReceptorsCC { get; set; }

        /// <summary>
        ///     Idioma de l'informe (ca, es, en)
        /// </summary>
        public string Idioma { get; set; }

        public string IdiomaTraduit { get; set; }

        public bool Catala { get; set; }

        public bool Espanyol { get; set; }

        public bool Angles { get; set; }

        /// <summary>
        ///     Segons, minuts i hora de l'enviament, separats per espais
        /// </summary>
        public string HoraEnviament { get; set; }

        /// <summary>
        ///     Dies de la setmana de l'enviament (MON,TUE,...)
        /// </summary>
        public string DiaSetmana { get; set; }

        /// <summary>
        ///     Programació de l'enviament: "segons minuts hora ? * dies *"
        /// </summary>
        public string Enviament { get; set; }

        public TimeSpan TimeEnviament { get; set; }

        public TimeSpan IniciInforme { get; set; }

        public TimeSpan FinalInforme { get; set; }

        public bool Dilluns { get; set; }

        public bool Dimarts { get; set; }

        public bool Dimecres { get; set; }

        public bool Dijous { get; set; }

        public bool Divendres { get; set; }

        public bool Dissabte { get; set; }

        public bool Diumenge { get; set; }

        public bool TotesSubmaquines { get; set; }

        public List<string> LlistaNomSubmaquina { get; set; }
    }
}
