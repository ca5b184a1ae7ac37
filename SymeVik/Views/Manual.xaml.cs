namespace SymeVik.Views
{
    /// <summary>
    /// Interaction logic for Manual.xaml
    /// </summary>
    public partial class Manual
    {
        public Manual()
        {
            // Page content is defined entirely in XAML.
            InitializeComponent();
        }
    }
}
