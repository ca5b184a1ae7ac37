using SymeVik.Model;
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
		internal List<SymeVik.Report.SalesTop> GetSalesTopsByItem(DateTime fromDateTime, DateTime toDateTime, int categoryId, int top)
		{
			DateTime dt = fromDateTime.Date;
			DateTime date = toDateTime.AddDays(1.0).Date;
			try
			{
				using (IDbConnection conn = App.dbFactory.Open())
				{
					SqlExpression<SymeVik.Model.OrderItem> query = conn.From<SymeVik.Model.OrderItem>().Where((SymeVik.Model.OrderItem o) => o.Date >= dt && o.Date < date);
					if (categoryId > 0)
					{
						query.And((SymeVik.Model.OrderItem o) => o.CategoryId == categoryId);
					}
					List<SymeVik.Model.OrderItem> items = conn.Select<SymeVik.Model.OrderItem>(query);
					double totalQuantity = Math.Max(items.Sum((SymeVik.Model.OrderItem i) => i.Quantity), 1.0);
					decimal amount = items.Sum((SymeVik.Model.OrderItem i) => Math.Abs(i.Subtotal));
					return (from p in items
					group p by p.ItemId into g
					let rAmount = g.Sum((SymeVik.Model.OrderItem p) => Math.Abs(p.Subtotal))
					let rQuantity = g.Sum((SymeVik.Model.OrderItem p) => p.Quantity)
					orderby rAmount descending
					select new SymeVik.Report.SalesTop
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
			return new List<SymeVik.Report.SalesTop>();
		}
	}
}
