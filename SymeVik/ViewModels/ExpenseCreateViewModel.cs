/*
 * Backs the form that creates or edits one expense, including an optional attached file that is
 * copied into the app data folder. The constructor starts a new Expense with a time-stamped
 * reference number and loads the store's expense categories. LoadItem can then replace that
 * Expense with a stored record and set Category to match it. ChooseAttachmentCommand copies a
 * picked file and refreshes the thumbnail. SaveCommand copies Category into the Expense, inserts
 * or updates it depending on its id, then opens the expense list.
 */
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.Languages;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using ToastNotifications.Position;

namespace SymeVik.ViewModels
{
	public class ExpenseCreateViewModel : BindableBase
	{
		#region Fields

		public Expense Expense { get; set; }
		public string Thumb { get; set; }
		public List<Dictionary> Categories { get; set; }
		public Dictionary Category { get; set; }

        #endregion
        #region Constructors

        public ExpenseCreateViewModel()
		{
			// The reference number is the current local time as year, month and day, a hyphen,
			// then hour, minute and second: 15 characters in all.
			Expense = new Expense() { ReferenceNo = DateTime.Now.ToString("yyyyMMdd-HHmmss") };

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
					// Only this store's entries of the Expense dictionary type are offered, sorted
					// by name.
					Categories = db.Select<Dictionary>(c => c.StoreId == App.loginInfo.StoreId && c.DictionaryType == DictionaryType.Expense)
								       .OrderBy(c => c.Name)
									   .ToList();
                }
            }
            catch 
			{
				// An empty list keeps the bindings and LoadItem's category lookup working when the
				// query fails.
				Categories = new List<Dictionary>();
			}
        }

        #endregion
        #region Button commands

        DelegateCommand<object> _ChooseAttachmentCommand;
        public DelegateCommand<object> ChooseAttachmentCommand
        {
            get
            {
                return _ChooseAttachmentCommand ?? (_ChooseAttachmentCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        OpenFileDialog dlg = new OpenFileDialog() { Multiselect = false };
                        dlg.Filter = "All files|*.*";

                        // Cancelling the dialog leaves the current attachment untouched.
                        if (dlg.ShowDialog() != true)
                            return;

                        string dir = "0";
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            // Copies are spread over subfolders by integer division of the expense
                            // row count: with 450 rows the folder is "2". The count covers all
                            // Expense rows, not just this store's.
                            dir = (db.Count<Expense>() / 200).ToString();
                        }

                        string path = Path.Combine(App._appDataPath, "Expense", dir);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        // A new GUID in "N" format, 32 hex digits, names the copy so uploads with
                        // the same original name do not collide. The original extension is kept so
                        // LoadThumb can recognise images.
                        string file = Path.Combine(path, Guid.NewGuid().ToString("N") + Path.GetExtension(dlg.FileName));
                        File.Copy(dlg.FileName, file, true);

                        // Attachment holds the full path of the copy, while FileName keeps the
                        // user's original file name.
                        Expense.Attachment = file;
                        Expense.FileName = Path.GetFileName(dlg.FileName);
                        RaisePropertyChanged("Expense");
                        LoadThumb(Expense.Attachment);
                    }
                    catch(Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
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
                        // The missing-category check throws into the catch below, so it shows as
                        // an error toast and a log entry, like a database error.
                        if (Category == null)
                        {
                            throw new Exception(Language.PleaseSelectACategoryFirst);
                        }

                        Expense.CategoryId = Category.DictionaryId;

                        using (IDbConnection db = App.dbFactory.Open())
                        {
							// Id 0 marks a record not yet saved. Only then are the creation date,
							// store and creator stamped. Insert with selectIdentity returns the
							// new key, which is stored so that a second save updates instead of
							// inserting again.
							if (Expense.ExpenseId == 0)
							{
								Expense.CreateDate = DateTime.Now;
								Expense.StoreId = App.loginInfo.StoreId;
								Expense.CreateBy = App.loginInfo.Username;
								Expense.ExpenseId = Convert.ToInt32(db.Insert(Expense, selectIdentity: true));		
							}
							else
							{
								db.Update(Expense);
							}
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
						// Navigation happens only after a successful save. On error the form stays
						// open with its values.
						App.LoadPage(new ExpenseList(), Language.Expense);
                    }
                    catch(Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }));
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Loads the expense with the given id for editing. A missing id falls back to a fresh
        /// expense, and on a database error the current Expense is kept.
        /// </summary>
        internal void LoadItem(int id)
        {
            try
            {
                using(IDbConnection db = App.dbFactory.Open())
                {
                    Expense = db.SingleById<Expense>(id);

					if (Expense == null)
					{
						Expense = new Expense() { ReferenceNo = DateTime.Now.ToString("yyyyMMdd-HHmmss") };
					}
                }
            }
            catch(Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

			RaisePropertyChanged("Expense");
			// The picker shows and Save reads Category, so it follows the loaded CategoryId.
			Category = Categories.FirstOrDefault(c => c.DictionaryId == Expense.CategoryId);
			RaisePropertyChanged("Category");
            LoadThumb(Expense.Attachment);
        }

		/// <summary>
		/// Thumb gets the file path only for common image extensions, compared in lower case, so
		/// ".PNG" counts. A null path has no extension, so Thumb is cleared, and any exception
		/// clears it as well.
		/// </summary>
		void LoadThumb(string file)
		{
			try
			{
				List<string> exts = new List<string>();
				exts.Add(".bmp");
				exts.Add(".jpg");
				exts.Add(".jpeg");
				exts.Add(".png");
				exts.Add(".gif");

				string ext = Path.GetExtension(file)?.ToLower();

				if (exts.Contains(ext))
				{
					Thumb = file;
				}
				else
				{
					Thumb = null;
				}
			}
			catch
			{
				Thumb = null;
			}

			RaisePropertyChanged("Thumb");
		}
        #endregion
    }
}
