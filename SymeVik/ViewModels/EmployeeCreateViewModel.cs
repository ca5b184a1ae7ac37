/*
 * Backs an employee editing form. The constructor starts with a blank Employee and loads every
 * Store and Terminal for selection, and LoadItem can swap in an existing employee by id. Avatars
 * come from the file dialog command or UpdateImage, and both resize the image into the User folder
 * under the app data path. SaveCommand validates and normalizes the fields, then inserts when
 * EmployeeId is 0 and updates otherwise, reporting any error as a toast.
 */
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class EmployeeCreateViewModel : BindableBase
    {
        public Employee User { get; set; }
        public List<Store> Stores { get; set; }
        public List<Terminal> Terminals { get; set; }

        public EmployeeCreateViewModel()
        {
            User = new Employee();
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Stores = db.Select<Store>();
                    Terminals = db.Select<Terminal>();
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            // If opening the database or either query failed, the lists stay null, so falling back
            // to empty lists keeps the bindings from receiving null.
            Stores = Stores ?? new List<Store>();
            Terminals = Terminals ?? new List<Terminal>();
        }

        private DelegateCommand<object> _ChooseImageCommand;
        /// <summary>
        /// The command is built on first access and cached, so the view gets one instance. A
        /// cancelled dialog returns without changes, and an empty result from the resize leaves the
        /// current avatar in place.
        /// </summary>
        public DelegateCommand<object> ChooseImageCommand => _ChooseImageCommand ?? (_ChooseImageCommand = new DelegateCommand<object>(x =>
        {
            var openFileDialog = new OpenFileDialog { Multiselect = false };
            openFileDialog.Filter = "All image files|*.bmp;*.jpg;*.jpeg;*.png;*.gif";
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            var userDir = Path.Combine(App._appDataPath, "User");
            var filename = ImageHelper.ResizeImage(openFileDialog.FileName, userDir, 300, 300, ".jpg", true);
            if (!string.IsNullOrEmpty(filename))
            {
                User.Avatar = filename;
                RaisePropertyChanged("User");
            }
        }));

        private DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand => _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
        {
            try
            {
                if (string.IsNullOrEmpty(User.FirstName) || string.IsNullOrEmpty(User.LastName) || string.IsNullOrEmpty(User.EmailAddress))
                {
                    // Validation failures are thrown so they reach the same catch as database
                    // errors, which toasts the message and writes it to the log.
                    throw new Exception(Language.AllFieldsAreRequired);
                }

                User.EmailAddress = User.EmailAddress.Trim().ToLower();
                //Validate email format
                if (!Common.IsValidEmail(User.EmailAddress))
                {
                    throw new Exception(Language.TheEmailAddressIsInvalid);
                }

                var now = DateTime.Now;

                User.EmailAddress = User.EmailAddress.Trim().ToLower();

                using (IDbConnection db = App.dbFactory.Open())
                {
                    if (User.EmployeeId == 0)
                    {
                        User.CreateDate = now;
                        User.UpdateDate = now;
                        // A zero id marks a new record, so both timestamps get the same instant.
                        // Passing true asks OrmLite to return the generated identity, which is
                        // stored back so a second save updates this row instead of inserting
                        // another.
                        User.EmployeeId = Convert.ToInt32(db.Insert(User, true));
                    }
                    else
                    {
                        User.UpdateDate = now;
                        db.Update(User);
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

        public void UpdateImage(string filename)
        {
            var userDir = Path.Combine(App._appDataPath, "User");
            var newAvatar = ImageHelper.ResizeImage(filename, userDir, 300, 300, ".jpg", true);
            if (!string.IsNullOrEmpty(newAvatar))
            {
                User.Avatar = newAvatar;
                RaisePropertyChanged("User");
            }
            RaisePropertyChanged("User");
        }

        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // An unknown id yields null, which is replaced by a blank Employee whose zero
                    // id makes the next save an insert. A database failure leaves the previous
                    // User in place.
                    User = db.SingleById<Employee>(id);
                    if (User == null)
                    {
                        User = new Employee();
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
            RaisePropertyChanged("User");
        }
    }
}
