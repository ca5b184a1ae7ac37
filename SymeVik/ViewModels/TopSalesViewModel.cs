/*
 * Builds top-sales figures and pie chart series for a date range, by product and by category. The
 * constructor sets the range to the last 30 days, loads enabled categories with an "All" entry of
 * id 0, and runs LoadData. LoadData fetches both lists, turns each row into one pie slice, and
 * raises changes for the lists and series so the charts redraw. Category figures come from order
 * items in the range, matched to categories through each item's CategoryId, with shares of amount
 * and quantity in percent.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using SymeVik.Model;
using SymeVik.Report;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;

namespace SymeVik.ViewModels
{
	public partial class TopSalesViewModel : BindableBase
	{
		public List<SalesTop> TopsByItem { get; set; }

		public List<SalesTop> TopsByCategory { get; set; }

		public List<Category> Categories { get; set; }

		public int CategoryId { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public SeriesCollection ProductSeries { get; set; }

		public SeriesCollection CategorySeries { get; set; }

		public TopSalesViewModel()
		{
			DateTime now = DateTime.Now;
			this.StartDate = now.AddDays(-30.0);
			this.EndDate = now;
			try
			{
				using (IDbConnection conn = App.dbFactory.Open())
				{
					// Any failure leaves an empty list so the "All" entry can still be inserted.
					this.Categories = conn.Select<Category>(c => c.IsEnabled);
				}
			}
			catch
			{
				this.Categories = new List<Category>();
			}
			// 0 matches the inserted "All" entry, the choice that stands for every category.
			this.CategoryId = 0;
			this.Categories.Insert(0, new Category
			{
				CategoryId = 0,
				Name = SymeVik.Languages.Language.All
			});
			this.LoadData();
		}

		public DelegateCommand<object> SearchCommand
		{
			get
			{
				// Created on first read and cached in the backing field.
				return this._SearchCommand ?? (this._SearchCommand = new DelegateCommand<object>(delegate(object x)
				{
					this.LoadData();
				}));
			}
		}

		public DelegateCommand<object> PrintCommand
		{
			get
			{
				return this._PrintCommand ?? (this._PrintCommand = new DelegateCommand<object>(delegate(object x)
				{
				}));
			}
		}

		private void LoadData()
		{
			// The product list gets the selected category and a limit of 10; the category list
			// ignores the selection.
			this.TopsByItem = this.GetSalesTopsByItem(this.StartDate, this.EndDate, this.CategoryId, 10);
			this.TopsByCategory = this.GetSalesTopsByCategory(this.StartDate, this.EndDate);
			this.ProductSeries = new SeriesCollection();
			foreach (SalesTop item in this.TopsByItem)
			{
				// Product slices are sized by AmountRate, a share in percent, while category
				// slices below use the raw Amount; each label shows the value and its fraction of
				// the whole pie.
				this.ProductSeries.Add(new PieSeries
				{
					Title = item.Name,
					Values = new ChartValues<ObservableValue>
					{
						new ObservableValue((double)item.AmountRate)
					},
					LabelPoint = (chartPoint => string.Format("{0} ({1:P})", chartPoint.Y, chartPoint.Participation))
				});
			}
			this.CategorySeries = new SeriesCollection();
			foreach (SalesTop item2 in this.TopsByCategory)
			{
				this.CategorySeries.Add(new PieSeries
				{
					Title = item2.Name,
					Values = new ChartValues<ObservableValue>
					{
						new ObservableValue((double)item2.Amount)
					},
					LabelPoint = (chartPoint => string.Format("{0} ({1:P})", chartPoint.Y, chartPoint.Participation))
				});
			}
			// All four properties are replaced rather than changed in place, so each needs its own
			// notice for bindings to pick up the new objects.
			base.RaisePropertyChanged("TopsByItem");
			base.RaisePropertyChanged("TopsByCategory");
			base.RaisePropertyChanged("ProductSeries");
			base.RaisePropertyChanged("CategorySeries");
		}

		private List<SalesTop> GetSalesTopsByCategory(DateTime fromDateTime, DateTime toDateTime)
		{
			// Both bounds are cut to midnight. For a start on day D at 14:00 and an end on day E,
			// rows match from midnight of D and strictly before midnight of E+1.
			DateTime dt = fromDateTime.Date;
			DateTime date = toDateTime.AddDays(1.0).Date;
			try
			{
				using (IDbConnection conn = App.dbFactory.Open())
				{
					// Only the three columns used below are read from the order items.
					SqlExpression<OrderItem> query = conn.From<OrderItem>().Where(o => o.Date >= dt && o.Date < date).Select(e => new
					{
						Quantity = e.Quantity,
						Subtotal = e.Subtotal,
						ItemId = e.ItemId
					});
					List<OrderItem> items = conn.Select(query);
					if (!items.Any())
					{
						// No sales in the range gives an empty list before any rate is worked out.
						return new List<SalesTop>();
					}
					double totalQuantity = items.Sum(i => i.Quantity);
					// Subtotals are summed as absolute values, so a negative line adds its size to
					// the total instead of cancelling other sales.
					decimal amount = items.Sum(i => Math.Abs(i.Subtotal));
					List<Item> itms = conn.Select<Item>();
					List<Category> cs = conn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
					// Every item, from any store, is grouped by CategoryId into a VmGroups holding
					// the key and that category's item ids.
					List<VmGroups<int, IEnumerable<int>>> grs = (from p in itms
					group p by p.CategoryId into g
					select new VmGroups<int, IEnumerable<int>>(g.Key, from m in g
					select m.ItemId)).ToList();
					List<SalesTop> results = new List<SalesTop>();
					foreach (VmGroups<int, IEnumerable<int>> item in grs)
					{
						// A category with no sales in the range still yields a row, with zero
						// amount and quantity.
						IEnumerable<OrderItem> ois = from p in items
						where item.ProductIds.Contains(p.ItemId)
						select p;
						double rQuantity = ois.Sum(p => p.Quantity);
						// A total quantity under 1 is raised to 1, so the quantity rate never
						// divides by zero.
						if (totalQuantity < 1.0)
						{
							totalQuantity = 1.0;
						}
						decimal rAmount = ois.Sum(p => Math.Abs(p.Subtotal));
						// Name stays null when the category is not one of the logged-in store's.
						// Rates are percents of the range totals: 30 of 120 in amount gives 25,
						// and 5 of 20 units gives 25.0.
						SalesTop r2 = new SalesTop
						{
							Name = (from n in cs
							where n.CategoryId == item.CategoryId
							select n.Name).FirstOrDefault(),
							Amount = rAmount,
							AmountRate = rAmount / amount * 100m,
							Quantity = rQuantity,
							QuantityRate = rQuantity / totalQuantity * 100.0
						};
						results.Add(r2);
					}
					// Largest amount first.
					return (from s in results
					orderby s.Amount descending
					select s).ToList();
				}
			}
			catch (Exception e)
			{
				// Any error is shown as a toast and the method falls through to return an empty
				// list.
				App.ToastMessage(e.Message, MessageType.Error);
			}
			return new List<SalesTop>();
		}

		private DelegateCommand<object> _SearchCommand;

		private DelegateCommand<object> _PrintCommand;
	}
}
