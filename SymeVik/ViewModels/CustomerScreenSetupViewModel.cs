/*
 * Edits the customer-screen settings of the signed-in terminal: which secondary monitor shows the
 * customer display, its name and three on-sale pictures. The constructor lists the non-primary
 * monitors plus a disable entry, loads the terminal's saved record if there is one and, when that
 * record's monitor is still attached, reports the monitor's working-area size. The picture command
 * copies a chosen image into the app data Store folder under a random name and keeps the copy's
 * path in one of three slots. The save command inserts the record or updates it.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SymeVik.ViewModels
{
    public class CustomerScreenSetupViewModel : BindableBase
    {
        DelegateCommand<object> _OnSalePictureCommand;
        DelegateCommand<object> _SaveCommand;

        public CustomerScreen CustomerScreen { get; set; }
        public List<string> DeviceNames { get; set; }
        public string PhotoDimension { get; set; }

        public CustomerScreenSetupViewModel()
        {
            // Only non-primary monitors are offered, and the localized disable entry is appended
            // after them so it comes last.
            DeviceNames = Screen.AllScreens.Where(s => !s.Primary).Select(s => s.DeviceName).ToList();
            DeviceNames.Add(Language.DisableCustomeScreen);

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    CustomerScreen = db.Single<CustomerScreen>(p => p.TerminalId == App.loginInfo.TerminalId);

                    if(CustomerScreen != null)
                    {
                        // The size is reported only if the saved device name matches an attached
                        // secondary monitor; otherwise PhotoDimension stays null.
                        var screen = Screen.AllScreens.FirstOrDefault(s => !s.Primary && s.DeviceName == CustomerScreen.DeviceName);
                        if (screen != null)
                        {
                            PhotoDimension = string.Format("{0} : {1} x {2}", Language.ScreenSizePx, screen.WorkingArea.Width, screen.WorkingArea.Height);
                        }
                    }
                }
            }
            catch
            {
            }

            // A new screen belongs to the signed-in terminal, which is how it is looked up again.
            CustomerScreen = CustomerScreen ?? new CustomerScreen { TerminalId = App.loginInfo.TerminalId, StoreId = App.loginInfo.StoreId };
        }

        public DelegateCommand<object> OnSalePictureCommand
        {
            get
            {
                return _OnSalePictureCommand ?? (_OnSalePictureCommand = new DelegateCommand<object>((x) =>
                {
                    try
                    {
                        // The parameter's text picks the slot, "1" to "3"; any other value copies
                        // the file but assigns it to no slot.
                        string id = x.ToString();

                        var dialog = new Microsoft.Win32.OpenFileDialog();
                        dialog.Multiselect = false;
                        dialog.Filter = "All image files|*.bmp;*.jpg;*.jpeg;*.png;*.gif";

                        if (dialog.ShowDialog() == true)
                        {
                            string extension = Path.GetExtension(dialog.FileName);
                            // A GUID name without hyphens keeps copies of files with the same name
                            // apart, and the original extension is kept.
                            string fileName = Guid.NewGuid().ToString("N");
                            string destinationFile = Path.Combine(App._appDataPath, "Store", fileName + extension);

                            File.Copy(dialog.FileName, destinationFile);

                            if (id == "1") { CustomerScreen.OnSalePicture1 = destinationFile; }
                            if (id == "2") { CustomerScreen.OnSalePicture2 = destinationFile; }
                            if (id == "3") { CustomerScreen.OnSalePicture3 = destinationFile; }

                            // Raising the change on the whole CustomerScreen makes the view
                            // re-read all three picture paths.
                            RaisePropertyChanged("CustomerScreen");
                        }
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
            }
        }

        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>((x) =>
                {
                    try
                    {
                        // A blank name aborts the save through the catch below, which shows the
                        // localized message.
                        if (string.IsNullOrEmpty(CustomerScreen.Name)) throw new Exception(Language.TheNameIsRequired);

                        using (var db = App.dbFactory.Open())
                        {
                            // Id zero marks a record that was never saved: Insert with
                            // selectIdentity true returns the new key, which is written back so a
                            // second save updates the row instead of inserting another.
                            if (CustomerScreen.CustomeScreenId == 0)
                            {
                                CustomerScreen.CustomeScreenId = Convert.ToInt32(db.Insert(CustomerScreen, true));
                            }
                            else
                            {
                                db.Update(CustomerScreen);
                            }
                        }
                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }
    }
}
