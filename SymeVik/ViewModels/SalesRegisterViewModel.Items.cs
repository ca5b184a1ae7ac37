using SymeVik.Model;
using ServiceStack.OrmLite;
using System.Data;

namespace SymeVik.ViewModels
{
    public partial class SalesRegisterViewModel
    {
        /// <summary>
        /// Fills the cart with the saved lines of an order, with their saved quantities, through
        /// LoadOrder. An id of 0 (a sale not saved yet) leaves the cart empty.
        /// </summary>
        internal void LoadItems(int orderId)
        {
            Items.Clear();
            if (orderId > 0)
            {
                LoadOrder(orderId);
            }
            RaisePropertyChanged("Items");
        }

        /// <summary>
        /// The most a saved line may hold when the order is edited again: the item's stock plus,
        /// for a tracked item, the quantity the saved order already holds off that stock
        /// (OrderHelper.SaveOrder gives it back before saving again). A line with no item
        /// (ItemId 0) is as unlimited as in AddOtherItem; a line whose item is gone keeps its
        /// quantity as the limit.
        /// </summary>
        private static double GetMaxQuantity(IDbConnection connection, OrderItem line)
        {
            if (line.ItemId == 0) return 999999;

            var product = connection.SingleById<Item>(line.ItemId);
            if (product == null) return line.Quantity;

            return product.StockTracking ? product.Quantity + line.Quantity : product.Quantity;
        }
    }
}
