using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The errors the program reported, shown as a transcript of the ErrorLogger's text. It has
    /// no XAML of its own: TranscriptWindow.xaml supplies the window.
    /// </summary>
    public class ErrorLogWindow : TranscriptWindow
    {
        public ErrorLogWindow(ErrorLogger errorLogger) : base(errorLogger.TranscriptBuffer)
        {
            Title = "Error Log";
        }
    }
}
