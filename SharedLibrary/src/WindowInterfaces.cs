using System.ComponentModel;
using System.Windows;

namespace SharedLibrary
{
    /// <summary>
    /// What is needed to save and restore a window's place and size; Window's own members
    /// implement it.
    /// </summary>
    public interface ILocationAndSize
    {
        WindowState WindowState { get; }
        Rect RestoreBounds { get; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double Height { get; set; }
    }

    /// <summary>
    /// A window that lives for the whole program: closing it only hides it.
    /// </summary>
    public interface IPersistentWindow
    {
        bool IsVisible { get; }
        void Show();
        void Hide();
        void Close();
        event CancelEventHandler Closing;
        event DependencyPropertyChangedEventHandler IsVisibleChanged;
    }

    /// <summary>
    /// A window that opens again at start-up if it was open when the program last closed.
    /// </summary>
    public interface IWindowWasOpen
    {
        bool WindowWasOpen { get; set; }
        void OpenIfWindowWasOpen();
    }
}
