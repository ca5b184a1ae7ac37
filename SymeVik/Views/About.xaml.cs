using System.Windows;

// ReSharper disable once CheckNamespace
namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        public About()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes only this window and returns control to its owner.
            Close();
        }
    }
}
