using System.Windows;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The errors the program reported, shown as a transcript of the ErrorLogger's lines. It has
    /// no XAML of its own: TranscriptWindow.xaml supplies the window.
    /// </summary>
    public class ErrorLogWindow : TranscriptWindow
    {
        public ErrorLogWindow(ErrorLogger errorLogger) : base(errorLogger.TranscriptBuffer)
        {
            Title = "Error Log";
            // The log takes no commands, unlike the communications transcript.
            CommandEntry.Visibility = Visibility.Collapsed;
            // A reported error shows the log; the program turns this off only while the meter is
            // unplugged.
            ShowWhenTextAdded = true;
        }
    }
}
