/*
 * Prepares the application database at startup. It stores the SQLite file path in the settings and
 * saves them to a LiteDB file, then assigns the shared OrmLite factory App.dbFactory for MySQL or
 * SQLite. It then creates each listed table, or adds any missing columns to a table that already
 * exists. Last, it seeds a store, a terminal, an admin employee, a default category and expense
 * categories where they are missing. Initialize must run before other code opens App.dbFactory.
 * Each seed is checked first, so running it again adds no duplicates.
 */
using LiteDB;
using SymeVik.Model;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace SymeVik.Helper
{
    public static class DatabaseHelper
    {
        public static bool Initialize(AppSetting appSetting, string appDataPath, string sqlite)
        {
            // The path is set and saved even when MySQL is chosen, so the stored settings always
            // carry the combined SQLite path.
            appSetting.DatabaseFilename = Path.Combine(appDataPath, sqlite);

            using (var db = new LiteDatabase(Path.Combine(appDataPath, "data.db")))
            {
                var appSettings = db.GetCollection<AppSetting>("AppSetting");
                // LiteDB's Update replaces the document with the same id; if data.db holds no such
                // AppSetting, nothing is written and the result is ignored.
                appSettings.Update(appSetting);
            }

            // Any other DatabaseType returns false before any table work, leaving App.dbFactory as
            // it was.
            if (appSetting.DatabaseType == DatabaseType.MySQL)
            {
                App.dbFactory = new OrmLiteConnectionFactory(appSetting.DatabaseConnecting, MySqlDialect.Provider) { AutoDisposeConnection = true };
            }
            else if (appSetting.DatabaseType == DatabaseType.SQLite)
            {
                App.dbFactory = new OrmLiteConnectionFactory(appSetting.DatabaseFilename, SqliteDialect.Provider) { AutoDisposeConnection = true };
            }
            else
            {
                return false;
            }

            // Taken once and used as the CreateDate of a newly seeded admin.
            var now = DateTime.Now;

            // Tables are created in this list's order; a model type that is not listed here gets
            // neither a table nor new columns at startup.
            var tables = new List<Type>
            {
                typeof(Contacts),typeof(CustomerCredit),
                typeof(Order), typeof(OrderTax),typeof(OrderItem),typeof(OrderItemTax),typeof(OrderReturn),typeof(OrderReturnItem),typeof(Invoice),
                typeof(Category), typeof(Item),typeof(ItemTax),typeof(ItemVariation),typeof(Purchase),typeof(PurchaseItem),typeof(DuePayment),
                typeof(Expense), typeof(Store),typeof(Dictionary),typeof(Tax),typeof(Warehouse),typeof(Terminal), typeof(CustomerScreen), typeof(Employee),typeof(WorkRecord),
                typeof(ReceiptPrinter), typeof(LabelPrinter)
            };

            using (var db = App.dbFactory.Open())
            {
                foreach (var type in tables)
                {
                    // Existence is checked by type.Name, while CheckSchema resolves the name
                    // through GetTableName, which prefers a model Alias.
                    if (!db.TableExists(type.Name))
                    {
                        db.CreateTable(false, type);
                    }
                    else
                    {
                        // Existing tables are only extended, so a new model property becomes a new
                        // column without any separate migration step.
                        CheckSchema(db, type);
                    }
                }

                // Only the first store found is used, and every seed below is keyed on its
                // StoreId.
                var store = db.Select<Store>().FirstOrDefault();
                if (store == null)
                {
                    store = new Store();
                    // Insert with selectIdentity true, as on the terminal insert below, gives the
                    // id used as the new key.
                    store.StoreId = Convert.ToInt32(db.Insert(store, true));
                }

                // A terminal is added only if this store has none; its id is then stored on a
                // newly created admin.
                var terminal = db.Single<Terminal>(t => t.StoreId == store.StoreId);
                if (terminal == null)
                {
                    terminal = new Terminal { StoreId = store.StoreId, Name = "Terminal1" };
                    terminal.TerminalId = Convert.ToInt32(db.Insert(terminal, true));
                }

                // An existing admin keeps all its data except its role, which is set back to Admin
                // on every run.
                var admin = db.Single<Employee>(e => e.Username == "admin");
                if (admin == null)
                {
                    admin = new Employee
                    {
                        CreateDate = now,
                        FirstName = "Admin",
                        RoleType = RoleType.Admin,
                        Username = "admin",
                        Password = "1234",
                        TerminalId = terminal.TerminalId,
                        StoreId = store.StoreId
                    };
                    // Inserted with selectIdentity false because the new admin's id is not needed
                    // afterwards.
                    db.Insert(admin, false);
                }
                else
                {
                    admin.RoleType = RoleType.Admin;
                    db.Update(admin);
                }

                // The default category is added only when the store has no categories at all.
                if (db.Count<Category>(c => c.StoreId == store.StoreId) == 0)
                {
                    db.Insert(new Category { StoreId = store.StoreId, Name = "Default", IsEnabled = true, ProfitType = ProfitType.Regular, Sort = 10 }, false);
                }

                // The whole expense list is seeded only when the store has no expense entries, so
                // entries later deleted by hand are not restored while any remain. Sort values
                // step by 10, from 10 to 170.
                if (db.Count<Dictionary>(d => d.StoreId == store.StoreId && d.DictionaryType == DictionaryType.Expense) == 0)
                {
                    var dictionaries = new List<Dictionary>
                    {
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Accounting & Legal", Value="Accounting & Legal", Sort = 10, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Business Fees & Licenses", Value="Business Fees & Licenses", Sort = 20, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Consulting Fee", Value="Consulting Fee", Sort = 30, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="CPP", Value="CPP", Sort = 40, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Freight", Value="Freight", Sort = 50, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Insurance", Value="Insurance", Sort = 60, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Interest & Bank Charge", Value="Interest & Bank Charge", Sort = 70, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Memberships", Value="Memberships", Sort = 80, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Miscellaneous", Value="Miscellaneous", Sort=90, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Office Suppliers", Value="Office Suppliers", Sort = 100, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Realized Exchange Gain / Loss", Value="Realized Exchange Gain / Loss", Sort = 110, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Rent", Value="Rent", Sort = 120, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Repair & Maintenance", Value="Repair & Maintenance", Sort = 130, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Telephone", Value="Telephone", Sort = 140, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Utilities", Value="Utilities", Sort = 150, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="Wage & Salaries", Value="Wage & Salaries", Sort = 160, StoreId = store.StoreId
                        },
                        new Dictionary
                        {
                            DictionaryType=DictionaryType.Expense, IsEnabled=true, Name="WCB", Value="WCB", Sort = 170, StoreId = store.StoreId
                        }
                    };
                    // All seventeen entries are written in one InsertAll call.
                    db.InsertAll(dictionaries);
                }
            }
            return true;
        }


        /// <summary>
        /// Adds columns for model fields that the table lacks. Any exception is logged and
        /// swallowed, so Initialize goes on to the next table.
        /// </summary>
        static void CheckSchema(IDbConnection db, Type T)
        {
            try
            {
                var tablename = GetTableName(T);
                // A missing table returns without change; only existing tables are compared field
                // by field.
                if (!db.TableExists(tablename))
                    return;

                foreach (var fd in T.GetModelDefinition().FieldDefinitions)
                {
                    // The field definition object is modified in place, so a null default becomes
                    // an empty string before AddColumn uses it.
                    fd.DefaultValue = fd.DefaultValue ?? "";
                    if (!db.ColumnExists(fd.FieldName, tablename))
                        db.AddColumn(T, fd);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(typeof(DatabaseHelper), ex);
            }
        }

        /// <summary>
        /// Uses the model's Alias when it has one, or else the type name without its namespace, for
        /// example "SymeVik.Model.Item" becomes "Item".
        /// </summary>
        private static string GetTableName(Type T)
        {
            var modelDef = T.GetModelDefinition();
            if (modelDef.Alias != null) return modelDef.Alias;
            // Used only when no Alias is set; the text after the last dot is kept.
            var tableName = T.ToString();
            if (tableName.Contains(".")) tableName = tableName.Substring(tableName.LastIndexOf(".") + 1);

            return tableName;
        }
    }
}
