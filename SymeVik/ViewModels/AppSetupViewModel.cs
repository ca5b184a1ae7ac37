/*
 * Edits the database, feedback and activation settings shown in the set-up window. The constructor
 * copies App.AppSetting into screen fields, splitting a stored MySQL connection string into host,
 * port, name, user and password, and BuildConnection joins them back under the same keys.
 * ConnectTest only opens a connection, while SaveCommand writes the type and connection string
 * into App.AppSetting, runs DatabaseHelper.Initialize, stores the settings and raises
 * ClosingRequest. SendCommand and ActivateCommand call the web service at
 * App.AppSetting.ActivateUrl; activation stores only the returned licence key and refreshes
 * ActivationStatus.
 */
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the set-up window: tab 0 the database, tab 1 a message to the vendor, tab 2 the
    /// activation. The settings in App.AppSetting change only when they are saved.
    /// </summary>
    public class AppSetupViewModel : BindableBase
    {
        /// <summary>
        /// Raised only after a successful save, so the window can close; a failure leaves it open.
        /// </summary>
        public event EventHandler ClosingRequest;

        private int _TabSelected;
        public int TabSelected
        {
            get { return _TabSelected; }
            set
            {
                _TabSelected = value;
                RaisePropertyChanged("TabSelected");
            }
        }

        /// <summary>
        /// A new list on every read, holding the two types the window offers.
        /// </summary>
        public IList<DatabaseType> DatabaseTypes
        {
            get { return new List<DatabaseType> { DatabaseType.SQLite, DatabaseType.MySQL }; }
        }

        private DatabaseType _DatabaseType;
        public DatabaseType DatabaseType
        {
            get { return _DatabaseType; }
            set
            {
                _DatabaseType = value;
                RaisePropertyChanged("DatabaseType");
                // IsMySQL is derived from DatabaseType, so its change is announced too; without it
                // the MySQL fields would not follow the chosen type.
                RaisePropertyChanged("IsMySQL");
            }
        }

        /// <summary>
        /// The connection fields apply to MySQL only.
        /// </summary>
        public bool IsMySQL
        {
            get { return DatabaseType == DatabaseType.MySQL; }
        }

        /// <summary>
        /// These raise no change notification; they are filled in the constructor and read back by
        /// BuildConnection when a command runs.
        /// </summary>
        public string DatabaseHost { get; set; }
        public string DatabasePort { get; set; }
        public string DatabaseName { get; set; }
        public string AccessUsername { get; set; }
        public string AccessPassword { get; set; }

        public FeedbackModel Feedback { get; set; }
        public ActivateModel Activate { get; set; }
        public string ActivationStatus { get; set; }

        public AppSetupViewModel()
        {
            // Falls back to a fresh AppSetting when none is loaded, so the window still opens with
            // defaults.
            var appSetting = App.AppSetting ?? new AppSetting();

            // Any stored type other than MySQL is shown as SQLite.
            DatabaseType = appSetting.DatabaseType == DatabaseType.MySQL ? DatabaseType.MySQL : DatabaseType.SQLite;

            // The MySQL connection string is split into its fields; the keys are the ones
            // BuildConnection writes.
            var builder = new DbConnectionStringBuilder();
            // A malformed stored string makes the ConnectionString setter throw; it is only
            // logged, so the window still opens.
            try
            {
                builder.ConnectionString = appSetting.DatabaseConnecting ?? "";
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
            DatabaseHost = GetValue(builder, "Server") ?? "127.0.0.1";
            DatabasePort = GetValue(builder, "Port") ?? "3306";
            DatabaseName = GetValue(builder, "Database");
            AccessUsername = GetValue(builder, "User ID");
            AccessPassword = GetValue(builder, "Password");

            Feedback = new FeedbackModel();
            Activate = new ActivateModel { ProductCode = App.ProductCode, LicenseKey = appSetting.LicenseKey };
            SetActivationStatus();
        }

        /// <summary>
        /// Opens a connection with the settings on screen, without saving them; a failure throws.
        /// </summary>
        public void ConnectTest()
        {
            OrmLiteConnectionFactory factory;
            // For SQLite the database is the file App._sqlite under App._appDataPath, and the
            // MySQL fields play no part.
            if (DatabaseType == DatabaseType.MySQL)
                factory = new OrmLiteConnectionFactory(BuildConnection(), MySqlDialect.Provider);
            else
                factory = new OrmLiteConnectionFactory(Path.Combine(App._appDataPath, App._sqlite), SqliteDialect.Provider);

            // Opening and at once disposing is the whole test; an error from Open goes to the
            // caller, and the success toast is reached only when it does not throw.
            using (IDbConnection db = factory.Open())
            {
            }
            App.ToastMessage(Language.TheDeviceCanConnectToTheConfigurationDatabase, MessageType.Success);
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
                        var appSetting = App.AppSetting;
                        appSetting.DatabaseType = DatabaseType;
                        // For SQLite the stored connection string is left as it was, since the
                        // file path comes from App._appDataPath.
                        if (DatabaseType == DatabaseType.MySQL)
                            appSetting.DatabaseConnecting = BuildConnection();

                        // Initialize makes App.dbFactory for the new settings and creates or
                        // extends the tables, so the sign-in needs no migration afterwards.
                        if (!DatabaseHelper.Initialize(appSetting, App._appDataPath, App._sqlite))
                            throw new Exception(Language.InitializeFailed);

                        appSetting.CurrentVersion = App.CurrentVersion;
                        LoginWindowViewModel.SaveAppSetting(appSetting);

                        App.ToastMessage(Language.TheConfigurationHasBeenSuccessfullySaved, MessageType.Success);
                        // Reached only when every step above succeeded; any exception is shown as
                        // a toast and logged instead.
                        ClosingRequest?.Invoke(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }));
            }
        }

        private DelegateCommand<object> _SendCommand;
        public DelegateCommand<object> SendCommand
        {
            get
            {
                // The async lambda cannot hand an exception back to the command, so every error is
                // caught inside it.
                return _SendCommand ?? (_SendCommand = new DelegateCommand<object>(async x =>
                {
                    try
                    {
                        // The trimmed message needs at least 11 characters; for example "  too
                        // short " trims to 9 and is refused.
                        if (string.IsNullOrEmpty(Feedback.Message) || Feedback.Message.Trim().Length <= 10)
                            throw new Exception(Language.MessageLengthMustBeGreaterThan10);

                        await WebApiHelper.SubmitFeedback(App.AppSetting.ActivateUrl, Feedback);

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        // A fresh model clears the form; Feedback raises no notification of its
                        // own, hence the explicit call.
                        Feedback = new FeedbackModel();
                        RaisePropertyChanged("Feedback");
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }));
            }
        }

        private DelegateCommand<object> _ActivateCommand;
        public DelegateCommand<object> ActivateCommand
        {
            get
            {
                return _ActivateCommand ?? (_ActivateCommand = new DelegateCommand<object>(async x =>
                {
                    try
                    {
                        // The vendor service decides; only the licence key it returns is stored.
                        Activate.ProductCode = App.ProductCode;
                        var result = await WebApiHelper.GetActivate(App.AppSetting.ActivateUrl, Activate);
                        // A null reply or one without a key counts as refused, and nothing is
                        // stored.
                        if (result == null || string.IsNullOrEmpty(result.LicenseKey))
                            throw new Exception(Language.ThisIsAnUnregisteredCopy);

                        App.AppSetting.LicenseKey = result.LicenseKey;
                        LoginWindowViewModel.SaveAppSetting(App.AppSetting);
                        SetActivationStatus();

                        App.ToastMessage(Language.ActivatedPleaseRestartTheProgram, MessageType.Success);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }));
            }
        }

        private void SetActivationStatus()
        {
            // Reads the stored key in App.AppSetting, not Activate, and a null AppSetting counts
            // as not activated.
            ActivationStatus = string.IsNullOrEmpty(App.AppSetting?.LicenseKey)
                ? Language.ThisCopyOfWelnoZoIsNotActivated
                : Language.ThisCopyOfWelnoZoIsActivated;
            RaisePropertyChanged("ActivationStatus");
        }

        private string BuildConnection()
        {
            var builder = new DbConnectionStringBuilder();
            // Blank fields are left out rather than written as empty keys, and text is trimmed, so
            // a host " db1 " is stored as db1; the password is taken as typed and added only when
            // non-empty.
            if (!string.IsNullOrWhiteSpace(DatabaseHost)) builder["Server"] = DatabaseHost.Trim();
            if (!string.IsNullOrWhiteSpace(DatabasePort)) builder["Port"] = DatabasePort.Trim();
            if (!string.IsNullOrWhiteSpace(DatabaseName)) builder["Database"] = DatabaseName.Trim();
            if (!string.IsNullOrWhiteSpace(AccessUsername)) builder["User ID"] = AccessUsername.Trim();
            if (!string.IsNullOrEmpty(AccessPassword)) builder["Password"] = AccessPassword;
            return builder.ConnectionString;
        }

        private static string GetValue(DbConnectionStringBuilder builder, string key)
        {
            object value;
            // An absent key, or a value that is not a string, gives null.
            return builder.TryGetValue(key, out value) ? value as string : null;
        }
    }
}
