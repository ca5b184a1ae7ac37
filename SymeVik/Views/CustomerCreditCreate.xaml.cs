/*
 * Backs a page that creates or edits a customer credit. A positive id loads that record into the
 * view model taken from the XAML DataContext. The back button returns to the credit list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Languages;
using System.Windows.Interop;
using SymeVik.Helper;
using System.Printing;
using SUT.PrintEngine.Paginators;
using SUT.PrintEngine.Utils;
using System.Printing.Interop;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Security.Cryptography;
using SymeVik.ViewModels;
using System.Drawing.Printing;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for CustomerCreditCreate.xaml
    /// </summary>
    public partial class CustomerCreditCreate : Page
    {
        CustomerCreditCreateViewModel _vm;
        public CustomerCreditCreate(int id = 0)
        {
            InitializeComponent();
            if (id > 0)
            {
                // _vm is assigned only when editing; for a new record it stays null, and no other
                // member here reads it.
                _vm = this.DataContext as CustomerCreditCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            //To avoid the mouse wheel event being handled twice we mark as complete here.
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Going back builds a new CustomerCreditList instance, so the list is loaded afresh.
            App.LoadPage(new CustomerCreditList(), SymeVik.Languages.Language.CustomerCredit);
        }

    }
}
