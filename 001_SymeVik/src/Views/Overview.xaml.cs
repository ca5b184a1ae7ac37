using System.Windows.Controls;
using SymeVik.ViewModels;
using System.Windows;

namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview
    {
        public Overview()
        {
            // Content and data come from the XAML and its DataContext.
            InitializeComponent();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
