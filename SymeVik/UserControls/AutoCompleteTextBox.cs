/*
 * Turns typing into a filtered suggestion list and a picked item. Each change in the template's
 * editor clears SelectedItem, asks Provider for matches and opens the popup only when the selector
 * then has items. Up and Down move the selector's highlight, and Enter, Tab or a click hand the
 * item to Choose, which writes SelectedItem and the item's display text. Every write the control
 * makes to the editor or to SelectedItem is wrapped in _selfChange, so Editor_TextChanged and
 * OnSelectedItemChanged ignore it instead of feeding each other. Template parts are found in
 * OnApplyTemplate, and handlers are attached only to the parts that exist.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SymeVik.UserControls
{
    /// <summary>
    /// A text box that asks its Provider for suggestions while the user types and lists them under
    /// the box (look in SuggestionTextBox.xaml). Picking one (click, or Up/Down then Enter) sets
    /// SelectedItem and shows the item's DisplayMember in the box. Typing again clears
    /// SelectedItem. Enter is not swallowed, so a KeyBinding on the control still runs after a
    /// pick. Setting SelectedItem from outside shows that item; setting it to null empties the box.
    /// </summary>
    public class AutoCompleteTextBox : Control
    {
        /// <summary>
        /// SuggestionTextBox.xaml, read once and shared by every box.
        /// </summary>
        private static ResourceDictionary _look;

        /// <summary>
        /// Source of suggestions; while it is null, typing only closes the popup.
        /// </summary>
        public static readonly DependencyProperty ProviderProperty =
            DependencyProperty.Register("Provider", typeof(ISuggestionProvider), typeof(AutoCompleteTextBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Two-way by default so a bound view model receives the picked item; changes made from
        /// outside go through OnSelectedItemChanged, which rewrites the box.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        /// <summary>
        /// Name of a property read by reflection in GetDisplayText; the empty default means the
        /// item's ToString is shown.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberProperty =
            DependencyProperty.Register("DisplayMember", typeof(string), typeof(AutoCompleteTextBox),
                new PropertyMetadata(""));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteTextBox),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ISuggestionProvider Provider
        {
            get { return (ISuggestionProvider)GetValue(ProviderProperty); }
            set { SetValue(ProviderProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string DisplayMember
        {
            get { return (string)GetValue(DisplayMemberProperty); }
            set { SetValue(DisplayMemberProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The PART_Editor text box from the template; null until OnApplyTemplate runs, or if the
        /// template has no such part.
        /// </summary>
        public TextBox Editor { get; private set; }

        /// <summary>
        /// PART_Popup and PART_Selector; if either is missing, typing never opens a list and the
        /// key handling stays off.
        /// </summary>
        private Popup _popup;
        private Selector _selector;

        /// <summary>
        /// Set while the control itself writes the box or SelectedItem, so neither change starts a
        /// search or empties the box.
        /// </summary>
        private bool _selfChange;

        public AutoCompleteTextBox()
        {
            if (_look == null)
            {
                _look = new ResourceDictionary
                {
                    Source = new Uri("/WelnoZo;component/UserControls/SuggestionTextBox.xaml", UriKind.Relative)
                };
            }
            // Applies the style for this type from that dictionary, whose template supplies the
            // PART_ elements OnApplyTemplate looks for.
            Style = (Style)_look[typeof(AutoCompleteTextBox)];
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once; detaching from the old parts first stops
            // an old editor or selector from still driving this control.
            if (Editor != null)
            {
                Editor.TextChanged -= Editor_TextChanged;
                Editor.PreviewKeyDown -= Editor_PreviewKeyDown;
            }
            if (_selector != null)
            {
                _selector.PreviewMouseLeftButtonUp -= Selector_PreviewMouseLeftButtonUp;
            }

            Editor = GetTemplateChild("PART_Editor") as TextBox;
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _selector = GetTemplateChild("PART_Selector") as Selector;

            if (Editor != null)
            {
                Editor.TextChanged += Editor_TextChanged;
                Editor.PreviewKeyDown += Editor_PreviewKeyDown;
                // A SelectedItem set before the template existed could not be shown by
                // OnSelectedItemChanged, because Editor was null then, so it is shown now.
                if (SelectedItem != null)
                {
                    ShowText(GetDisplayText(SelectedItem));
                }
            }
            if (_selector != null)
            {
                _selector.PreviewMouseLeftButtonUp += Selector_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var box = (AutoCompleteTextBox)sender;
            // A self-change comes from Choose or the typing path, which already handle the text;
            // without Editor there is nothing to show.
            if (box._selfChange || box.Editor == null) return;
            box.ShowText(args.NewValue == null ? "" : box.GetDisplayText(args.NewValue));
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_selfChange) return;

            // Clearing SelectedItem is itself marked as a self-change, so OnSelectedItemChanged
            // does not empty the box the user is typing in.
            _selfChange = true;
            try
            {
                // A typed text no longer names the picked item.
                if (SelectedItem != null)
                {
                    SelectedItem = null;
                }
            }
            finally
            {
                _selfChange = false;
            }

            var filter = Editor.Text;
            // Blank or whitespace text, no provider or a missing part closes any open list instead
            // of searching; for example, deleting the last letter hides the suggestions.
            if (Provider == null || string.IsNullOrWhiteSpace(filter) || _selector == null || _popup == null)
            {
                ClosePopup();
                return;
            }

            IEnumerable suggestions = null;
            try
            {
                // A provider error is only logged; suggestions stays null, so the list is emptied
                // and the popup closes below.
                suggestions = Provider.GetSuggestions(filter);
            }
            catch (Exception ex)
            {
                Helper.LogHelper.WriteLog(GetType(), ex.Message);
            }

            _selector.ItemsSource = suggestions;
            // No highlight after a new search, so Enter without an arrow key closes the popup
            // instead of picking the first item.
            _selector.SelectedIndex = -1;
            // HasItems is false for a null or empty result, which keeps the popup shut.
            _popup.IsOpen = _selector.HasItems;
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys and Escape are taken over only while the list shows; otherwise they reach
            // the text box as usual.
            if (_popup == null || _selector == null || !_popup.IsOpen) return;

            switch (e.Key)
            {
                case Key.Down:
                    // Stops at the last item; from -1 the first Down highlights index 0.
                    if (_selector.SelectedIndex < _selector.Items.Count - 1)
                        _selector.SelectedIndex++;
                    ScrollToSelected();
                    e.Handled = true;
                    break;
                case Key.Up:
                    // Stops at index 0, so Up never goes back to -1, the state with nothing
                    // highlighted.
                    if (_selector.SelectedIndex > 0)
                        _selector.SelectedIndex--;
                    ScrollToSelected();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    ClosePopup();
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Tab:
                    // Left unhandled on purpose: the key goes on to the control's own bindings.
                    if (_selector.SelectedItem != null)
                        Choose(_selector.SelectedItem);
                    else
                        ClosePopup();
                    break;
            }
        }

        private void Selector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The mouse-up can land on any element inside an item's template, so the enclosing
            // item container is found first; a click outside every item gives null and is ignored.
            var container = ItemsControl.ContainerFromElement(_selector, e.OriginalSource as DependencyObject);
            if (container == null) return;

            var item = _selector.ItemContainerGenerator.ItemFromContainer(container);
            // ItemFromContainer gives UnsetValue for an element that is not one of this selector's
            // containers.
            if (item == null || item == DependencyProperty.UnsetValue) return;

            Choose(item);
            // The click moved focus into the list; giving it back lets the user go on typing or
            // press Enter.
            Editor?.Focus();
        }

        private void Choose(object item)
        {
            // Guarded so OnSelectedItemChanged does not also write the text; ShowText below writes
            // it once, with the caret at the end.
            _selfChange = true;
            try
            {
                SelectedItem = item;
            }
            finally
            {
                _selfChange = false;
            }
            ShowText(GetDisplayText(item));
            ClosePopup();
        }

        private void ShowText(string text)
        {
            if (Editor == null) return;
            // Keeps Editor_TextChanged from treating this write as typing; otherwise showing a
            // picked item would clear SelectedItem again and start a new search.
            _selfChange = true;
            try
            {
                Editor.Text = text ?? "";
                // Caret at the end so further typing appends to the shown text.
                Editor.CaretIndex = Editor.Text.Length;
            }
            finally
            {
                _selfChange = false;
            }
        }

        private void ClosePopup()
        {
            if (_popup != null)
                _popup.IsOpen = false;
        }

        private void ScrollToSelected()
        {
            // Only a ListBox offers ScrollIntoView; any other selector moves the highlight without
            // scrolling.
            var listBox = _selector as ListBox;
            if (listBox != null && listBox.SelectedItem != null)
                listBox.ScrollIntoView(listBox.SelectedItem);
        }

        /// <summary>
        /// The DisplayMember property of the item as text, or the item's own text when no member
        /// is named or the item has no such property.
        /// </summary>
        private string GetDisplayText(object item)
        {
            if (item == null) return "";
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                // For example DisplayMember "Name" on an item whose Name is null gives an empty
                // string, not the item's ToString.
                var property = item.GetType().GetProperty(DisplayMember);
                if (property != null)
                    return property.GetValue(item, null)?.ToString() ?? "";
            }
            return item.ToString();
        }
    }
}
