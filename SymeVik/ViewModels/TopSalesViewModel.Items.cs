using SymeVik.Model;
using SymeVik.Report;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
	public partial class TopSalesViewModel
	{
		/// <summary>
		/// The best-selling items of the period by sold amount, at most top of them, largest first.
		/// The window is the one of GetSalesTopsByCategory; a categoryId above 0 keeps only that
		/// category's lines. AmountRate and QuantityRate are percentages of all the lines taken.
		/// </summary>
		internal List<SalesTop> GetSalesTopsByItem(DateTime fromDateTime, DateTime toDateTime, int categoryId, int top)
		{
			DateTime dt = fromDateTime.Date;
			DateTime date = toDateTime.AddDays(1.0).Date;
			try
			{
				using (IDbConnection conn = App.dbFactory.Open())
				{
					SqlExpression<OrderItem> query = conn.From<OrderItem>().Where(o => o.Date >= dt && o.Date < date);
					if (categoryId > 0)
					{
						query.And(o => o.CategoryId == categoryId);
					}
					List<OrderItem> items = conn.Select(query);
					double totalQuantity = Math.Max(items.Sum(i => i.Quantity), 1.0);
					decimal amount = items.Sum(i => Math.Abs(i.Subtotal));
					return (from p in items
					group p by p.ItemId into g
					let rAmount = g.Sum(p => Math.Abs(p.Subtotal))
					let rQuantity = g.Sum(p => p.Quantity)
					orderby rAmount descending
					select new SalesTop
					{
						Name = g.First().Name,
						Amount = rAmount,
						AmountRate = amount == 0m ? 0m : rAmount / amount * 100m,
						Quantity = rQuantity,
						QuantityRate = rQuantity / totalQuantity * 100.0
					}).Take(top).ToList();
				}
			}
			catch (Exception e)
			{
				App.ToastMessage(e.Message, MessageType.Error);
			}
			return new List<SalesTop>();
		}
	}
}
