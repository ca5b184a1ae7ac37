/*
 * Application startup and shared services for a single-instance WPF program: CreateShell builds
 * the per-user data folders, logging, the UI-thread message bus and the default Window and Page
 * styles, and then returns the login window. The other static helpers are called from view models
 * and pages. ToastMessage shows a short notification, and LoadPage swaps the main window's Frame
 * content. DoEvents pumps the dispatcher so that a busy spinner appears before slow work starts.
 * SetCultures sets the culture, currency symbol and default fonts. The static fields carry the
 * data path, database factory, login details and culture, shared across the program.
 */
using BarcodeLib;
using Hellang.MessageBus;
using log4net;
using log4net.Config;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Properties;
using SymeVik.Views;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Unity;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using Enumerable = System.Linq.Enumerable;

namespace SymeVik
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : PrismApplication
    {
        private static Mutex _mutex = null;
        public static string SoftwareName = "WelnoZo";
        public static double CurrentVersion = 2.9;
        public static string ProductCode = "OTREW";
        public static DateTime ReleaseDate = new DateTime(2021, 1, 4);

        /// <summary>
        /// Empty until CreateShell combines the per-user local application data folder with
        /// SoftwareName, so helpers that build paths from it must run after startup.
        /// </summary>
        public static string _appDataPath = "";
        public static string _sqlite = "db_v2.sqlite";
        public static OrmLiteConnectionFactory dbFactory = null;
        /// <summary>
        /// Shared login state, whose StoreId the view models use to scope their database queries by
        /// store.
        /// </summary>
        public static LoginInfo loginInfo = new LoginInfo();
        public static AppSetting AppSetting { get; set; }
        public static MessageBus messageBus;
        /// <summary>
        /// Set from the startup thread's culture and refreshed by SetCultures, so it follows the
        /// most recent culture switch.
        /// </summary>
        public static string CurrencySymbol = Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol ?? "$";
        public static string CurrentCulture = "en-US";

        public static Mutex Mutex { get => _mutex; set => _mutex = value; }
        public static CustomerDisplay _customerDisplay;
        /// <summary>
        /// Held in a static field so each DoEvents call reuses one delegate instead of creating a
        /// new one.
        /// </summary>
        private static readonly DispatcherOperationCallback exitFrameCallback = ExitFrame;

        protected override Window CreateShell()
        {
            var assemblyName = Application.ResourceAssembly?.GetName().Name;
            // The named mutex is requested already owned. isNew is false when another process
            // created a mutex with the same assembly name, so a second launch shuts down and gives
            // Prism no shell. The static Mutex property keeps the handle reachable while the first
            // instance runs.
            Mutex = new System.Threading.Mutex(true, assemblyName, out bool isNew);
            if (!isNew)
            {
                Application.Current.Shutdown();
                return null;
            }

            // [HandleOnUIThread] handlers run synchronously on the UI dispatcher, whatever thread publishes.
            messageBus = new MessageBus(action => Dispatcher.Invoke(DispatcherPriority.Normal, action));

            _appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SoftwareName);
            if (!Directory.Exists(_appDataPath))
                Directory.CreateDirectory(_appDataPath);
            string pathSetting = Path.Combine(_appDataPath, "Store");
            if (!Directory.Exists(pathSetting))
                Directory.CreateDirectory(pathSetting);
            pathSetting = Path.Combine(_appDataPath, "User");
            if (!Directory.Exists(pathSetting))
                Directory.CreateDirectory(pathSetting);
            pathSetting = Path.Combine(_appDataPath, "Product");
            if (!Directory.Exists(pathSetting))
                Directory.CreateDirectory(pathSetting);
            pathSetting = Path.Combine(_appDataPath, "LabelTemplate");
            if (!Directory.Exists(pathSetting))
                Directory.CreateDirectory(pathSetting);
            pathSetting = Path.Combine(_appDataPath, "Document");
            if (!Directory.Exists(pathSetting))
                Directory.CreateDirectory(pathSetting);

            string pathLog = Path.Combine(_appDataPath, "Log");
            if (!Directory.Exists(pathLog))
                Directory.CreateDirectory(pathLog);

            // The log file path is stored in the log4net global context before Configure runs, so
            // a configuration that refers to the LogFileName property resolves it to the Log
            // folder created above.
            GlobalContext.Properties["LogFileName"] = Path.Combine(pathLog, "log.txt");
            // Path.Combine gets one argument here, so the path is BaseDirectory concatenated
            // directly with the file name, which relies on BaseDirectory ending in a separator.
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "log4net.config")));
            AppSetting = new AppSetting();

            // Removes the keyboard gestures bound to BrowseBack, so keys cannot move the main
            // Frame back. Back navigation then happens only through LoadPage(null).
            NavigationCommands.BrowseBack.InputGestures.Clear();

            // WPF does not apply a style keyed on the Window or Page type to subclasses.
            // Overriding the default Style makes every derived window and page take the implicit
            // style from the application resources. FindResource throws if that resource is
            // missing.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata() { DefaultValue = FindResource(typeof(Window)) });
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Page), new FrameworkPropertyMetadata() { DefaultValue = FindResource(typeof(Page)) });

            // Nothing is registered in RegisterTypes, so this depends on the container building
            // the concrete LoginWindow type directly.
            return Container.Resolve<LoginWindow>();
        }

        /// <summary>
        /// Left empty; no types are registered with the container.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        /// <summary>
        /// Each call builds a new Notifier placed at the top centre of the current main window. It
        /// keeps at most one toast, each for three seconds, and any failure (for example no main
        /// window yet) is swallowed.
        /// </summary>
        public static void ToastMessage(string message, MessageType type = MessageType.Information)
        {
            try
            {
                var notifier = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(
                        parentWindow: Application.Current.MainWindow,
                        corner: Corner.TopCenter,
                        offsetX: 10,
                        offsetY: 10);

                    cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                        notificationLifetime: TimeSpan.FromSeconds(3),
                        maximumNotificationCount: MaximumNotificationCount.FromCount(1));

                    cfg.Dispatcher = Application.Current.Dispatcher;
                });
                // A MessageType value outside these four cases shows nothing.
                switch (type)
                {
                    case MessageType.Information: notifier.ShowInformation(message); break;
                    case MessageType.Error: notifier.ShowError(message); break;
                    case MessageType.Success: notifier.ShowSuccess(message); break;
                    case MessageType.Warning: notifier.ShowWarning(message); break;
                }
            }
            catch { }
        }
        /// <summary>
        /// With a null page, the main Frame goes back one journal entry if it can. Otherwise the
        /// page becomes the Frame content and the title text in the window template is set. Nothing
        /// happens unless the current main window is a MainWindow.
        /// </summary>
        public static void LoadPage(Page page = null, string title = "Menu")
        {
            var win = (MainWindow)Application.Current.MainWindow;
            if (win == null) return;
            // The spinner is made visible and DoEvents is called before the slow work, so it
            // actually renders. Without the pump, the dispatcher would not draw it until the
            // method returned.
            win.uiSpinner.Visibility = Visibility.Visible;
            DoEvents();

            try
            {
                if (page == null)
                {
                    if (win.mainPage.CanGoBack)
                        win.mainPage.GoBack();
                }
                else
                {
                    // With KeepAlive off, any journal entry for this page does not keep the
                    // instance alive after navigating away.
                    page.KeepAlive = false;
                    win.mainPage.Content = page;
                    // navTitle is looked up in the window's control template, so a template
                    // without that element simply leaves the title unchanged.
                    var titleText = win.Template.FindName("navTitle", win) as TextBlock;
                    if (titleText != null)
                        titleText.Text = title;
                }
            }
            catch (Exception ex)
            {
                ToastMessage(ex.Message, MessageType.Error);
            }
            finally
            {
                // Runs even when navigation throws, so the spinner is always hidden again.
                win.uiSpinner.Visibility = Visibility.Hidden;
                DoEvents();
            }
        }
        /// <summary>
        /// Walks the visual tree depth first, adding each child before its own descendants, and
        /// leaves the element itself out. For example, children A (with child A1) and B give [A,
        /// A1, B]. A leaf gives an empty list.
        /// </summary>
        public static List<DependencyObject> GetChildren(DependencyObject element)
        {
            var list = new List<DependencyObject>();
            if (VisualTreeHelper.GetChildrenCount(element) > 0)
            {
                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(element, i);
                    if (child != null)
                    {
                        list.Add(child);
                        list.AddRange(GetChildren(child));
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Runs a nested dispatcher loop until a Background-priority callback ends it. Everything
        /// queued at higher priority, including layout, rendering and input, is processed first.
        /// Any exception is swallowed.
        /// </summary>
        public static void DoEvents()
        {
            try
            {
                var frame = new DispatcherFrame();
                var operation = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
                Dispatcher.PushFrame(frame);
                // If the frame ended before the queued callback ran, the callback is aborted so it
                // does not fire later against a frame that is finished.
                if (operation.Status != DispatcherOperationStatus.Completed)
                {
                    operation.Abort();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Called by the dispatcher with the DispatcherFrame pushed in DoEvents. Clearing Continue
        /// makes PushFrame return.
        /// </summary>
        private static object ExitFrame(object state)
        {
            (state as DispatcherFrame).Continue = false;
            return null;
        }
        /// <summary>
        /// Sets the current thread's culture and UI culture and records the currency symbol and
        /// culture name for the rest of the program. It can also set the default Language of every
        /// FrameworkElement and choose default fonts. Any failure, such as an unknown culture name,
        /// is swallowed.
        /// </summary>
        public static void SetCultures(string culture = "en-US", string uiCulture = "en-US", bool setElement = false)
        {
            // Only culture falls back to en-US here; uiCulture is passed to CultureInfo as given.
            if (string.IsNullOrEmpty(culture)) culture = "en-US";
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
                CurrencySymbol = Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol ?? "$";
                CurrentCulture = culture;
                // Overriding the Language default on FrameworkElement makes elements without their
                // own Language take this culture for formatting in bindings.
                if (setElement)
                    FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.IetfLanguageTag)));

                // The font follows the UI culture prefix. For example, "en-GB" picks the font
                // embedded in the assembly resources, while "zh-TW" or any other non-"en" culture
                // picks the named system font.
                if (uiCulture.StartsWith("en"))
                {
                    TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily("/WelnoZo;component/Resources/#Roboto")));
                    TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("/WelnoZo;component/Resources/#Roboto")));
                }
                else
                {
                    TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(new FontFamily("Microsoft YaHei UI")));
                    TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("Microsoft YaHei UI")));
                }

            }
            catch { }
        }
    }
}
