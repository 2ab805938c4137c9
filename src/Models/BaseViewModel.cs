namespace IoT_Web.Models
{
    /// <summary>
    ///     Base dels models de les vistes de les màquines
    /// </summary>
    public class BaseViewModel
    {
    }
}
