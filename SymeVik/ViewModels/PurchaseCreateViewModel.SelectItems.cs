using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.Views;
using System;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
    public partial class PurchaseCreateViewModel
    {
        /// <summary>
        /// Opens ItemSelectWindow and adds each ticked item as scanning its code would: a listed
        /// item gets one more, a new one comes in at quantity 1 and its cost price. Cancel, or
        /// Apply with nothing ticked, adds nothing.
        /// </summary>
        private void SelectItems(object x)
        {
            try
            {
                var window = new ItemSelectWindow();
                if (window.ShowDialog() != true || !window.SelectedItems.Any())
                    return;

                using (IDbConnection db = App.dbFactory.Open())
                {
                    foreach (var selected in window.SelectedItems)
                    {
                        // Read again, since the item may have changed or gone while the window
                        // was open.
                        Item item = db.SingleById<Item>(selected.ItemId);
                        if (item != null)
                            AppendItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
        }
    }
}
