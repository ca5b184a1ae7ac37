/*
 * Lets the logged-in employee edit their own record, which the constructor loads by the login's
 * EmployeeId. Avatar selection and UpdateImage resize a chosen image into the User folder under
 * the app data path and notify the view. SaveCommand validates the fields, normalizes the email
 * and updates the existing row. It never inserts, so a save with no loaded record ends in an error
 * toast.
 */
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Data;
using System.IO;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class ProfileViewModel : BindableBase
    {
        public Employee User { get; set; }

        public ProfileViewModel()
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    User = db.SingleById<Employee>(App.loginInfo.EmployeeId);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            // This keeps User non-null after an exception or a missing row, so the bindings and
            // the save checks always have an object to read.
            User = User ?? new Employee();
        }

        private DelegateCommand<object> _ChooseImageCommand;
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
                // Required-field and email failures are thrown into the shared catch, which toasts
                // the message and logs it.
                if (string.IsNullOrEmpty(User.FirstName) || string.IsNullOrEmpty(User.LastName) || string.IsNullOrEmpty(User.EmailAddress))
                {
                    throw new Exception(Language.AllFieldsAreRequired);
                }

                // The email is trimmed and lowercased before validation, so the stored address is
                // saved in that form.
                User.EmailAddress = User.EmailAddress.Trim().ToLower();
                //Validate email format
                if (!Common.IsValidEmail(User.EmailAddress))
                {
                    throw new Exception(Language.TheEmailAddressIsInvalid);
                }

                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Update relies on the id loaded in the constructor; with the blank fallback
                    // Employee there is no existing row to match, which is shown as an error.
                    if (db.Update(User) == 0) throw new Exception(Language.Error);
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
            // An empty or null result from the resize leaves the current avatar unchanged, and the
            // view is notified either way.
            var newAvatar = ImageHelper.ResizeImage(filename, userDir, 300, 300, ".jpg", true);
            if (!string.IsNullOrEmpty(newAvatar))
            {
                User.Avatar = newAvatar;
                RaisePropertyChanged("User");
            }
            RaisePropertyChanged("User");
        }
    }
}
