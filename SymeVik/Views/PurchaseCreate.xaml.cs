/*
 * Code-behind for the purchase entry page. A positive id loads an existing purchase into the view
 * model. Buttons drive the edit popup and its backing mask, and entering the paid amount
 * recomputes the total and due amounts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Languages;
using SymeVik.ViewModels;
using System.Windows.Media.Effects;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for PurchaseCreate.xaml
    /// </summary>
    public partial class PurchaseCreate
    {
        PurchaseCreateViewModel _vm;
        public PurchaseCreate(int id = 0)
        {
            InitializeComponent();

            // With the default id of 0, nothing is loaded and _vm is left unset.
            if(id>0)
            {
                _vm =  this.DataContext as PurchaseCreateViewModel;
                _vm.LoadItem(id);
            }
        }

        private void BarcodeTextBox_BehindTextClick(object sender, RoutedEventArgs e)
        {
            barcodeTextBox.Text = "";
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            backMask.Visibility = Visibility.Visible;
            var infoItemPopupOpen = (System.Windows.Media.Animation.Storyboard)FindResource("infoPopupOpen");
            // FindResource throws when no resource named infoPopupOpen is found.
            infoItemPopupOpen.Begin();
        }

        private void backMask_Click(object sender, RoutedEventArgs e)
        {
            // Only the mask is hidden here; no closing storyboard is run.
            backMask.Visibility = Visibility.Collapsed;
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
			App.LoadPage(new PurchaseList(), Languages.Language.Purchase);
        }

        private void txtPaidAmount_InputComplated(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example: subtotal 100, discount 10, tax 5 and fee 2 give a total of 97, and paid
                // 50 then leaves 47 due. Any exception is swallowed, so a field not yet set keeps
                // its old value.
                txtTotal.Number = (txtSubtotal.Number - txtDiscount.Number + txtTax.Number + txtOtherFee.Number);
                txtDueAmount.Number = txtTotal.Number - txtPaidAmount.Number;
            }
            catch { }
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}
