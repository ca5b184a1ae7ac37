using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Model;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs ItemSelectWindow: the login store's items, sorted by name, each with a check box;
    /// the window hands back the ticked ones.
    /// </summary>
    public class ItemSelectWindowViewModel : BindableBase
    {
        public ObservableCollection<ItemSelectView> Items { get; set; }

        public ItemSelectWindowViewModel()
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var items = db.Select<Item>(i => i.StoreId == App.loginInfo.StoreId)
                        .OrderBy(i => i.Name)
                        .Select(i => new ItemSelectView
                        {
                            ItemId = i.ItemId,
                            Code = i.Code,
                            Name = i.Name
                        });
                    Items = new ObservableCollection<ItemSelectView>(items);
                }
            }
            catch (Exception ex)
            {
                // A failed load leaves an empty list, so the window opens with nothing to tick.
                Items = new ObservableCollection<ItemSelectView>();
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
        }
    }
}
