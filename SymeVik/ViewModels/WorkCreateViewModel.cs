/*
 * Records one user's working times for a day. The constructor prepares a record for today under
 * the logged-in username and loads all employees. ChangeHours recomputes the hours as times
 * change. SaveCommand recomputes the hours, looks for a stored record with the same date and
 * username, and either inserts a new row or overwrites that row's times and hours. LoadItem
 * replaces the record with one read by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class WorkCreateViewModel : BindableBase
    {
        /// <summary>
        /// Built lazily on first access and reused afterwards.
        /// </summary>
        private DelegateCommand<object> _SaveCommand;
        public WorkRecord WorkRecord { get; set; }
        public List<Employee> Users { get; set; }

        public WorkCreateViewModel()
        {
            WorkRecord = new WorkRecord
            {
                // A day without time, as sign-in stores it, so sign-out finds the record.
                Date=DateTime.Today,
                Username = App.loginInfo.Username
            };

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    // All employees are loaded unfiltered; on failure the list is empty and the
                    // error is not logged.
                    Users = db.Select<Employee>();
                }
            }
            catch
            {
                Users = new List<Employee>();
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
                        // When either time is missing, Hours keeps whatever value it already had.
                        if (WorkRecord.OutDate != null && WorkRecord.InDate != null)
                        {
                            var diff = (DateTime)WorkRecord.OutDate - (DateTime)WorkRecord.InDate;
                            // Example: in 09:00, out 17:30 gives 30,600,000 ms, divided by 1000,
                            // 60 and 60 to 8.5; 8 h 20 min gives 8.333…, stored as 8.33.
                            WorkRecord.Hours = (float)Math.Round((diff.TotalMilliseconds / 60 / 60 / 1000), 2);
                        }

                        using (var db = App.dbFactory.Open())
                        {
                            // At most one record per date and user is expected; Single
                            // matches on the exact Date value, time part included, so a date
                            // carrying a different time creates a new row.
                            var dbWorkRecord = db.Single<WorkRecord>(w => w.Date == WorkRecord.Date && w.Username == WorkRecord.Username);

                            if (dbWorkRecord == null)
                            {
                                // The row is stored under the employee the form holds and the
                                // logged-in store.
                                dbWorkRecord = new WorkRecord
                                {
                                    Date = WorkRecord.Date,
                                    Username = WorkRecord.Username,
                                    StoreId = App.loginInfo.StoreId,
                                    InDate = WorkRecord.InDate,
                                    OutDate = WorkRecord.OutDate,
                                    Hours = WorkRecord.Hours
                                };

                                // The new id goes onto the form's record, but a later save still
                                // finds the row by date and username, not by this id.
                                WorkRecord.WorkRecordId = Convert.ToInt32(db.Insert(dbWorkRecord, true));
                            }
                            else
                            {
                                // Only times and hours are overwritten; the stored row's Date,
                                // Username and StoreId stay as they were.
                                dbWorkRecord.InDate = WorkRecord.InDate;
                                dbWorkRecord.OutDate = WorkRecord.OutDate;
                                dbWorkRecord.Hours = WorkRecord.Hours;

                                db.Update(dbWorkRecord);
                            }
                        }

                        // No navigation follows, so the form stays open with its current values.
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

        /// <summary>
        /// Uses the same hour formula as SaveCommand but saves nothing, and raises a change only
        /// when both times are present.
        /// </summary>
        internal void ChangeHours()
        {
            if (WorkRecord.OutDate != null && WorkRecord.InDate != null)
            {
                var diff = (DateTime)WorkRecord.OutDate - (DateTime)WorkRecord.InDate;
                WorkRecord.Hours = (float)Math.Round((diff.TotalMilliseconds / 60 / 60 / 1000), 2);

                RaisePropertyChanged("WorkRecord");
            }
        }

        internal void LoadItem(int id)
        {

            try
            {
                using (var db = App.dbFactory.Open())
                {
                    // SingleById returns null for an unknown id; the fallback record sets no
                    // Username, unlike the one built in the constructor.
                    WorkRecord = db.SingleById<WorkRecord>(id);
                    if (WorkRecord == null)
                    {
                        WorkRecord = new WorkRecord
                        {
                            Date = DateTime.Today
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // If loading throws, WorkRecord keeps its previous value, and the view is still
                // notified below.
                App.ToastMessage(ex.Message, MessageType.Error);
            }


            // WorkRecord does not notify on its own, so replacing it needs this explicit call.
            RaisePropertyChanged("WorkRecord");
        }
    }
}
