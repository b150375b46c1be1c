// Stand-in for CODE.Framework.Wpf.Controls (not served here): SpecialWindowButton, the base of the apps' CloseButton.
using System.Windows;
using System.Windows.Controls;

namespace CODE.Framework.Wpf.Controls
{
    /// <summary>
    /// A button acting on the window it sits in.
    /// </summary>
    public class SpecialWindowButton : Button
    {
        /// <summary>The window holding the button, or null.</summary>
        protected Window RootWindow => Window.GetWindow(this);
    }
}
