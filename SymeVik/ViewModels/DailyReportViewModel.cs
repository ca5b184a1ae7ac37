/*
 * Shows completed orders for a date range and appends summary rows to that same list. The
 * constructor loads today's orders, then the store's employees with an "All" entry first. Search
 * and delete both go through LoadItems, which queries the orders and totals them. It then appends
 * tagged rows for subtotal, discount, each tax name and grand total, and raises the change for
 * Items. Delete removes the selected order by its id and reloads, so the summary rows are rebuilt
 * rather than edited.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Report;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace SymeVik.ViewModels
{
	public class DailyReportViewModel : BindableBase
	{
		public List<Order> Items { get; set; }

		public List<Employee> Users { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public TotalReport TotalReport { get; set; }

		public string CreateBy { get; set; }

		public string Keywords { get; set; }

		public Order SelectedItem { get; set; }

		public DailyReportViewModel()
		{
			DateTime now = DateTime.Now;
			this.StartDate = now;
			this.EndDate = now;
			this.LoadItems(this.StartDate, this.EndDate, "");
			try
			{
				using (IDbConnection conn = App.dbFactory.Open())
				{
					// Only employees of the logged-in store are read; any failure leaves an empty
					// list so the "All" entry can still be added.
					this.Users = conn.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
				}
			}
			catch
			{
				this.Users = new List<Employee>();
			}
			// EmployeeId 0 marks the entry that stands for every employee, and it always sits at
			// index 0.
			this.Users.Insert(0, new Employee
			{
				FirstName = Language.All,
				EmployeeId = 0
			});
		}

		public DelegateCommand<object> SearchCommand
		{
			get
			{
				// Built on first read and cached in the backing field, so bindings keep one
				// command instance.
				return this._SearchCommand ?? (this._SearchCommand = new DelegateCommand<object>(delegate(object x)
				{
					this.LoadItems(this.StartDate, this.EndDate, this.Keywords);
				}));
			}
		}

		public DelegateCommand<object> DeleteCommand
		{
			get
			{
				return this._DeleteCommand ?? (this._DeleteCommand = new DelegateCommand<object>(delegate(object x)
				{
					// With nothing selected the command does nothing and no reload happens.
					if (this.SelectedItem != null)
					{
						try
						{
							using (IDbConnection conn = App.dbFactory.Open())
							{
								conn.Delete<Order>(v => v.OrderId == this.SelectedItem.OrderId);
							}
						}
						catch (Exception e)
						{
							// A failed delete is only shown as a toast; the list is still reloaded
							// below.
							App.ToastMessage(e.Message, MessageType.Error);
						}
						// Loaded again, so the totals rows follow the delete.
						this.SelectedItem = null;
						this.LoadItems(this.StartDate, this.EndDate, this.Keywords);
					}
				}));
			}
		}

		internal void LoadItems(DateTime startDate, DateTime endDate, string keywords = "")
		{
			try
			{
				DateTime fromDateTime = startDate.Date;
				// Adds one day and cuts to midnight, so the end date is included in full.
				DateTime toDateTime = endDate.AddDays(1.0).Date;
				using (IDbConnection conn = App.dbFactory.Open())
				{
					// Only completed orders count, newest order id first, and the upper bound is
					// exclusive.
					SqlExpression<Order> order = conn.From<Order>().Where(o => o.CreateDate >= fromDateTime && o.CreateDate < toDateTime && o.OrderStatus == OrderStatus.Completed).OrderByDescending(m => m.OrderId);
					if (!string.IsNullOrWhiteSpace(keywords))
					{
						// Keywords match as a substring of either Payby or Customer; blank or
						// whitespace keywords skip this filter.
						order.And(v => v.Payby.Contains(keywords) || v.Customer.Contains(keywords));
					}
					// LoadSelect also loads referenced data, which is where each order's Taxes
					// come from.
					this.Items = conn.LoadSelect(order);
				}
				Dictionary<string, decimal> taxAmounts = new Dictionary<string, decimal>();
				decimal subtotal = 0m;
				decimal discount = 0m;
				decimal total = 0m;
				foreach (Order item in this.Items)
				{
					subtotal += item.Subtotal;
					discount += item.Discount;
					total += item.Total;
					if (item.Taxes != null && item.Taxes.Any())
					{
						foreach (OrderTax tax in item.Taxes)
						{
							// Taxes are grouped by name, with a null name folded into the empty
							// key: two orders with a tax named GST of 1.50 and 2.00 give one GST
							// row of 3.50.
							string key = tax.Name ?? "";
							if (taxAmounts.ContainsKey(key))
							{
								taxAmounts[key] += tax.Amount;
							}
							else
							{
								taxAmounts.Add(key, tax.Amount);
							}
						}
					}
				}
				// Summary rows go into Items itself, told apart from real orders by RowTag.Total
				// with the label in InvoiceNo, in the order subtotal, discount, one row per tax
				// name, then total.
				this.Items.Add(new Order
				{
					InvoiceNo = Language.Subtotal,
					Total = subtotal,
					Tag = RowTag.Total
				});
				this.Items.Add(new Order
				{
					InvoiceNo = Language.Discount,
					Total = discount,
					Tag = RowTag.Total
				});
				foreach (KeyValuePair<string, decimal> keyValuePair in taxAmounts)
				{
					this.Items.Add(new Order
					{
						InvoiceNo = keyValuePair.Key,
						Total = keyValuePair.Value,
						Tag = RowTag.Total
					});
				}
				this.Items.Add(new Order
				{
					InvoiceNo = Language.Total,
					Total = total,
					Tag = RowTag.Total
				});
			}
			catch (Exception e)
			{
				// On failure the error is only logged, Items keeps whatever it held at that point,
				// and the change is still raised below.
				LogHelper.WriteLog(base.GetType(), e);
			}
			base.RaisePropertyChanged("Items");
		}

		private void ResetTotal(List<Order> items)
		{
			// Sums each amount column over the given list into a new TotalReport; no property
			// change is raised, and any summary rows in the list are summed too.
			this.TotalReport = new TotalReport();
			this.TotalReport.Subtotal = items.Sum(i => i.Subtotal);
			this.TotalReport.Discount = items.Sum(i => i.Discount);
			this.TotalReport.Tax = items.Sum(i => i.Tax);
			this.TotalReport.Total = items.Sum(i => i.Total);
			this.TotalReport.Due = items.Sum(i => i.DueAmount);
			this.TotalReport.PaidAmount = items.Sum(i => i.PaidAmount);
		}

		private DelegateCommand<object> _SearchCommand;

		private DelegateCommand<object> _DeleteCommand;
	}
}
