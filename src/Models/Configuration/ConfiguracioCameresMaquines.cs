namespace IoT_Web.Models
{
    /// <summary>
    ///     Càmeres d'una màquina (CFG_Maquines.Cameres, separades per ';')
    /// </summary>
    public class ConfiguracioCameresMaquines
    {
        public int Id { get; set; }

        public string Nom { get; set; }

        public string Cameres { get; set; }
    }
}
