using System.Windows;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Shows the program's name and the version of the running program.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            Title = "About " + PhoenixLibrary.Properties.Resources.MAIN_TITLE;
            ProgramName.Text = PhoenixLibrary.Properties.Resources.MAIN_TITLE;
            // The entry assembly is the program that runs, not this library.
            var assemblyProperties = new AssemblyProperties();
            ProgramVersion.Text = "Version " + assemblyProperties.AssemblyVersionString + assemblyProperties.AssemblyConfiguration;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.CenterOnMain();
        }
    }
}
