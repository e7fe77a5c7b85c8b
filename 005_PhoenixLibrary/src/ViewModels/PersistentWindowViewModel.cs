using System;
using SharedLibrary;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// Keeps a window that hides instead of closing, so that ShutdownAll can close it at the end.
    /// </summary>
    public class PersistentWindowViewModel
    {
        public PersistentWindowViewModel(IPersistentWindow window)
        {
            Window = window;
        }

        public IPersistentWindow Window { get; private set; }

        public static void ShutdownAll()
        {
            throw new NotImplementedException();
        }
    }
}
