// Stand-in for the Dsafa.WpfColorPicker package, which no registry serves: the colour picker
// that Views/BarcodeMaker.xaml.cs opens, handed on to the WinForms ColorDialog.
using System.Windows.Media;

namespace Dsafa.WpfColorPicker
{
    public class ColorPickerDialog
    {
        public ColorPickerDialog(Color initialColor)
        {
            Color = initialColor;
        }

        /// <summary>The initial colour, and after an OK the chosen one.</summary>
        public Color Color { get; private set; }

        /// <summary>True when a colour was chosen with OK.</summary>
        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.FullOpen = true;
                dialog.Color = System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B);
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;

                var chosen = dialog.Color;
                Color = Color.FromArgb(chosen.A, chosen.R, chosen.G, chosen.B);
                return true;
            }
        }
    }
}
