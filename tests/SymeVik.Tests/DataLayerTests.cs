/*
 * Runs the program's data-layer calls against two dialects, each test on a fresh database built by
 * Database: a new SQLite file in a folder unique to this run, or the shared MySQL schema with
 * every listed table dropped first. CreateOrExtendTables repeats the program's startup loop,
 * creating absent tables and passing existing ones to the private DatabaseHelper.CheckSchema
 * through reflection; OrderHelper.CalculateOrder is reached the same way. The Databases fixture is
 * built before the tests of the class run, and it must come first because it creates the SQLite
 * folder and takes the MySQL lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Model;
using Xunit;

namespace SymeVik.Tests
{
    /// <summary>
    /// The data layer as the program uses it, through its own models, on SQLite and on the local
    /// MariaDB that .ci/start-mariadb.sh starts. DatabaseHelper.Initialize stores the factory in
    /// App.dbFactory, and App derives from WPF's Application, which cannot be loaded on .NET here; so
    /// the factory is made as Initialize makes it and the tables of its list are created and
    /// extended as it does, with its own CheckSchema.
    /// </summary>
    public class DataLayerTests : IClassFixture<DataLayerTests.Databases>
    {
        /// <summary>
        /// Every run and every MySQL test uses this one schema, so the tests drop and recreate its
        /// tables and rely on the fixture's lock to keep concurrent runs apart.
        /// </summary>
        const string MySqlConnection = "Server=127.0.0.1;Port=3306;Database=symevik_test;Uid=symevik;Pwd=symevik;";

        // The list in DatabaseHelper.Initialize.
        static readonly Type[] Tables =
        {
            typeof(Contacts), typeof(CustomerCredit),
            typeof(Order), typeof(OrderTax), typeof(OrderItem), typeof(OrderItemTax), typeof(OrderReturn), typeof(OrderReturnItem), typeof(Invoice),
            typeof(Category), typeof(Item), typeof(ItemTax), typeof(ItemVariation), typeof(Purchase), typeof(PurchaseItem), typeof(DuePayment),
            typeof(Expense), typeof(Store), typeof(Dictionary), typeof(Tax), typeof(Warehouse), typeof(Terminal), typeof(CustomerScreen), typeof(Employee), typeof(WorkRecord),
            typeof(ReceiptPrinter), typeof(LabelPrinter)
        };

        /// <summary>
        /// Both lookups find non-public static methods by name only; if one is renamed or made
        /// public, GetMethod gives null and every test that invokes it fails with a
        /// NullReferenceException.
        /// </summary>
        static readonly MethodInfo CheckSchema = typeof(DatabaseHelper).GetMethod("CheckSchema", BindingFlags.NonPublic | BindingFlags.Static);

        static readonly MethodInfo CalculateOrder = typeof(OrderHelper).GetMethod("CalculateOrder", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Computed once when the class is first used, so the fixture and every Database call share
        /// it; the Guid keeps separate test processes on one machine from sharing files.
        /// </summary>
        static readonly string SqliteFolder = Path.Combine(Path.GetTempPath(), "symevik-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Holds a server lock while the tests run, so that test runs at the same time take turns on
        /// the shared MySQL database; removes the SQLite files at the end.
        /// </summary>
        public sealed class Databases : IDisposable
        {
            /// <summary>
            /// Opened in the field initializer, before the constructor body runs, and kept open for
            /// the fixture's whole life because a MySQL named lock belongs to the session that took
            /// it.
            /// </summary>
            readonly IDbConnection db = new OrmLiteConnectionFactory(MySqlConnection, MySqlDialect.Provider).Open();

            public Databases()
            {
                // Blocks for up to 600 seconds while another session holds the lock of this name.
                Exec(db, "SELECT GET_LOCK('symevik_tests', 600)");
                Directory.CreateDirectory(SqliteFolder);
            }

            public void Dispose()
            {
                // Closing the session releases the named lock taken in the constructor.
                db.Dispose();
                // Pooled SQLite connections can keep the database files open; clearing the pools
                // closes them so that the recursive delete can remove the files.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                Directory.Delete(SqliteFolder, true);
            }
        }

        /// <summary>
        /// Runs SQL whose results are not needed, such as DDL and the lock call, through the
        /// connection's plain ADO.NET command.
        /// </summary>
        static void Exec(IDbConnection db, string sql)
        {
            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>An empty database with the tables made as Initialize makes them.</summary>
        static OrmLiteConnectionFactory Database(string dialect)
        {
            // A new Guid-named file gives each SQLite test an empty database; MySQL has one shared
            // database, so its tables are dropped below instead.
            var factory = dialect == "SQLite"
                ? new OrmLiteConnectionFactory(Path.Combine(SqliteFolder, Guid.NewGuid().ToString("N") + ".sqlite"), SqliteDialect.Provider) { AutoDisposeConnection = true }
                : new OrmLiteConnectionFactory(MySqlConnection, MySqlDialect.Provider) { AutoDisposeConnection = true };
            using (var db = factory.Open())
            {
                if (dialect == "MySQL")
                {
                    // Builds one statement such as DROP TABLE IF EXISTS `Contacts`,
                    // `CustomerCredit`, … with backquoted names, so the loop below finds none of
                    // the tables and creates each from the current models.
                    Exec(db, "DROP TABLE IF EXISTS " + string.Join(", ", Tables.Select(t => "`" + t.Name + "`")));
                }
                // On a fresh database every table is missing, so only CreateTable runs here; the
                // CheckSchema branch is reached when a test calls this again on existing tables.
                CreateOrExtendTables(db);
            }
            return factory;
        }

        /// <summary>The loop of DatabaseHelper.Initialize.</summary>
        static void CreateOrExtendTables(IDbConnection db)
        {
            foreach (var type in Tables)
            {
                if (!db.TableExists(type.Name))
                {
                    // The false argument asks that an existing table not be dropped; here the
                    // table is known to be absent.
                    db.CreateTable(false, type);
                }
                else
                {
                    // CheckSchema is static, so the target is null; an exception thrown inside it
                    // reaches the test wrapped in a TargetInvocationException.
                    CheckSchema.Invoke(null, new object[] { db, type });
                }
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void TablesAreCreatedAndAnOlderTableGetsTheNewColumns(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                // The table name is the assertion message, so a failure names the missing table.
                Assert.All(Tables, t => Assert.True(db.TableExists(t.Name), t.Name));

                // A Terminal table from before PrinterId, FooterText and the others, with a row.
                Exec(db, "DROP TABLE Terminal");
                // Old.Terminal has the same class name, and the table is named after the class, as
                // the TableExists calls on type names assume; this makes a Terminal table with
                // only the TerminalId and Name columns.
                db.CreateTable(false, typeof(Old.Terminal));
                // On the just-created table this row gets TerminalId 1, which SingleById reads
                // back below.
                db.Insert(new Old.Terminal { Name = "Till 1" });

                // Terminal now exists, so this time it goes to CheckSchema, as do all the other
                // tables.
                CreateOrExtendTables(db);

                var till = db.SingleById<Terminal>(1);
                Assert.Equal("Till 1", till.Name);
                // The row predates the new columns; the test expects CheckSchema to leave it with
                // PrinterId 0, an empty FooterText and StoreId 1 rather than nulls.
                Assert.Equal(0, till.PrinterId);
                Assert.Equal("", till.FooterText);
                Assert.Equal(1, till.StoreId);
                // ColumnExists takes the column name first and the table name second.
                Assert.True(db.ColumnExists("FooterText", "Terminal"));
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void InsertGivesTheNewIdOrTheRowCountAndDefaultsFillNulls(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                // As Initialize seeds the first store and its terminal.
                var store = new Store();
                // With selectIdentity true, Insert returns the new key as a number, which
                // Convert.ToInt32 turns into the int field.
                store.StoreId = Convert.ToInt32(db.Insert<Store>(store, true));
                var terminal = new Terminal { StoreId = store.StoreId, Name = "Terminal1" };
                terminal.TerminalId = Convert.ToInt32(db.Insert<Terminal>(terminal, true));
                // Both tables start empty, so the store and Terminal1 each get key 1, and
                // Terminal2 then gets 2.
                Assert.Equal(1, store.StoreId);
                Assert.Equal(2, db.Insert(new Terminal { Name = "Terminal2" }, selectIdentity: true));

                // With selectIdentity false, the value returned is the count of inserted rows,
                // here 1, not the new key.
                Assert.Equal(1, db.Insert<Category>(new Category { StoreId = store.StoreId, Name = "Default", IsEnabled = true, Sort = 10 }, false));

                var found = db.Single<Terminal>(t => t.StoreId == store.StoreId);
                Assert.Equal("Terminal1", found.Name);
                // Location was never set, yet the test expects an empty string; the store,
                // inserted with no name, is expected to read back as "Store name".
                Assert.Equal("", found.Location);
                Assert.Equal("Store name", db.SingleById<Store>(1).Name);
                // A missing key gives null, not an exception.
                Assert.Null(db.SingleById<Store>(2));
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void PredicatesOfTheListScreens(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                // Five orders: three completed on 10 March at 9, 10 and 11 o'clock, one cancelled
                // at noon, and one completed at midnight starting 11 March.
                var day = new DateTime(2024, 3, 10);
                db.Insert(new Order { Date = day.AddHours(9), InvoiceNo = "A-100", Customer = "ÉLISE Roy", OrderStatus = OrderStatus.Completed });
                db.Insert(new Order { Date = day.AddHours(10), InvoiceNo = null, Customer = "Bob", OrderStatus = OrderStatus.Completed });
                db.Insert(new Order { Date = day.AddHours(11), InvoiceNo = null, Customer = "Marie-Élise", OrderStatus = OrderStatus.Completed });
                db.Insert(new Order { Date = day.AddHours(12), InvoiceNo = "A-101", Customer = "Élise", OrderStatus = OrderStatus.Cancelled });
                db.Insert(new Order { Date = day.AddDays(1), InvoiceNo = "A-102", Customer = "Élise", OrderStatus = OrderStatus.Completed });

                // The day's range as the sales screens give it, an enum, and Contains in another
                // case on columns that may be NULL.
                DateTime from = day, to = day.AddDays(1);
                string keywords = "élise";
                // Both bounds are strict: the order at exactly midnight of the next day fails Date
                // < to, and the cancelled one fails the status test, which leaves A-100, Bob's
                // order and Marie-Élise's order.
                var q = db.From<Order>().Where(o => o.Date > from && o.Date < to && o.OrderStatus == OrderStatus.Completed);
                // "élise" must match "ÉLISE Roy" and "Marie-Élise" regardless of case, accented
                // letter included; for a NULL InvoiceNo the Contains test yields NULL, so the
                // Customer test alone decides, and it rejects Bob.
                q.And(v => v.InvoiceNo.Contains(keywords) || v.Customer.Contains(keywords));
                // The query has no ORDER BY; the expected list follows insertion order: A-100 at 9
                // o'clock, then the NULL invoice number of Marie-Élise's order at 11.
                Assert.Equal(new[] { "A-100", null }, db.Select(q).Select(o => o.InvoiceNo));
                // Without the date and status filters, "a-" matches A-100, A-101 and A-102
                // regardless of case, and the two NULL invoice numbers are not counted.
                Assert.Equal(3, db.Count<Order>(o => o.InvoiceNo.Contains("a-")));

                // The low-stock filter of the inventory: a bool column and a column against a column.
                db.Insert(new Item { Name = "Low", Code = "1", LowStockAlert = true, Quantity = 2, LowStock = 5 });
                db.Insert(new Item { Name = "Enough", Code = "2", LowStockAlert = true, Quantity = 6, LowStock = 5 });
                db.Insert(new Item { Name = "No alert", Code = "3", LowStockAlert = false, Quantity = 2, LowStock = 5 });
                db.Insert(new Item { Name = "Out", Code = "4", LowStockAlert = true, Quantity = 0, LowStock = 5 });
                // Only Low passes: Enough fails Quantity < LowStock (6 against 5), No alert fails
                // the bool test, and Out fails Quantity > 0.
                var low = db.Select(db.From<Item>().Where(v => v.LowStockAlert && v.Quantity < v.LowStock && v.Quantity > 0));
                Assert.Equal("Low", Assert.Single(low).Name);
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void LoadSelectFillsTheReferencedLists(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                // Inserted first into an empty table, Taxed gets key 1 and Plain gets key 2, which
                // the ItemId ordering below relies on.
                var taxed = (int)db.Insert(new Item { Name = "Taxed", Code = "T", StoreId = 1 }, true);
                db.Insert(new Item { Name = "Plain", Code = "P", StoreId = 1 });
                db.Insert(new ItemTax { ItemId = taxed, Name = "GST", Rate = 5 });
                db.Insert(new ItemTax { ItemId = taxed, Name = "PST", Rate = 7 });

                // LoadSelect fills each item's Taxes from the ItemTax rows whose ItemId points at
                // it.
                var items = db.LoadSelect(db.From<Item>().Where(v => v.StoreId == 1).OrderBy(v => v.ItemId));

                // The names are sorted because the order in which the child rows load is not
                // asserted.
                Assert.Equal(new[] { "GST", "PST" }, items[0].Taxes.Select(t => t.Name).OrderBy(n => n));
                Assert.Empty(items[1].Taxes);
                // A plain Select does not load the references, and here the test expects Taxes to
                // be an empty list rather than null, since Assert.Empty rejects null.
                Assert.Empty(db.Select<Item>(v => v.ItemId == taxed)[0].Taxes);
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void UpdateOnlyWritesTheNamedColumnsAndUpdateAddChangesTrackedStock(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                var id = (int)db.Insert(new Terminal { Name = "Till", PrinterId = 1 }, true);
                // Only PrinterId is written, so the null Name of the Terminal passed in does not
                // overwrite "Till".
                db.UpdateOnly(new Terminal { PrinterId = 7 }, t => t.PrinterId, t => t.TerminalId == id);
                var till = db.SingleById<Terminal>(id);
                Assert.Equal(7, till.PrinterId);
                Assert.Equal("Till", till.Name);

                db.Insert(new ItemTax { TaxId = 3, ItemId = 1, Name = "GST", TaxType = TaxType.Fixed, Rate = 5 });
                // The anonymous type names the three columns to write; ItemId, 0 in the object
                // passed in, stays 1.
                db.UpdateOnly(new ItemTax { Name = "HST", Rate = 13, TaxType = TaxType.Percentage }, ev => new { ev.Name, ev.Rate, ev.TaxType }, ev => ev.TaxId == 3);
                var tax = db.Select<ItemTax>().Single();
                Assert.Equal(("HST", 13d, TaxType.Percentage, 1), (tax.Name, tax.Rate, tax.TaxType, tax.ItemId));

                var tracked = new Item { Name = "Tracked", Code = "1", Quantity = 10, StockTracking = true };
                tracked.ItemId = (int)db.Insert(tracked, true);
                var untracked = (int)db.Insert(new Item { Name = "Untracked", Code = "2", Quantity = 10, StockTracking = false }, true);
                var sold = new Item { ItemId = tracked.ItemId, Quantity = 2.5 };
                // UpdateAdd adds the value to the column in SQL, so Quantity goes from 10 to 10 +
                // (−2.5) = 7.5, and only for a row whose StockTracking is true.
                db.UpdateAdd<Item>(() => new Item { Quantity = -sold.Quantity }, t => t.ItemId == sold.ItemId && t.StockTracking == true);
                // The untracked item fails the StockTracking condition, so its Quantity stays 10.
                db.UpdateAdd<Item>(() => new Item { Quantity = -sold.Quantity }, t => t.ItemId == untracked && t.StockTracking == true);
                Assert.Equal(7.5, db.SingleById<Item>(tracked.ItemId).Quantity);
                Assert.Equal(10, db.SingleById<Item>(untracked).Quantity);
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void CountIgnoresThePageThatSelectReads(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                // C1 to C6 are customers and C7 is a supplier.
                for (int i = 1; i <= 7; i++)
                {
                    db.Insert(new Contacts { FirstName = "C" + i, EmailAddress = i + "@example.com", ContactsType = i == 7 ? ContactsType.Supplier : ContactsType.Customer });
                }

                var q = db.From<Contacts>().Where(c => c.ContactsType == ContactsType.Customer);
                Assert.Equal(6, db.Count(q));
                // Descending by key gives C6, C5, C4, C3, C2, C1; skipping 3 and taking 2 leaves
                // C3 and C2, while Count on the same query still gives all 6 customers.
                q = q.OrderByDescending(m => m.ContactsId).Skip(3).Take(2);
                Assert.Equal(6, db.Count(q));
                Assert.Equal(new[] { "C3", "C2" }, db.Select<Contacts>(q).Select(c => c.FirstName));
            }
        }

        [Theory, InlineData("SQLite"), InlineData("MySQL")]
        public void ATransactionWithoutCommitIsRolledBack(string dialect)
        {
            using (var db = Database(dialect).Open())
            {
                var id = (int)db.Insert(new Item { Name = "Tea", Code = "1", Quantity = 10 }, true);
                // Commands on db join the transaction opened on it; disposing the transaction
                // without Commit rolls back both the insert and the stock change, so Quantity
                // stays 10 rather than 15.
                using (IDbTransaction transaction = db.OpenTransaction())
                {
                    db.Insert(new Purchase { InvoiceNo = "P-1" }, selectIdentity: true);
                    db.UpdateAdd<Item>(() => new Item { Quantity = 5 }, t => t.ItemId == id);
                }
                Assert.Equal(0, db.Count<Purchase>());
                Assert.Equal(10, db.SingleById<Item>(id).Quantity);

                using (IDbTransaction transaction = db.OpenTransaction())
                {
                    db.Insert(new Purchase { InvoiceNo = "P-2" }, selectIdentity: true);
                    // After Commit, only P-2 remains, because the first purchase was rolled back.
                    transaction.Commit();
                }
                Assert.Equal("P-2", db.Select<Purchase>().Single().InvoiceNo);
            }
        }

        [Fact]
        public void SaleFiguresFollowTheTaxTypesTheProfitCategoriesAndThePaidAmount()
        {
            // Runs on SQLite only.
            using (var db = Database("SQLite").Open())
            {
                // Regular leaves ProfitType and ProfitValue at their defaults, and Gross sets only
                // ProfitAsNetSales.
                int regular = (int)db.Insert(new Category { Name = "Regular" }, true);
                int percent = (int)db.Insert(new Category { Name = "Percent", ProfitType = ProfitType.Percent, ProfitValue = 20 }, true);
                int fixedProfit = (int)db.Insert(new Category { Name = "Fixed", ProfitType = ProfitType.Fixed, ProfitValue = 3 }, true);
                int gross = (int)db.Insert(new Category { Name = "Gross", ProfitAsNetSales = true }, true);
                var items = new List<OrderItem>
                {
                    new OrderItem { CategoryId = regular, Quantity = 2, RetailPrice = 10, Discount = 1, CostPrice = 4, Taxes = new List<OrderItemTax>
                    {
                        new OrderItemTax { Name = "Eco", TaxType = TaxType.Fixed, Rate = 0.5 },
                        new OrderItemTax { Name = "GST", TaxType = TaxType.Percentage, Rate = 5 }
                    } },
                    new OrderItem { CategoryId = percent, Quantity = 1, RetailPrice = 50, CostPrice = 30, Taxes = new List<OrderItemTax>
                    {
                        new OrderItemTax { Name = "GST", TaxType = TaxType.Percentage, Rate = 5 }
                    } },
                    new OrderItem { CategoryId = fixedProfit, Quantity = 4, RetailPrice = 5, CostPrice = 1 },
                    new OrderItem { CategoryId = gross, Quantity = 1, RetailPrice = 30, CostPrice = 10 }
                };
                var order = new Order { PaidAmount = 100 };

                // The arguments go in the order db, order, items; the method writes its figures
                // into the order and into each item.
                CalculateOrder.Invoke(null, new object[] { db, order, items });

                // Subtotals: 2 × 10 less a discount of 1 per unit = 18, then 50, 4 × 5 = 20 and
                // 30, so the order subtotal is 118 and its discount is 2.
                Assert.Equal(new[] { 18m, 50m, 20m, 30m }, items.Select(i => i.Subtotal));
                // Eco is fixed at 0.5 per unit × 2 = 1.0; GST is 5 % of 18 plus 5 % of 50 = 0.9 +
                // 2.5 = 3.4; together that is 4.4. The total is 118 + 4.4 = 122.4, since the
                // discount is already out of the subtotal.
                Assert.Equal((118m, 2m, 4.4m, 122.4m), (order.Subtotal, order.Discount, order.Tax, order.Total));
                Assert.Equal(new[] { ("Eco", 1.0m), ("GST", 3.4m) }, order.Taxes.Select(t => (t.Name, t.Amount)).OrderBy(t => t.Name));
                // Profit 10 + 20 % of 50 + 3 × 4 + 20; the gross-profit category counts its profit as sales.
                Assert.Equal((52m, 108m), (order.Profit, order.NetSales));
                // NetSales above is 118 with the gross item's 30 replaced by its profit of 20,
                // giving 108; here 122.4 − 100 leaves 22.4 due and no change.
                Assert.Equal((22.4m, 0m), (order.DueAmount, order.ChangeAmount));

                // Worked out again with more paid: the tax rows are rebuilt, not added to.
                order.PaidAmount = 130;
                CalculateOrder.Invoke(null, new object[] { db, order, items });
                // Paying 130 against 122.4 leaves change of 7.6 and nothing due.
                Assert.Equal((0m, 7.6m), (order.DueAmount, order.ChangeAmount));
                // Still 4.4, where appended rows would give 8.8.
                Assert.Equal(4.4m, order.Taxes.Sum(t => t.Amount));
            }
        }
    }

    namespace Old
    {
        /// <summary>The Terminal table of an older version of the program.</summary>
        public class Terminal
        {
            /// <summary>
            /// Only these two columns exist in the older table, so CheckSchema has to add every
            /// other Terminal column.
            /// </summary>
            [PrimaryKey]
            [AutoIncrement]
            public int TerminalId { get; set; }

            [StringLength(100), Required]
            public string Name { get; set; }
        }
    }
}
