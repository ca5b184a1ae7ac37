/*
 * Lets the user choose items and print price labels for them. The select command opens
 * ItemSelectWindow, stores the ticked ids in Ids and Total, and fills Items through LoadItems for
 * display. The print command reads the items again by Ids, finds the store's label printer and
 * builds one label per item, sized from that printer. It then prints each label Copies times. Both
 * commands turn any exception into an error toast and a log entry, so a failure never leaves the
 * page.
 */
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the ItemLabel page: the items chosen (Ids, shown in Items, counted by Total) get
    /// Copies labels each on the store's enabled item label printer, through its template.
    /// </summary>
    public class ItemLabelViewModel : BindableBase
    {
        private int _total;
        /// <summary>
        /// How many items are chosen.
        /// </summary>
        public int Total
        {
            get { return _total; }
            set
            {
                _total = value;
                // Only Total notifies from its setter; Items is announced by hand in LoadItems
                // after it is replaced.
                RaisePropertyChanged("Total");
            }
        }

        /// <summary>
        /// Ids of the chosen items; these are the labels printed.
        /// </summary>
        public List<int> Ids { get; set; }

        public ObservableCollection<Item> Items { get; set; }

        /// <summary>
        /// Labels printed for each item.
        /// </summary>
        public int Copies { get; set; }

        public ItemLabelViewModel()
        {
            Ids = new List<int>();
            Items = new ObservableCollection<Item>();
            // One label per item unless the page changes it; a Copies of 0 or less prints nothing,
            // since the copy loop never runs.
            Copies = 1;
        }

        private DelegateCommand<object> _SelectItemsCommand;
        public DelegateCommand<object> SelectItemsCommand =>
            _SelectItemsCommand ?? (_SelectItemsCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    var window = new ItemSelectWindow();
                    // A cancelled or closed window returns here, so Ids, Total and Items keep the
                    // earlier choice.
                    if (window.ShowDialog() != true)
                        return;

                    // The ticked items replace the earlier choice.
                    Ids = window.SelectedItems.Select(i => i.ItemId).ToList();
                    Total = Ids.Count;
                    LoadItems(Ids);
                }
                catch (Exception ex)
                {
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }
            }));

        private DelegateCommand<object> _PrintCommand;
        public DelegateCommand<object> PrintCommand =>
            _PrintCommand ?? (_PrintCommand = new DelegateCommand<object>(x =>
            {
                try
                {
                    // An empty choice ends here with a toast, before any connection is opened.
                    if (Ids == null || !Ids.Any())
                        throw new Exception(Language.NoItemHasBeenSelected);

                    LabelPrinter printer;
                    var items = new List<Item>();
                    using (IDbConnection db = App.dbFactory.Open())
                    {
                        // Single gives null when no enabled item printer belongs to the store;
                        // that is checked only after the connection is closed.
                        printer = db.Single<LabelPrinter>(p => p.Enabled == true && p.LabelType == PrinterLabelType.Item
                                                    && p.StoreId == App.loginInfo.StoreId);
                        foreach (int id in Ids)
                        {
                            // The items are read again at print time, so edits made since they
                            // were chosen are printed, and ids whose item no longer exists are
                            // skipped.
                            var item = db.SingleById<Item>(id);
                            if (item != null)
                                items.Add(item);
                        }
                    }

                    if (printer == null)
                        throw new Exception(Language.CanNotFoundLabelPrinter);

                    // The same sizes as the order item and shipping labels: the label in
                    // millimetres on the printer, the barcode 20 pixels narrower than the label
                    // and a sixth of its height, at least 10 pixels.
                    double width = Common.CentimeterToPixel(printer.LabelWidth / 10d, printer.Resolution);
                    double height = Common.CentimeterToPixel(printer.LabelHeight / 10d, printer.Resolution);
                    // For example, a label that comes to 300 by 240 pixels gives a barcode of 280
                    // by 40; a label only 48 pixels high gives 48 / 6 = 8, raised to 10.
                    int barWidth = (int)width - 20;
                    int barHeight = (int)Math.Max(10, height / 6);

                    foreach (var item in items)
                    {
                        // WasPrice takes the item's RetailPrice beside its SalePrice; an item
                        // without a unit is shown as "ea".
                        var label = new LabelItem
                        {
                            Width = width,
                            Height = height,
                            BarWidth = barWidth,
                            BarHeight = barHeight,
                            Name = item.Name,
                            Code = item.Code,
                            Unit = item.Unit ?? "ea",
                            WasPrice = item.RetailPrice,
                            SalePrice = item.SalePrice
                        };

                        // An item with a blank code prints without a barcode.
                        if (!string.IsNullOrWhiteSpace(item.Code))
                        {
                            label.Barcode = ImageHelper.GetBarcode(new BarcodePrinting
                            {
                                Width = label.BarWidth,
                                Height = label.BarHeight,
                                Code = item.Code,
                                BarcodeAlign = BarcodeLib.AlignmentPositions.CENTER,
                                IncludeLabel = false,
                                EncodeType = BarcodeLib.TYPE.CODE128
                            });
                        }

                        // Each copy is a separate print call with the same label object.
                        for (int i = 0; i < Copies; i++)
                        {
                            LabelPrinting.PrintItemLabel(printer.DeviceName, label, printer.Template);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure partway through does not undo the labels already sent to the
                    // printer.
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }
            }));

        /// <summary>
        /// Shows the one item the page was opened for; the page sets Ids and Total.
        /// </summary>
        internal void LoadItem(int id)
        {
            LoadItems(new List<int> { id });
        }

        private void LoadItems(List<int> ids)
        {
            var items = new List<Item>();
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    foreach (int id in ids)
                    {
                        // A missing id is skipped, so Items can hold fewer rows than Total counts.
                        var item = db.SingleById<Item>(id);
                        if (item != null)
                            items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the commands, this failure is only shown and not logged; items read
                // before the error are still shown.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            Items = new ObservableCollection<Item>(items);
            RaisePropertyChanged("Items");
        }
    }
}
