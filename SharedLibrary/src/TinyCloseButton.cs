using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharedLibrary
{
    /// <summary>
    /// A small flat "x" button that closes the panel it sits in.
    /// </summary>
    public class TinyCloseButton : Button
    {
        public TinyCloseButton()
        {
            Content = "\u2715";
            FontSize = 9;
            Padding = new Thickness(3, 0, 3, 0);
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            ToolTip = "Close";
        }
    }
}
