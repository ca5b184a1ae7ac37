/*
 * Backs a page that creates or edits a contact through its view model. A positive id loads that
 * record; otherwise the new contact gets the given type. Leaving the email box triggers an
 * existence check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.ViewModels;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ContactsCreate.xaml
    /// </summary>
    public partial class ContactsCreate : Page
    {
        ContactsCreateViewModel _vm;
        public ContactsCreate(int id = 0, ContactsType type = ContactsType.Customer)
        {
            InitializeComponent();
            
            _vm = this.DataContext as ContactsCreateViewModel;
            if (id > 0)
            {
                // The early return means the type argument is ignored when editing; the loaded
                // record keeps its own type.
                _vm.LoadItem(id);
                return;
            }

            _vm.Contacts.ContactsType = type;
        }
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(null,"Menu");
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs when a bound text box loses focus, asking the view model whether the email is
            // already used.
            _vm.EmailHasExist();
        }
    }
}
