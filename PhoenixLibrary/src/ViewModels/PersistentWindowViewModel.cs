using System;
using System.Collections.Generic;
using System.ComponentModel;
using SharedLibrary;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// Keeps a window that hides instead of closing, so that ShutdownAll can close it at the end.
    /// </summary>
    public class PersistentWindowViewModel
    {
        private static readonly List<PersistentWindowViewModel> Wrapped = new List<PersistentWindowViewModel>();
        private bool shuttingDown;

        public PersistentWindowViewModel(IPersistentWindow window)
        {
            Window = window;
            window.Closing += Window_Closing;
            Wrapped.Add(this);
        }

        public IPersistentWindow Window { get; private set; }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The same window is shown again later, so closing it only hides it.
            if (!shuttingDown)
            {
                e.Cancel = true;
                Window.Hide();
            }
        }

        /// <summary>
        /// Really closes every window wrapped so far.
        /// </summary>
        public static void ShutdownAll()
        {
            foreach (var viewModel in Wrapped.ToArray())
            {
                viewModel.shuttingDown = true;
                viewModel.Window.Close();
            }
            Wrapped.Clear();
        }
    }
}
