using System.Windows.Controls;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for ItemChart.xaml
    /// </summary>
    public partial class ItemChart
    {
        public ItemChart()
        {
            // Everything on this page is declared in XAML, so the constructor only builds it.
            InitializeComponent();
        }
    }
}
