using System.Globalization;
using System.Windows;

namespace SharedLibrary
{
    /// <summary>
    /// Window placement: centring a dialog on the main window, and keeping a window's place and
    /// size in a settings string.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// The window that dialogs centre on; the main window sets itself here.
        /// </summary>
        public static Window MainWindow { get; set; }

        /// <summary>
        /// Call on Loaded, when the window's own size is known. Without a main window the window
        /// keeps its place.
        /// </summary>
        public static void CenterOnMain(this Window window)
        {
            Window main = MainWindow;
            if (main == null)
            {
                return;
            }
            window.Left = main.Left + (main.ActualWidth - window.ActualWidth) / 2;
            window.Top = main.Top + (main.ActualHeight - window.ActualHeight) / 2;
        }

        /// <summary>
        /// Applies "left,top,width,height" as SaveLocationAndSize wrote it. An empty or malformed
        /// setting, as on the first run, leaves the window as it is.
        /// </summary>
        public static void LoadLocationAndSize(this ILocationAndSize window, string setting)
        {
            string[] parts = (setting ?? "").Split(',');
            double[] values = new double[4];
            if (parts.Length != values.Length)
            {
                return;
            }
            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return;
                }
            }
            window.Left = values[0];
            window.Top = values[1];
            window.Width = values[2];
            window.Height = values[3];
        }

        /// <summary>
        /// A minimized or maximized window is saved with the place and size it returns to.
        /// </summary>
        public static string SaveLocationAndSize(this ILocationAndSize window)
        {
            Rect bounds = window.RestoreBounds;
            if (window.WindowState == WindowState.Normal || bounds.IsEmpty)
            {
                bounds = new Rect(window.Left, window.Top, window.Width, window.Height);
            }
            return string.Join(",",
                bounds.Left.ToString("R", CultureInfo.InvariantCulture),
                bounds.Top.ToString("R", CultureInfo.InvariantCulture),
                bounds.Width.ToString("R", CultureInfo.InvariantCulture),
                bounds.Height.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
