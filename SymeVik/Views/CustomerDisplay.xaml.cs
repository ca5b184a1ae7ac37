/*
 * Runs a customer-facing window that shows either the current order beside a slideshow of up to
 * three images, or the slideshow alone, with the layout chosen from the screen settings passed to
 * the constructor. The constructor subscribes the window to the message bus, so Order and
 * List<OrderItemView> messages reach the view model, and item lists also decide which column is
 * visible. On load, the pictures configured for the current terminal are read from the database,
 * the first transition runs at once and a timer repeats it every ten seconds. Closing stops the
 * timer, unsubscribes and clears the app-wide flag that loading set.
 */
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for CustomerDisplay.xaml
    /// </summary>

    public partial class CustomerDisplay : Window, Hellang.MessageBus.IHandle<Order>, Hellang.MessageBus.IHandle<List<OrderItemView>>
    {
        readonly CustomerDisplayViewModel _vm;
        readonly DispatcherTimer timerImageChange;
        /// <summary>
        /// Filled once in Window_Loaded, and only with images that loaded; while it is empty
        /// PlaySlideShow returns at once.
        /// </summary>
        List<ImageSource> Images = new List<ImageSource>();
        readonly int IntervalTimer = 10;
        /// <summary>
        /// The two controls take turns, so one can fade out while the other fades in over it.
        /// </summary>
        readonly Image[] ImageControls;
        /// <summary>
        /// Each name is the prefix of a pair of storyboard resources, "&lt;name&gt;In" and
        /// "&lt;name&gt;Out"; with EffectIndex fixed at 0, "FadeIn" and "FadeOut" must exist in the
        /// window resources.
        /// </summary>
        readonly static string[] TransitionEffects = new[] { "Fade" };
        string TransitionType;
        /// <summary>
        /// CurrentSourceIndex points into Images and CurrentCtrlIndex into ImageControls; both
        /// start at 0.
        /// </summary>
        int CurrentSourceIndex, CurrentCtrlIndex;
        readonly int EffectIndex = 0;

        public CustomerScreen _customerScreen;

        public CustomerDisplay(Hellang.MessageBus.IMessageBus messageBus, CustomerScreen customerScreen)
        {
            InitializeComponent();

            // Collapsing every tab header hides the tabs, so content is switched only through
            // SelectedIndex in SetType.
            var touchStyle = new Style();
            touchStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            mainTab.ItemContainerStyle = touchStyle;

            _customerScreen = customerScreen;

            ImageControls = new Image[] { Image1, Image2 };
            timerImageChange = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, IntervalTimer)
            };
            timerImageChange.Tick += TimerImageChange_Tick;

            _vm = this.DataContext as CustomerDisplayViewModel;

            // The font size from the screen settings is stored before ResetFontSize runs.
            _vm.DisplayMedium = _customerScreen.FontSize;
            _vm.ResetFontSize();

            // DisplayType is one-based and tab indexes are zero-based, so DisplayType 1 selects
            // tab 0 (order plus images) and any other value the image-only layout.
            SetType(_customerScreen.DisplayType - 1);

            // Subscribed last, after the view model and layout are set up.
            messageBus.Subscribe(this);
        }

        [Hellang.MessageBus.HandleOnUIThread]
        public void Handle(Order order)
        {
            _vm?.SetOrder(order);
        }

        public void Handle(List<OrderItemView> items)
        {
            _vm?.SetItems(items);
            // A non-empty list switches the image-only layout to show the order; an empty list
            // switches it back to images.
            DisplayOrder(items.Any());
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // Resets the flag that Window_Loaded set, and stops the timer so no further
            // transitions run after closing.
            App.AppSetting.HasCustomerScreen = false;
            timerImageChange.Stop();
            App.messageBus.Unsubscribe(this);
        }

        /// <summary>
        /// Builds a frozen bitmap from an absolute path; any exception, such as a null or relative
        /// path or an unreadable file when preloading, yields null so callers skip that picture.
        /// With forcePreLoad, OnLoad caching decodes the whole image during EndInit.
        /// </summary>
        ImageSource CreateImageSource(string file, bool forcePreLoad)
        {
            try
            {
                if (forcePreLoad)
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(file, UriKind.Absolute);
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    bi.Freeze();

                    return bi;
                }
                else
                {
                    var bi = new BitmapImage(new Uri(file, UriKind.Absolute));
                    bi.Freeze();

                    return bi;
                }
            }
            catch
            {
                return null;
            }
        }

        private void itemsDataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from bouncing when a touch scroll reaches
            // the end of the grid.
            e.Handled = true;
        }

        void itemsDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer)e.OriginalSource;
            if (scrollviewer != null)
            {
                // Every scroll change jumps back to the end, so the newest rows stay in view.
                scrollviewer.ScrollToEnd();
            }
        }

        private void TimerImageChange_Tick(object sender, EventArgs e)
        {
            PlaySlideShow();
        }

        /// <summary>
        /// Advances both indexes before showing anything, so the first call shows Images[1] rather
        /// than Images[0]. With two images: first call puts Images[1] into Image2 and fades out
        /// Image1; the next tick puts Images[0] into Image1 and fades out Image2. With one image
        /// the source index stays 0.
        /// </summary>
        void PlaySlideShow()
        {
            if (Images.Count == 0)
                return;
            try
            {
                int prevIndex = CurrentCtrlIndex;
                CurrentCtrlIndex = (CurrentCtrlIndex + 1) % 2;

                CurrentSourceIndex = (CurrentSourceIndex + 1) % Images.Count;

                var currCtrl = ImageControls[prevIndex];
                var newCtrl = ImageControls[CurrentCtrlIndex];
                var newSource = Images[CurrentSourceIndex];

                newCtrl.Source = newSource;

                TransitionType = TransitionEffects[EffectIndex].ToString();

                // If a storyboard resource is missing, the resulting exception is swallowed by the
                // empty catch, leaving the new source set but not animated.
                Storyboard sb_hide = (this.Resources[string.Format("{0}Out", TransitionType.ToString())] as Storyboard);
                sb_hide.Clone().Begin(currCtrl);

                Storyboard sb_show = (this.Resources[string.Format("{0}In", TransitionType.ToString())] as Storyboard);
                sb_show.Begin(newCtrl);
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.AppSetting.HasCustomerScreen = true;
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Settings are read again for the logged-in terminal; Single returns null when
                    // no row matches, and then no images are added.
                    CustomerScreen v = db.Single<CustomerScreen>(p => p.TerminalId == App.loginInfo.TerminalId);

                    if (v != null)
                    {
                        ImageSource i1 = CreateImageSource(v.OnSalePicture1, true);
                        if (i1 != null)
                            Images.Add(i1);

                        ImageSource i2 = CreateImageSource(v.OnSalePicture2, true);
                        if (i2 != null)
                            Images.Add(i2);

                        ImageSource i3 = CreateImageSource(v.OnSalePicture3, true);
                        if (i3 != null)
                            Images.Add(i3);
                    }
                }

                // Shows the first transition at once instead of waiting a full interval; any
                // exception above skips both this and the timer.
                PlaySlideShow();

                timerImageChange.IsEnabled = true;
            }
            catch { }
        }

        private void mainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Index 0 splits the width equally between the order and image columns; any other index
        /// gives the image column all of it.
        /// </summary>
        void SetType(int index)
        {
            mainTab.SelectedIndex = index;
            if (index == 0)
            {
                // Order + Image
                mainGridColumn1.Width = new GridLength(1, GridUnitType.Star);
                mainGridColumn2.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // Image Only
                mainGridColumn1.Width = new GridLength(0);
                mainGridColumn2.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        void DisplayOrder(bool status)
        {
            // In the order-plus-images layout both columns stay visible, so item changes leave the
            // widths alone.
            if (mainTab.SelectedIndex == 0)
                return;
            if (status)
            {
                // Order Only
                mainGridColumn1.Width = new GridLength(1, GridUnitType.Star);
                mainGridColumn2.Width = new GridLength(0);
            }
            else
            {
                // Image Only
                mainGridColumn1.Width = new GridLength(0);
                mainGridColumn2.Width = new GridLength(1, GridUnitType.Star);
            }
        }
    }
}
