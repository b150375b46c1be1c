using System.Windows.Media;

namespace CalriRen.WPF.Common
{
    /// <summary>
    /// BackgroundBrush4 defaults to black until something assigns it.
    /// </summary>
    public class ThemeColors
    {
        /// <summary>
        /// Gets or sets the color of the brush.
        /// </summary>
        /// <value>The color of the brush 4.</value>
        public Color BackgroundBrush4 { get; set; } = Colors.Black;

    }
}
