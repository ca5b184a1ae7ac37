/*
 * Holds the date range and item-type flag for a sales report print dialog, defaulting to one month
 * back through now; SetupDate is the only path that notifies the view.
 */
using Prism.Mvvm;
using System;

namespace SymeVik.ViewModels
{
    public class SalesReportPrintSetupWindowViewModel: BindableBase
    {
        public DateTime StartDate { get;set; }
        public DateTime EndDate { get; set; }
        public bool IsInItemType { get; set; }    

        public SalesReportPrintSetupWindowViewModel()
        {
           var date = DateTime.Now;
            // AddMonths clamps the day, so 31 March gives 28 or 29 February.
            this.StartDate = date.AddMonths(-1);
            this.EndDate = date;
        }

        public void SetupDate(DateTime start, DateTime end)
        {
            this.StartDate = start;
            this.EndDate = end;
            RaisePropertyChanged("StartDate");//update view
            RaisePropertyChanged("EndDate");//update view
        }
    }
}
