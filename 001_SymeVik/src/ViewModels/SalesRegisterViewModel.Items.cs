using SymeVik.Model;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
    public partial class SalesRegisterViewModel
    {
        /// <summary>
        /// Fills the cart with the saved lines of an order, in their saved order and with their
        /// saved quantities. An id of 0 (a sale not saved yet) leaves the cart empty.
        /// </summary>
        internal void LoadItems(int orderId)
        {
            Items.Clear();
            if (orderId > 0)
            {
                try
                {
                    using (var connection = App.dbFactory.Open())
                    {
                        var orderItems = connection.LoadSelect<OrderItem>(o => o.OrderId == orderId).OrderBy(o => o.Sort);
                        foreach (var o in orderItems)
                        {
                            Items.Add(new OrderItemView
                            {
                                OrderItemId = o.OrderItemId,
                                CategoryId = o.CategoryId,
                                ItemId = o.ItemId,
                                Name = o.Name,
                                Code = o.Code,
                                Size = o.Size,
                                Color = o.Color,
                                Brand = o.Brand,
                                Unit = o.Unit,
                                Description = o.Description,
                                Quantity = o.Quantity,
                                MaxQuantity = GetMaxQuantity(connection, o),
                                RetailPrice = o.RetailPrice,
                                CostPrice = o.CostPrice,
                                Discount = o.Discount,
                                OrderId = orderId,
                                Taxes = (o.Taxes != null && o.Taxes.Any()) ? o.Taxes.Select(t => new ItemTax() { ItemId = o.ItemId, Name = t.Name, TaxType = t.TaxType, Rate = t.Rate }).ToList() : new List<ItemTax>()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                }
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
