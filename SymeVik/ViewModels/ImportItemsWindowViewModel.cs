/*
 * Bindable data context for the import-items window, with no state.
 */
using Prism.Mvvm;

namespace SymeVik.ViewModels
{
    public class ImportItemsWindowViewModel : BindableBase
    {
        public ImportItemsWindowViewModel()
        {
        }
    }
}
