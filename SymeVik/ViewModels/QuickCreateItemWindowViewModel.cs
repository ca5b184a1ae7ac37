/*
 * Loads the store's enabled categories and the enabled taxes for a quick item-creation window,
 * next to the code, name and amount fields the window binds to.
 */
using SymeVik.Model;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;

namespace SymeVik.ViewModels
{
    public class QuickCreateItemWindowViewModel : BindableBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }

        public List<Tax> Taxes { get; set; }
        public List<Category> Categories { get; set; }
        public QuickCreateItemWindowViewModel()
        {
        }

        public void Load()
        {
            // A load failure is swallowed here, and both lists become empty so the bindings still
            // receive lists.
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Categories = db.Select<Category>(c => c.StoreId == App.loginInfo.StoreId && c.IsEnabled == true);
                    Taxes = db.Select<Tax>(t => t.Enable == true);
                }
            }
            catch
            {
                Categories = new List<Category>();
                Taxes = new List<Tax>();
            }
            RaisePropertyChanged("Categories");
            RaisePropertyChanged("Taxes");
        }
    }
}
