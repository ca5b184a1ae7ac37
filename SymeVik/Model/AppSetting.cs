using System;

namespace SymeVik.Model
{
    /// <summary>
    /// The program's settings, kept as the single document with Id 1 in the "AppSetting"
    /// collection of the LiteDB file data.db.
    /// </summary>
    public class AppSetting
    {
        /// <summary>
        /// LiteDB maps Id to the document key; every reader uses FindById(1).
        /// </summary>
        public int Id { get; set; }

        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// MySQL connection string, used when DatabaseType is MySQL.
        /// </summary>
        public string DatabaseConnecting { get; set; }

        /// <summary>
        /// Full path of the SQLite file, set by DatabaseHelper.Initialize.
        /// </summary>
        public string DatabaseFilename { get; set; }

        /// <summary>
        /// The program version the database was last migrated for; 0 until the first migration.
        /// </summary>
        public double CurrentVersion { get; set; }

        public bool NeedUpdate { get; set; }

        /// <summary>
        /// Base address of the vendor web service (activation and update check).
        /// </summary>
        public string ActivateUrl { get; set; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// Base address of the vendor web site, ending in "/".
        /// </summary>
        public string HomePage { get; set; }

        public bool WindowStateMaximized { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }

        public bool HasCustomerScreen { get; set; }

        public string BackupFolder { get; set; }

        /// <summary>
        /// DateTime.MinValue until the first backup.
        /// </summary>
        public DateTime LastBackup { get; set; }

        public AppSetting()
        {
            Id = 1;
            DatabaseType = DatabaseType.SQLite;
            // The vendor service stand-in listens on the local machine.
            ActivateUrl = "http://127.0.0.1:5080/";
            HomePage = "http://127.0.0.1:5080/";
            // The size of MainWindow.xaml.
            WindowWidth = 1024;
            WindowHeight = 700;
        }
    }

    /// <summary>
    /// The signed-in employee, held in App.loginInfo.
    /// </summary>
    public class LoginInfo
    {
        public int EmployeeId { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public RoleType RoleType { get; set; }
        public string Avatar { get; set; }
        public int StoreId { get; set; }
        public int TerminalId { get; set; }
    }
}
