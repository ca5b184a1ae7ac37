/*
 * Backs a form for creating or editing one store record. The constructor starts a blank Store and
 * a sorted culture list, and LoadItem can replace Store with a database row. The two logo commands
 * resize a picked image into the app data folder and put the returned path on Store. SaveCommand
 * checks the name, inserts or updates the row and loads the store page. Each command reports an
 * error as a toast and writes it to the log.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ServiceStack.OrmLite;
using Store = SymeVik.Model.Store;

namespace SymeVik.ViewModels
{
    public class StoreCreateViewModel : BindableBase
    {
        /// <summary>
        /// LoadItem replaces this whole object, and the setter raises no notification, so each
        /// replacement is followed by an explicit RaisePropertyChanged.
        /// </summary>
        public Store Store { get; set; }
        public List<CultureInfo> Cultures { get; set; }

        public StoreCreateViewModel()
        {
            Store = new Store();
            // The culture choices are built once per view model, ordered by DisplayName, and do
            // not depend on the database.
            Cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures).OrderBy(c => c.DisplayName).ToList();
        }

        private DelegateCommand<object> _ChooseLogoCommand;
        public DelegateCommand<object> ChooseLogoCommand
        {
            get
            {
                // The command is created on first access and cached, so bindings always get the
                // same instance.
                return _ChooseLogoCommand ?? (_ChooseLogoCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        var openFileDlg = new OpenFileDialog { Multiselect = false };
                        openFileDlg.Filter = "All image files|*.bmp;*.jpg;*.jpeg;*.png;*.gif";

                        var result = openFileDlg.ShowDialog();
                        // ShowDialog returns a nullable bool: cancelling or closing gives false or
                        // null, and Store is left unchanged.
                        if (result != true)
                        {
                            return;
                        }
                        else
                        {
                            // The picked file is resized with 256 and saved as a PNG under the app
                            // data path. A null or empty result keeps the current Logo.
                            var image = ImageHelper.ResizeLogo(openFileDlg.FileName, App._appDataPath, "Store", ".png", 256);
                            if (!string.IsNullOrEmpty(image))
                            {
                                Store.Logo = image;
                                // Raising for the whole Store makes bindings re-read its members,
                                // including the new path.
                                RaisePropertyChanged("Store");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        private DelegateCommand<object> _ChooseReceiptLogoCommand;
        public DelegateCommand<object> ChooseReceiptLogoCommand
        {
            get
            {
                return _ChooseReceiptLogoCommand ?? (_ChooseReceiptLogoCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        var openFileDlg = new OpenFileDialog { Multiselect = false };
                        openFileDlg.Filter = "All image files|*.bmp;*.jpg;*.jpeg;*.png;*.gif";

                        var result = openFileDlg.ShowDialog();
                        if (result != true)
                        {
                            return;
                        }
                        else
                        {
                            // This is the same flow as the main logo, but the image is written
                            // with a .bmp extension and its path goes to ReceiptLogo.
                            var image = ImageHelper.ResizeLogo(openFileDlg.FileName, App._appDataPath, "Store", ".bmp", 256);
                            if (!string.IsNullOrEmpty(image))
                            {
                                Store.ReceiptLogo = image;
                                RaisePropertyChanged("Store");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // Only a null or empty name is rejected, so a whitespace name passes. The
                        // exception text becomes the error toast below, and nothing is written.
                        if (string.IsNullOrEmpty(Store.Name)) throw new Exception(Language.TheNameIsRequired);

                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // A StoreId of 0 marks an unsaved store. Insert with selectIdentity
                            // true returns the new key as a long, which is narrowed to int and
                            // stored back, so a second Save updates the same row.
                            if (Store.StoreId == 0)
                            {
                                Store.StoreId = Convert.ToInt32(db.Insert(Store, true));
                            }
                            else
                            {
                                db.Update(Store);
                            }
                        }
                        // On success the toast shows the culture-change message rather than the
                        // generic submitted one.
                        App.ToastMessage(Language.TheProgramIfCultureChanged, MessageType.Success);
                        App.LoadPage(new Views.Store(0), Language.Store);
                    }
                    catch(Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }

        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // SingleById returns null for an unknown id, and the null check below then
                    // supplies a blank Store. If the query throws, the previous Store stays in
                    // place.
                    Store = db.SingleById<Store>(id);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            if (Store == null)
            {
                Store = new Store();
            }
            RaisePropertyChanged("Store");
        }
    }
}
