using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SymeVik.Effect
{
    /// <summary>
    /// Shows an element in shades of grey, as the print preview does for grayscale and monochrome
    /// output. The compiled pixel shader comes from the GrayscaleEffect bytes of
    /// Properties/Resources; the element itself is the Input sampler (register s0).
    /// </summary>
    public class GrayscaleEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        public GrayscaleEffect()
        {
            var pixelShader = new PixelShader();
            // SetStreamSource reads the whole stream at once, so the stream can be closed after.
            using (var stream = new MemoryStream(Properties.Resources.GrayscaleEffect))
            {
                pixelShader.SetStreamSource(stream);
            }
            PixelShader = pixelShader;

            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
    }
}
