/*
 * Runs the main shell window of a sales and inventory program. The constructor applies the saved
 * window state and, when the current terminal has a customer screen with a device name, opens that
 * display. Window_Loaded closes the window that opened this one, checks for updates on some days
 * and may prompt the user to update. The side list and the popup menu each map a Tag string to a
 * page that App.LoadPage shows, and several handlers share the same steps for closing the popup
 * through menuToggleButton and PopupMask. Sign-out writes the day's work record before handing
 * over to a new LoginWindow, closing the program may first offer a backup, and Window_Closing
 * saves size and state to the LiteDB settings store and closes the customer display.
 */
using LiteDB;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using ServiceStack.OrmLite;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using static SymeVik.Views.MessageWindow;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Optional window handed in by the caller; Window_Loaded closes it and then clears this
        /// field.
        /// </summary>
        Window _window;

        /// <summary>
        /// When window is left as null, nothing is closed on load.
        /// </summary>
        public MainWindow(Window window = null)
        {
            InitializeComponent();

            _window = window;

            txtGreeting.Text = GetGreeting();

            // This flag is written by Window_Closing when the window was last closed.
            if (App.AppSetting.WindowStateMaximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }

            // The customer screen is optional: any failure opening the database or the display is
            // swallowed, so the main window still opens without it.
            try
            {
                CustomerScreen cs;
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // OrmLite's Single returns null when no row matches, so a terminal without a
                    // customer screen row skips the display.
                    cs = db.Single<CustomerScreen>(p => p.TerminalId == App.loginInfo.TerminalId);
                }

                // A row whose DeviceName is empty counts as having no customer screen.
                if(cs != null && !string.IsNullOrEmpty(cs.DeviceName))
                {
                    // The display is kept on App so that Window_Closing can close it later.
                    App._customerDisplay = new CustomerDisplay(App.messageBus, cs);
                    CustomerScreenHelper.DisplayCustomerScreen(this, App._customerDisplay, cs.DeviceName);
                }
            }
            catch
            {

            }


        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF; clearing the field after closing means the
            // caller is closed only once.
            if (_window != null)
            {
                _window.Close();
                _window = null;
            }

            mainPage.Visibility = Visibility.Visible;

            // The update check runs only on Mondays and Fridays, judged by local time.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday 
                || DateTime.Now.DayOfWeek == DayOfWeek.Friday)
            {
                // StartNew with an async lambda returns a nested task whose outer part finishes at
                // the first await. Nothing awaits either task, so the check runs in the
                // background, and every failure has to be caught inside the lambda, as it is
                // below.
                var task = new TaskFactory().StartNew(async () =>
                {
                    try
                    {
                        var result = await WebApiHelper.GetUpdateCheck(
                            App.AppSetting.ActivateUrl, App.ProductCode, App.AppSetting.LicenseKey);

                        // A newer version sets NeedUpdate in the stored settings and in memory
                        // (which Window_Closing saves again); the prompt below shows on a later
                        // start, not this one.
                        if (result.LatestVersion > App.CurrentVersion)
                        {
                            App.AppSetting.NeedUpdate = true;
                            // Opens data.db in the app data folder only for this write. The
                            // settings are document id 1 of the AppSetting collection, and if that
                            // document is missing nothing is stored.
                            using (var db = new LiteDatabase(Path.Combine(App._appDataPath, "data.db")))
                            {
                                var col = db.GetCollection<AppSetting>("AppSetting");
                                var appSetting = col.FindById(1);
                                if (appSetting != null)
                                {
                                    appSetting.NeedUpdate = true;
                                    col.Update(appSetting);
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(typeof(MainWindow), ex);
                    }
                });


            }

            if (App.AppSetting.NeedUpdate)
            {
                // Update is the left button of this dialog.
                MessageWindow updateMessage = new MessageWindow(Languages.Language.NewVersionNowAvailable,
                    Languages.Language.Information, Languages.Language.Update, Languages.Language.Skip, MessageIcon.Info);
                updateMessage.ShowDialog();

                // Right is Skip: only then is the stored flag cleared so the prompt stops.
                // Choosing Update leaves it set, so the prompt repeats on each start until the
                // flag is cleared elsewhere.
                if (updateMessage.WindowResultButton == WindowResult.Right)
                {
                    App.AppSetting.NeedUpdate = false;
                    // A failed write is ignored. The in-memory flag is already false, and
                    // Window_Closing saves App.AppSetting again when the window closes.
                    try
                    {
                        using (var db = new LiteDatabase(Path.Combine(App._appDataPath, "data.db")))
                        {
                            var col = db.GetCollection<AppSetting>("AppSetting");
                            var appSetting = col.FindById(1);
                            if (appSetting != null)
                            {
                                appSetting.NeedUpdate = false;
                                col.Update(appSetting);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Handles a click in the side list. It closes the popup menu if it is open, finds the
        /// clicked ListBoxItem and loads the page its Tag names.
        /// </summary>
        private void lbMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // PopupMask is visible only while the popup menu is open, so its visibility tells
            // whether the menu has to be closed first.
            if(PopupMask.Visibility == Visibility.Visible)
            {
                // menuToggleButton sits in the window template, so it is looked up there. A null
                // result skips the uncheck, but the close animation still runs.
                var menuToggleButton = Template.FindName("menuToggleButton", this) as System.Windows.Controls.Primitives.ToggleButton;
                if (menuToggleButton != null) menuToggleButton.IsChecked = false;
                ((Storyboard)FindResource("menuPopupClose")).Begin();
            }

            // The handler is attached to the ListBox, so the clicked item is found by walking up
            // from OriginalSource to its ListBoxItem container. A click on empty space gives null
            // and is ignored.
            var item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null) return;

            this.lbMenu.SelectedItem = item;
            // These Tags are strings with spaces, unlike the menu Tags in MenuItemClick. A null
            // Tag gives null and falls to the default case.
            var menuTag = item.Tag?.ToString();

            Page page = null;
            var title = Languages.Language.Menu;

            // Every branch here assigns a page, so the null check below always passes for this
            // handler. An unknown tag opens the sales register.
            switch (menuTag)
            {
                case "Sales Register":
                    page = new SalesRegister(0);
                    title = Languages.Language.SalesRegister;
                    break;
                case "Sales Report":
                    page = new SalesReport();
                    title = Languages.Language.SalesReport;
                    break;

                case "Expense":
                    page = new ExpenseList();
                    title = Languages.Language.Expense;
                    break;

                case "Invoice":
                    page = new InvoiceList();
                    title = Languages.Language.Invoice;
                    break;

                case "Inventory":
                    page = new InventoryList();
                    title = Languages.Language.Inventory;
                    break;

                case "Purchase":
                    page = new PurchaseList();
                    title = Languages.Language.Purchase;
                    break;

                case "Contacts":
                    page = new ContactsList();
                    title = Languages.Language.Contacts;
                    break;

                default:
                    page = new SalesRegister(0);
                    title = Languages.Language.SalesRegister;
                    break;
            }


            if (page != null)
                App.LoadPage(page, title);
        }

        private void SignOut_Click(object sender, RoutedEventArgs e)
        {
            if (PopupMask.Visibility == Visibility.Visible)
            {
                var menuToggleButton = Template.FindName("menuToggleButton", this) as System.Windows.Controls.Primitives.ToggleButton;
                if (menuToggleButton != null) menuToggleButton.IsChecked = false;
                ((Storyboard)FindResource("menuPopupClose")).Begin();
            }

            MessageWindow signoutConfirm = 
                new MessageWindow(Languages.Language.AreYouSureToSignOut, Languages.Language.Question,
                Languages.Language.Yes, Languages.Language.No, MessageIcon.Question);

            signoutConfirm.ShowDialog();

            // Left is the Yes button; any other result keeps the user signed in.
            if (signoutConfirm.WindowResultButton == WindowResult.Left)
            {
                try
                {
                    var now = DateTime.Now;
                    // Records are matched on today's date with a zero time part, together with the
                    // signed-in username.
                    var today = now.Date;

                    using (IDbConnection db = App.dbFactory.Open())
                    {

                        var workRecord = db.Single<WorkRecord>(w => w.Date == today
                        && w.Username == App.loginInfo.Username);

                        // With no record for today, a new one is inserted with only OutDate,
                        // Username and StoreId set here, so no hours are computed for it.
                        if (workRecord == null)
                        {
                            workRecord = new WorkRecord()
                            {
                                OutDate = now,
                                Username = App.loginInfo.Username,
                                StoreId = App.loginInfo.StoreId
                            };

                            db.Insert(workRecord);
                        }
                        else
                        {
                            if (workRecord.InDate != null)
                            {
                                // InDate is nullable, so the subtraction yields a nullable
                                // TimeSpan and ?? supplies zero. The check above means that
                                // fallback is not reached here.
                                TimeSpan ts = now - workRecord.InDate ?? new TimeSpan();
                                // Converts milliseconds to hours rounded to two places. Signing in
                                // at 09:00 and out at 17:30 gives 30,600,000 ms, and dividing by
                                // 60, 60 and 1000 gives 8.5 hours.
                                workRecord.Hours = (float)Math.Round(ts.TotalMilliseconds / 60 / 60 / 1000, 2);
                            }

                            workRecord.OutDate = now;

                            db.Update(workRecord);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failed save is shown and logged, but sign-out still goes ahead below.
                    App.ToastMessage(ex.Message, MessageType.Error);
                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }


                var login = new LoginWindow();
                // Making the login window the application's main window before closing this one
                // means this close is not a main-window close. Under the OnMainWindowClose
                // shutdown mode, a main-window close would end the program.
                Application.Current.MainWindow = login;
                login.Show();
                // Close raises Window_Closing, which saves the window settings and closes the
                // customer display.
                Close();
            }
        }

        /// <summary>
        /// Handles the popup menu items. The popup is always closed and the side list selection is
        /// cleared, so no list entry stays highlighted for a page chosen here.
        /// </summary>
        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuToggleButton = Template.FindName("menuToggleButton", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (menuToggleButton != null) menuToggleButton.IsChecked = false;
            ((Storyboard)FindResource("menuPopupClose")).Begin();

            lbMenu.SelectedItem = null;

            Page page = null;
            // sender has to be a MenuItem with a non-null Tag, or the switch line throws.
            var menuItem = sender as MenuItem;
            var title = Languages.Language.Menu;
            switch (menuItem.Tag.ToString())
            {


                case "SalesRegister":
                    page = new SalesRegister(0);
                    title = Languages.Language.SalesRegister;
                    break;

                case "ReturnList":
                    page = new ReturnList();
                    title = Languages.Language.Return;
                    break;

                case "SalesReport":
                    page = new SalesReport();
                    title = Languages.Language.SalesReport;
                    break;


                case "DueList":
                    page = new DueList();
                    title = Languages.Language.Due;
                    break;

                case "InvoiceList":
                    page = new InvoiceList();
                    title = Languages.Language.Invoice;
                    break;

                case "CreateInvoice":
                    page = new InvoiceCreate(null);
                    title = Languages.Language.Invoice;
                    break;

                case "PurchaseList":
                    page = new PurchaseList();
                    title = Languages.Language.Purchase;
                    break;

                case "PurchaseCreate":
                    page = new PurchaseCreate(0);
                    title = Languages.Language.Purchase;
                    break;

                case "InventoryList":
                    page = new InventoryList();
                    title = Languages.Language.Inventory;
                    break;

                // SaleCreate shares this branch and opens the expense list.
                case "SaleCreate":
                case "ExpenseList":
                    title = Languages.Language.Expense;
                    page = new ExpenseList();
                    break;


                case "ContactsList":
                    page = new ContactsList();
                    title = Languages.Language.Contacts;
                    break;

                case "Overview":
                    page = new Overview();
                    title = Languages.Language.Overview;
                    break;

                case "DailyReport":
                    title = Languages.Language.DailyReport;
                    page = new DailyReport();
                    break;

                case "TopSales":
                    page = new TopSales();
                    title = Languages.Language.TopSales;
                    break;


                case "Profit":
                    page = new Profit();
                    title = Languages.Language.Profit;
                    break;

                case "EmployeeList":
                    page = new EmployeeList();
                    title = Languages.Language.Employee;
                    break;

                case "EmployeeCreate":
                    title = Languages.Language.Employee;
                    page = new EmployeeCreate(0);
                    break;

                case "WorkSheet":
                    page = new WorkSheet();
                    title = Languages.Language.Employee;
                    break;

                case "Store":
                    page = new Store(0);
                    title = Languages.Language.Store;
                    break;

                case "Printer":
                    page = new Printer(0);
                    title = Languages.Language.Printer;
                    break;

                case "CategoryList":
                    page = new CategoryList();
                    title = Languages.Language.Category;
                    break;

                case "DictionaryList":
                    page = new DictionaryList();
                    title = Languages.Language.Dictionary;
                    break;

                case "ItemList":
                    page = new ItemList();
                    title = Languages.Language.Item;
                    break;

                case "CustomerScreen":
                    page = new CustomerScreenSetup();
                    title = Languages.Language.CustomerScreen;
                    break;

                case "BarcodeMaker":
                    page = new BarcodeMaker();
                    title = Languages.Language.BarcodeMaker;
                    break;

                case "ItemLabel":
                    page = new ItemLabel(0);
                    title = Languages.Language.ItemLabel;
                    break;

                // DataBackup and OpenDrawer run an action and leave page null, so no page is
                // loaded for them.
                case "DataBackup":
                    BackupWindow backupWindow = new BackupWindow();
                    backupWindow.ShowDialog();
                    break;

                case "Manual":
                    page = new Manual();
                    title = Languages.Language.Manual;
                    break;

                case "OpenDrawer":
                    OpenDrawer();
                    break;

                // Unknown tags open the sales register but keep the generic Menu title.
                default:
                    page = new SalesRegister(0);
                    break;
            }


            if (page != null)
                App.LoadPage(page, title);
        }


        /// <summary>
        /// Looks up this terminal's receipt printer and sends it a drawer command in the
        /// background.
        /// </summary>
        private void OpenDrawer()
        {
            ReceiptPrinter printer;
            try
            {
               

                printer = null;

                // The lookups run on the calling thread. A missing terminal or printer throws with
                // a localized message, which the outer catch shows as a toast and logs.
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Terminal terminal = db.SingleById<Terminal>(App.loginInfo.TerminalId);

                    if (terminal == null)
                        throw new Exception(Languages.Language.TerminalDeviceNeedToSetUpFirst);

                    printer = db.SingleById<ReceiptPrinter>(terminal.PrinterId);

                    if(printer == null)
                        throw new Exception(Languages.Language.TerminalPrinterNeedToSetUpFirst);
                }

                // The printer command runs on a pool thread. Errors there are only logged, because
                // the outer try has already been left by the time they occur.
                Task.Run(() =>
                {
                    if(printer != null)
                    {
                        // The drawer opens only when the printer record has ConnectCashDrawer set.
                        if (printer.ConnectCashDrawer && printer.ConnectCashDrawer)
                        {
                            try
                            {
                                TerminalPrinting.OpenDrawer(printer);
                            }
                            catch (Exception ex2)
                            {
                                LogHelper.WriteLog(this.GetType(), ex2);
                            }
                        }
                    }
                    
                });
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from moving the whole window when touch panning
            // reaches the end of the scrollable content.
            e.Handled = true;
        }

        #region Personal Info

        private void UserInfoEditClick(object sender, RoutedEventArgs e)
        {
            userInfoPopup.IsOpen = false;
            App.LoadPage(new Profile(), Languages.Language.Account);
        }

        #endregion Personal Info

        #region common buttons event
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The mask is shown while the menu is open; clicks on it reach PopupMask_Click, which
            // closes the menu.
            PopupMask.Visibility = Visibility.Visible;
            ((Storyboard)FindResource("menuPopupOpen")).Begin();
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Collapses the mask at once rather than waiting for the close animation to finish.
            PopupMask.Visibility = Visibility.Collapsed;
            ((Storyboard)FindResource("menuPopupClose")).Begin();
        }

        private void PopupMask_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking the toggle also raises ToggleButton_Unchecked, which collapses the mask.
            var menuToggleButton = Template.FindName("menuToggleButton", this) as System.Windows.Controls.Primitives.ToggleButton;
            if (menuToggleButton != null) menuToggleButton.IsChecked = false;
            ((Storyboard)FindResource("menuPopupClose")).Begin();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Hides the mask once a storyboard using this handler completes.
            PopupMask.Visibility = Visibility.Collapsed;
        }


        #endregion End common buttons event

        /// <summary>
        /// Chooses the greeting by local hour: 0 to 11 gives morning, 12 to 16 afternoon and 17 to
        /// 23 evening. For example, 16:59 gives afternoon and 17:00 gives evening.
        /// </summary>
        private string GetGreeting()
        {
            if (DateTime.Now.Hour < 12)
                return Languages.Language.GoodMorning;

            if (DateTime.Now.Hour < 17)
                return Languages.Language.GoodAfternoon;

            return Languages.Language.GoodEvening;
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void MaximumButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

            MessageWindow closeConfirm =
                new MessageWindow(Languages.Language.AreYouSureToCloseProgram, Languages.Language.Question,
                Languages.Language.Yes, Languages.Language.No, MessageIcon.Question);

            closeConfirm.ShowDialog();

            // Only the Yes (Left) button continues; any other choice leaves the program running.
            if (closeConfirm.WindowResultButton != WindowResult.Left)
                return;

            // Offers a backup when the last one is more than seven days old. A backup made eight
            // days ago is earlier than now minus seven days and shows the window, while one made
            // six days ago does not.
            if(App.AppSetting.LastBackup < DateTime.Now.AddDays(-7))
            {
                BackupWindow backup = new BackupWindow();
                backup.ShowDialog();
            }
           
            // Closing first runs Window_Closing, so the settings are saved before Shutdown ends
            // the application.
            SystemCommands.CloseWindow(this);
            Application.Current.Shutdown();

        }

        /// <summary>
        /// Runs on every close, including the close after sign-out, and saves the window's size and
        /// state into the AppSetting document.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any failure while saving settings is ignored, so the window still closes and the
            // customer display is still closed below.
            try
            {
                using (var db = new LiteDatabase(Path.Combine(App._appDataPath, "data.db")))
                {
                    var col = db.GetCollection<AppSetting>("AppSetting");
                    // Sizes are floored at 800 by 600. A window closed at 640 wide is saved as 800
                    // wide.
                    App.AppSetting.WindowWidth = ActualWidth < 800 ? 800 : ActualWidth;
                    App.AppSetting.WindowHeight = ActualHeight < 600 ? 600 : ActualHeight;
                    App.AppSetting.WindowStateMaximized = (WindowState == WindowState.Maximized);
                    App.AppSetting.HasCustomerScreen = false;
                    // Update writes the whole in-memory settings object, so it needs the same id
                    // as the stored document. NeedUpdate and any other changed fields are saved
                    // with it.
                    col.Update(App.AppSetting);
                }
            }
            catch { }

            // Closes the customer display opened in the constructor, if one was created.
            if(App._customerDisplay != null)
            {
                App._customerDisplay.Close();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            
        }
    }
}
