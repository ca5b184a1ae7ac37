using LiteDB;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the sign-in window: loads the settings record, prepares the database and signs the
    /// employee in.
    /// </summary>
    public class LoginWindowViewModel : BindableBase
    {
        public AppSetting AppSetting { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public LoginWindowViewModel()
        {
            // After a sign-out the settings already in memory are kept, since they may hold
            // changes not yet written to data.db.
            if (App.dbFactory != null && App.AppSetting != null)
            {
                AppSetting = App.AppSetting;
                return;
            }

            try
            {
                // The settings live in data.db as the single record with id 1; it is created on
                // the first start so later updates have a record to change.
                using (var db = new LiteDatabase(Path.Combine(App._appDataPath, "data.db")))
                {
                    var col = db.GetCollection<AppSetting>("AppSetting");
                    AppSetting = col.FindById(1);
                    if (AppSetting == null)
                    {
                        col.Insert(1, new AppSetting());
                        AppSetting = col.FindById(1);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }

            AppSetting = AppSetting ?? new AppSetting();
            App.AppSetting = AppSetting;
        }

        /// <summary>
        /// Creates or extends the tables for the running version and then stores that version, so
        /// the migration does not run again.
        /// </summary>
        public async Task MigrateDatabase()
        {
            try
            {
                var appSetting = AppSetting;
                bool initialized = await Task.Run(() => DatabaseHelper.Initialize(appSetting, App._appDataPath, App._sqlite));
                // An unset database type leaves nothing migrated; the sign-in below reports it.
                if (initialized)
                {
                    AppSetting.CurrentVersion = App.CurrentVersion;
                    SaveAppSetting(AppSetting);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
        }

        /// <summary>
        /// Checks the employee's username and password. On success it fills App.loginInfo, applies
        /// the store's culture and records today's sign-in; otherwise it says why and returns false.
        /// </summary>
        public bool LoginCommand()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
                    throw new Exception(Language.AllFieldsAreRequired);

                // The connection factory is made once per start; the migration or the set-up
                // window may already have made it.
                if (App.dbFactory == null
                    && !DatabaseHelper.Initialize(AppSetting, App._appDataPath, App._sqlite))
                    throw new Exception(Language.SetupDatabase);

                string username = Username.Trim();
                Employee employee;
                Store store;
                using (IDbConnection db = App.dbFactory.Open())
                {
                    employee = db.Single<Employee>(e => e.Username == username);
                    if (employee == null || employee.Password != Password)
                        throw new Exception(Language.TheUsernameOrPasswordIsIncorrect);

                    store = db.SingleById<Store>(employee.StoreId);

                    App.loginInfo = new LoginInfo
                    {
                        StoreId = employee.StoreId,
                        TerminalId = employee.TerminalId,
                        Username = employee.Username,
                        EmployeeId = employee.EmployeeId,
                        Name = employee.Name.Trim(),
                        RoleType = employee.RoleType,
                        Avatar = employee.Avatar
                    };

                    // One work record per user and day: the first sign-in sets InDate, and the
                    // sign-out closes it with the hours.
                    var now = DateTime.Now;
                    var today = now.Date;
                    string recordUser = employee.Username;
                    var workRecord = db.Single<WorkRecord>(w => w.Date == today && w.Username == recordUser);
                    if (workRecord == null)
                    {
                        db.Insert(new WorkRecord
                        {
                            Date = today,
                            InDate = now,
                            Username = recordUser,
                            StoreId = employee.StoreId
                        });
                    }
                    else if (workRecord.InDate == null)
                    {
                        workRecord.InDate = now;
                        db.Update(workRecord);
                    }
                }

                // The store's culture sets number, date and currency formats and the interface
                // language; WPF takes it only once per run, hence the restart notice on change.
                string culture = string.IsNullOrEmpty(store?.CurrentCulture) ? "en-US" : store.CurrentCulture;
                App.SetCultures(culture, culture, true);

                return true;
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }
        }

        internal static void SaveAppSetting(AppSetting appSetting)
        {
            using (var db = new LiteDatabase(Path.Combine(App._appDataPath, "data.db")))
            {
                var col = db.GetCollection<AppSetting>("AppSetting");
                col.Upsert(1, appSetting);
            }
        }
    }
}
