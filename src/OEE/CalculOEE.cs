using System;

namespace IoT_Web.OEE
{
    /// <summary>
    ///     Calcula l'OEE (Disponibilitat x Rendiment x Qualitat) a partir de les dades d'una màquina.
    ///     L'OEE general i l'intern es calculen igual: el que els diferencia és el temps disponible
    ///     que la màquina hi aporta (ObtenirDadesOEE o ObtenirDadesOEEIntern).
    ///     Els resultats són percentatges de 0 a 100 arrodonits a dos decimals.
    /// </summary>
    public class CalculOEE : ICalculOEE
    {
        private readonly DadesCalculOEE _dades;

        public ResultOEE Resultats { get; private set; }

        public CalculOEE(DadesCalculOEE dades)
        {
            _dades = dades ?? new DadesCalculOEE();
            Resultats = new ResultOEE();
        }

        /// <summary>
        ///     Calcula l'OEE general amb el temps disponible de la màquina
        /// </summary>
        public void CalcularOEE()
        {
            Resultats = Calcular();
        }

        /// <summary>
        ///     Calcula l'OEE intern amb el temps disponible intern de la màquina
        /// </summary>
        public void CalcularOEEIntern()
        {
            Resultats = Calcular();
        }

        private ResultOEE Calcular()
        {
            var resultat = new ResultOEE();

            // Sense interval no hi ha res a calcular
            if (_dades.DuracioTotal <= 0) return resultat;

            // TempsDisponible i DuracioTotal són segons; TempsExecute són minuts
            var tempsFuncionament = _dades.TempsExecute * 60;
            var disponibilitat = Fraccio(tempsFuncionament, _dades.TempsDisponible);

            // La capacitat productiva és en productes per minut
            var productesTeorics = _dades.TempsExecute * _dades.CapaitatProductiva;
            var rendiment = Fraccio(_dades.ProductesTotals, productesTeorics);

            var qualitat = Fraccio(_dades.ProductesTotals - _dades.ProductesRebutjats, _dades.ProductesTotals);

            resultat.Disponibilitat = Percentatge(disponibilitat);
            resultat.Rendiment = Percentatge(rendiment);
            resultat.Qualitat = Percentatge(qualitat);
            resultat.General = Percentatge(disponibilitat * rendiment * qualitat);
            return resultat;
        }

        /// <summary>
        ///     Part respecte el total, entre 0 i 1; 0 si el total és 0
        /// </summary>
        private static double Fraccio(double part, double total)
        {
            if (total <= 0 || part <= 0) return 0;
            return Math.Min(part / total, 1);
        }

        private static double Percentatge(double fraccio)
        {
            return Math.Round(fraccio * 100, 2);
        }
    }
}
