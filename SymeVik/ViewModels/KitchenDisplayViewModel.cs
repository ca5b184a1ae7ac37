/*
 * An empty view model with no state, commands or data loading.
 */
namespace SymeVik.ViewModels
{
    using Prism.Mvvm;

    public class KitchenDisplayViewModel : BindableBase
    {
        public KitchenDisplayViewModel()
        {
        }
    }
}
