using System;
using System.Windows;
using System.Windows.Threading;
using PhoenixControlLibrary;
using PhoenixLibrary.ViewModels;

namespace PhoenixConnection
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The window's constructor reads the meter, statistics and view model from
            // ServiceLocator, whose first use creates them: here, on the UI thread, first.
            _ = ServiceLocator.PhoenixMeter;
            new MainWindow().Show();
        }

        /// <summary>
        /// The user may go on after an unexpected error.
        /// </summary>
        public static void ShowUnexpectedError(string title, Exception ex)
        {
            new UnexpectedErrorWindow(title, ex).ShowDialog();
        }

        /// <summary>
        /// The program ends after a fatal error, whichever button closes the window. It can come
        /// before the main window is shown.
        /// </summary>
        public static void ShowFatalError(string title, Exception ex)
        {
            new UnexpectedErrorWindow(title, ex, true).ShowDialog();
            Environment.Exit(909);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowUnexpectedError("Unhandled Exception (UI)", e.Exception);
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Raised on the failing thread; the window needs the UI thread.
            Dispatcher.Invoke(new Action(() => ShowFatalError("Unhandled Exception (Thread)", (Exception)e.ExceptionObject)));
        }
    }
}
