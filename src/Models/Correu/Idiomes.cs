namespace IoT_Web.Models
{
    /// <summary>
    ///     Idioma en què es pot enviar un informe (CI_Idioma)
    /// </summary>
    public class Idiomes
    {
        /// <summary>
        /// Language key. Idioma and IdiomaTraduit hold its name and translated name.
        /// </summary>
        public int Id { get; set; }

        public string Idioma { get; set; }

        public string IdiomaTraduit { get; set; }
    }
}
