/*
 * A view model with only a parameterless constructor and no members of its own.
 */
namespace IoT_Web.Models.Maquines
{
    public class MaquinaModel : BaseViewModel
    {
        public MaquinaModel()
        {
        }
    }
}
