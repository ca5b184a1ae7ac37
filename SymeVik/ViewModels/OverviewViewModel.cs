/*
 * Builds the sales overview charts for a date range: a two-series column chart of totals, a profit
 * line and a category pie. The constructor sets the range to the last seven days and loads once.
 * SearchCommand reloads with whatever StartDate and EndDate the view has bound. LoadReport
 * replaces every series collection and label list, then raises their change notices, because they
 * are plain auto-properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LiveCharts;
using LiveCharts.Wpf;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public partial class OverviewViewModel : BindableBase
    {
#region Properties
        /// <summary>
        /// Bound to the view and read only when LoadReport runs.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        //Total Sales
        public SeriesCollection TotalCollection { get; set; }
        public List<string> TotalLabels { get; set; }
        public Func<double, string> TotalFormatter { get; set; }
        public Func<ChartPoint, string> PointLabel { get; set; }

        //Profit & Revenue
        public SeriesCollection ProfitCollection { get; set; }

        //Categories
        public SeriesCollection CategoryCollection { get; set; }
#endregion

        public OverviewViewModel()
        {
            DateTime currentTime = DateTime.Now;

            EndDate = currentTime;
            // Keeps the time of day from DateTime.Now, so the range starts exactly seven days
            // before the moment of loading.
            StartDate = currentTime.AddDays(-7);

            LoadReport();
        }

        private DelegateCommand<object> _SearchCommand;
        /// <summary>
        /// Search Command 
        /// </summary>
        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
            {
                LoadReport();
            }));

        private void LoadReport()
        {
            ChartValues<double> values = new ChartValues<double>();
            TotalLabels = new List<string>();

            TotalCollection = new SeriesCollection();

            //Total Sales
            foreach (KeyValuePair<DateTime, decimal> row in LoadLastSales(StartDate, EndDate))
            {
                values.Add((double)row.Value);
            }

            // The first column series gets values but no labels; its columns line up with the axis
            // labels of the second series by position.
            TotalCollection.Add(new ColumnSeries() { Title = Language.LastMonth, Values = values });

            values = new ChartValues<double>();

            foreach (KeyValuePair<DateTime, decimal> row in LoadThisSales(StartDate, EndDate))
            {
                values.Add((double)row.Value);
                // Axis labels come from the second series' dates alone, one per row, in the
                // current culture's short date format.
                TotalLabels.Add(row.Key.ToShortDateString());
            }

            TotalCollection.Add(new ColumnSeries() { Title = Language.ThisMonth, Values = values });

            // "N" formats axis values with group separators and two decimals in the current
            // culture.
            TotalFormatter = value => value.ToString("N");

            //Profit
            values = new ChartValues<double>();

            foreach (KeyValuePair<DateTime, decimal> row in LoadProfits(StartDate,EndDate))
            {
                values.Add((double)row.Value);
            }

            ProfitCollection = new SeriesCollection
            {
                new LineSeries()
                {
                    // Each point is labelled with its Y value in the current culture's currency
                    // format.
                    Values = values,
                    DataLabels = true,
                    LabelPoint = point => point.Y.ToString("C")
                }
            };

            //Categories
            CategoryCollection = new SeriesCollection();
            // Used only to name the pie slices; if loading fails this list is empty and every
            // slice title is null.
            List<Category> categories = LoadCategories();

            // One pie series per category key; a key missing from categories gives a null title.
            foreach (KeyValuePair<int, decimal> top in GetSalesTopsByCategory(StartDate,EndDate))
            {
                // Each slice label shows its value and its share of the whole pie, so a share of
                // 0.25 appears as a 25 percent figure.
                CategoryCollection.Add(new PieSeries
                {
                    Title = categories.FirstOrDefault(c => c.CategoryId == top.Key)?.Name,
                    Values = new ChartValues<double> { (double)top.Value },
                    LabelPoint = chartPoint => $"{chartPoint.Y} ({chartPoint.Participation:P})"
                });
            }

            // The collections are new objects on every load, so the view only picks them up
            // through these notices.
            RaisePropertyChanged(nameof(TotalCollection));
            RaisePropertyChanged(nameof(ProfitCollection));
            RaisePropertyChanged(nameof(CategoryCollection));
            RaisePropertyChanged(nameof(TotalLabels));
            RaisePropertyChanged(nameof(TotalFormatter));
        }

        private List<Category> LoadCategories()
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    return conn.Select<Category>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch(Exception ex)
            {
                // A load failure appears as an error toast, and the method falls through to return
                // an empty list.
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            return new List<Category>();
        }
    }
}
