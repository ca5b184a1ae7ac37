/*
 * Drives the home page of the point-of-sale app. On load it shows a greeting for the logged-in
 * user, a clock and date refreshed by a timer, and a background image. It also turns menu clicks
 * into page navigation. The timer field is shared by the load, unload and tick handlers: each load
 * creates and starts a new one, and unload stops it. Menu items name their target in a Tag string,
 * which MenuItemClick maps to a new page and a localized title before passing both to
 * App.LoadPage.
 */
using Microsoft.Win32;
using SymeVik.Languages;
using Retail.POS.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Printing;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class DashboardPage
    {
        /// <summary>
        /// Created in Page_Loaded, so it is null until the first load, which is why Page_Unloaded
        /// checks it before stopping.
        /// </summary>
        DispatcherTimer timer;

        public DashboardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception in these steps is swallowed, and the steps after the failing one are
        /// skipped; if the greeting fails, the clock, date and image stay unset.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtGreeting.Text = GetGreeting();
                timer = new DispatcherTimer();
                // Ticks are counted from page load, not from the start of a minute, so the shown
                // minute can change up to a minute after the real clock does.
                timer.Interval = TimeSpan.FromSeconds(60);
                timer.Tick += timer_Tick;
                timer.Start();

                // The invariant culture keeps English day and month names whatever language is
                // selected; 14:05 on a Tuesday in March shows "14:05 PM" and "Tuesday, March 05".
                txtTime.Text = DateTime.Now.ToString("HH:mm tt", CultureInfo.InvariantCulture);
                txtDate.Text = DateTime.Now.ToString("dddd, MMMM dd", CultureInfo.InvariantCulture);

                // Combined into an absolute path because the Uri constructor throws on a bare
                // relative file name.
                string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "welcome.png");
                bgImage.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
            }
            catch { }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The next load starts a new timer.
            timer?.Stop();
        }

        /// <summary>
        /// Uses the same formats as Page_Loaded, so the text keeps its style after the first tick.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            txtTime.Text = DateTime.Now.ToString("HH:mm tt", CultureInfo.InvariantCulture);
            txtDate.Text = DateTime.Now.ToString("dddd, MMMM dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Picks the phrase by local hour: 0–11 is morning, 12–16 afternoon and 17–23 evening. At
        /// 16:59 the hour is 16, so the greeting is afternoon; at 17:00 it is evening. If
        /// App.loginInfo is null this throws, and the catch in Page_Loaded hides the error.
        /// </summary>
        private string GetGreeting()
        {
            if (DateTime.Now.Hour < 12)
            {
                return Languages.Language.GoodMorning + ", " + App.loginInfo.Name + "!";
            }
            else if (DateTime.Now.Hour < 17)
            {
                return Languages.Language.GoodAfternoon + ", " + App.loginInfo.Name + "!";
            }
            else
            {
                return Languages.Language.GoodEvening + ", " + App.loginInfo.Name + "!";
            }
        }


        /// <summary>
        /// Expects sender to be a FrameworkElement with a non-null Tag; otherwise the member access
        /// or ToString call throws. A tag with no matching case leaves newPage null, so nothing is
        /// loaded.
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            Page newPage = null;

            FrameworkElement item = (sender as FrameworkElement);

            // Fallback title; every case that creates a page replaces it, so it is never passed to
            // LoadPage.
            string title = Languages.Language.Menu;

            switch (item.Tag.ToString())
            {
                case "SalesRegister":
                    newPage = new SalesRegister(0);
                    title = Languages.Language.SalesRegister;
                    break;
                case "ReturnList":
                    newPage = new ReturnList();
                    title = Languages.Language.Return;
                    break;
                case "SalesReport":
                    newPage = new SalesReport();
                    title = Languages.Language.SalesReport;
                    break;
                case "DueList":
                    newPage = new DueList();
                    title = Languages.Language.Due;
                    break;
                case "InvoiceList":
                    newPage = new InvoiceList();
                    title = Languages.Language.Invoice;
                    break;
                case "CreateInvoice":
                    newPage = new InvoiceCreate(null);
                    title = Languages.Language.Invoice;
                    break;
                case "PurchaseList":
                    newPage = new PurchaseList();
                    title = Languages.Language.Purchase;
                    break;
                case "PurchaseCreate":
                    newPage = new PurchaseCreate(0);
                    title = Languages.Language.Purchase;
                    break;
                case "InventoryList":
                    newPage = new InventoryList();
                    title = Languages.Language.Inventory;
                    break;
                // SaleCreate has no body of its own and falls through, so both tags open the
                // expense list.
                case "SaleCreate":
                case "ExpenseList":
                    title = Languages.Language.Expense;
                    newPage = new ExpenseList();
                    break;
                case "ContactsList":
                    newPage = new ContactsList();
                    title = Languages.Language.Contacts;
                    break;
                case "Overview":
                    newPage = new Overview();
                    title = Languages.Language.Overview;
                    break;
                case "DailyReport":
                    title = Languages.Language.DailyReport;
                    newPage = new DailyReport();
                    break;
                case "TopSales":
                    newPage = new TopSales();
                    title = Languages.Language.TopSales;
                    break;
                case "Profit":
                    newPage = new Profit();
                    title = Languages.Language.Profit;
                    break;
                case "EmployeeList":
                    newPage = new EmployeeList();
                    title = Languages.Language.Employee;
                    break;
                case "EmployeeCreate":
                    title = Languages.Language.Employee;
                    newPage = new EmployeeCreate(0);
                    break;
                case "WorkSheet":
                    newPage = new WorkSheet();
                    title = Languages.Language.Employee;
                    break;
                case "Store":
                    newPage = new Store(0);
                    title = Languages.Language.Store;
                    break;
                case "Printer":
                    newPage = new Printer(0);
                    title = Languages.Language.Printer;
                    break;
                case "CategoryList":
                    newPage = new CategoryList();
                    title = Languages.Language.Category;
                    break;
                case "DictionaryList":
                    newPage = new DictionaryList();
                    title = Languages.Language.Dictionary;
                    break;
                case "ItemList":
                    newPage = new ItemList();
                    title = Languages.Language.Item;
                    break;
                case "CustomerScreen":
                    newPage = new CustomerScreenSetup();
                    title = Languages.Language.CustomerScreen;
                    break;
                case "BarcodeMaker":
                    newPage = new BarcodeMaker();
                    title = Languages.Language.BarcodeMaker;
                    break;
                case "ItemLabel":
                    newPage = new ItemLabel(0);
                    title = Languages.Language.ItemLabel;
                    break;
                // Opens a modal window rather than a page and blocks until it closes; newPage
                // stays null, so no navigation follows and the dashboard remains shown.
                case "DataBackup":
                    BackupWindow backupWin = new BackupWindow();
                    backupWin.ShowDialog();
                    break;
                case "Manual":
                    newPage = new Manual();
                    title = Languages.Language.Manual;
                    break;
            }

            if (newPage != null)
            {
                App.LoadPage(newPage, title);
            }
        }
    }
}
