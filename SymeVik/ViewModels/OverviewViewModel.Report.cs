using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SymeVik.Model;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public partial class OverviewViewModel
    {
        /// <summary>
        /// Sales of the period just before the chosen one and as many days long, one row per day,
        /// oldest first, so its columns stand beside the chosen period's by position.
        /// </summary>
        private IEnumerable<KeyValuePair<DateTime, decimal>> LoadLastSales(DateTime start, DateTime end)
        {
            int days = (end.Date - start.Date).Days + 1;
            return LoadDailyTotals(start.Date.AddDays(-days), start.Date.AddDays(-1), o => o.Total);
        }

        /// <summary>
        /// Sales of each day of the chosen period, oldest first; a day without sales gives 0.
        /// </summary>
        private IEnumerable<KeyValuePair<DateTime, decimal>> LoadThisSales(DateTime start, DateTime end)
        {
            return LoadDailyTotals(start, end, o => o.Total);
        }

        /// <summary>
        /// Profit of each day of the chosen period, oldest first; a day without sales gives 0.
        /// </summary>
        private IEnumerable<KeyValuePair<DateTime, decimal>> LoadProfits(DateTime start, DateTime end)
        {
            return LoadDailyTotals(start, end, o => o.Profit);
        }

        /// <summary>
        /// The sold amount (sum of line subtotals) of the chosen period per category id, largest
        /// first; categories without sales are left out.
        /// </summary>
        private IEnumerable<KeyValuePair<int, decimal>> GetSalesTopsByCategory(DateTime start, DateTime end)
        {
            DateTime from = start.Date;
            DateTime to = end.AddDays(1).Date;
            // Only the lines of the orders the sales charts count.
            HashSet<int> orderIds = new HashSet<int>(LoadOrders(from, to).Select(o => o.OrderId));

            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    return conn.Select<OrderItem>(i => i.Date >= from && i.Date < to)
                        .Where(i => orderIds.Contains(i.OrderId))
                        .GroupBy(i => i.CategoryId)
                        .Select(g => new KeyValuePair<int, decimal>(g.Key, g.Sum(i => i.Subtotal)))
                        .OrderByDescending(r => r.Value)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            return new List<KeyValuePair<int, decimal>>();
        }

        /// <summary>
        /// One row per day from start to end, both days included, with the amount summed over the
        /// completed orders of the store dated that day.
        /// </summary>
        private List<KeyValuePair<DateTime, decimal>> LoadDailyTotals(DateTime start, DateTime end, Func<Order, decimal> amount)
        {
            DateTime from = start.Date;
            DateTime to = end.AddDays(1).Date;
            List<Order> orders = LoadOrders(from, to);

            List<KeyValuePair<DateTime, decimal>> rows = new List<KeyValuePair<DateTime, decimal>>();
            for (DateTime day = from; day < to; day = day.AddDays(1))
            {
                rows.Add(new KeyValuePair<DateTime, decimal>(day, orders.Where(o => o.Date.Date == day).Sum(amount)));
            }

            return rows;
        }

        /// <summary>
        /// The completed orders of the login store dated from "from" up to, not including, "to".
        /// </summary>
        private List<Order> LoadOrders(DateTime from, DateTime to)
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    return conn.Select<Order>(o => o.Date >= from && o.Date < to
                        && o.StoreId == App.loginInfo.StoreId && o.OrderStatus == OrderStatus.Completed);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            return new List<Order>();
        }
    }
}
