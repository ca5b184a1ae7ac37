/*
 * Keeps one LabelPrinter that the page edits. LoadItem replaces it with a stored row and raises a
 * change so the bindings pick it up, and SaveCommand writes it back stamped with the signed-in
 * store, inserting or updating by its id. The device picker is filled from the local print
 * server's queues, and LabelTypes offers every PrinterLabelType value. Errors on any path show a
 * toast, and only save errors are also logged.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the label printer create/edit page; a LabelPrinterId of 0 means the printer is not
    /// saved yet.
    /// </summary>
    public class LabelPrinterCreateViewModel : BindableBase
    {
        public LabelPrinter LabelPrinter { get; set; }
        public List<string> Devices { get; set; }

        public IList<PrinterLabelType> LabelTypes
        {
            get
            {
                return Enum.GetValues(typeof(PrinterLabelType)).Cast<PrinterLabelType>().ToList();
            }
        }

        public LabelPrinterCreateViewModel()
        {
            LabelPrinter = new LabelPrinter();

            // The installed Windows print queues fill the device picker.
            Devices = new List<string>();
            // If the print server cannot be read, Devices stays empty or partly filled, and the
            // page still opens.
            try
            {
                var printServer = new PrintServer();
                foreach (PrintQueue pq in printServer.GetPrintQueues())
                {
                    Devices.Add(pq.FullName);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // Set on every save, so an edited printer also ends up under the store
                        // that is signed in.
                        LabelPrinter.StoreId = App.loginInfo.StoreId;

                        using (IDbConnection conn = App.dbFactory.Open())
                        {
                            if (LabelPrinter.LabelPrinterId == 0)
                            {
                                // Insert with selectIdentity true returns the new id as a long.
                                // Storing it on the object means a later save of this same object
                                // updates the row instead of adding a second one.
                                LabelPrinter.LabelPrinterId = Convert.ToInt32(conn.Insert(LabelPrinter, true));
                            }
                            else
                            {
                                conn.Update(LabelPrinter);
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        // Returns to the printer page on the label tab, index 1.
                        App.LoadPage(new Printer(1), Language.Printer);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Loads a label printer by id for editing; a missing row or a failed read leaves an empty
        /// new printer.
        /// </summary>
        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    LabelPrinter = conn.SingleById<LabelPrinter>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            if (LabelPrinter == null)
            {
                LabelPrinter = new LabelPrinter();
            }

            // LabelPrinter is a plain auto-property, so without this raise the page would keep
            // showing the empty printer made in the constructor.
            RaisePropertyChanged("LabelPrinter");
        }
    }
}
