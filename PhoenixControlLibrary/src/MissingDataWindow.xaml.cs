using System.Windows;
using PhoenixLibrary;
using SharedLibrary;


namespace PhoenixControlLibrary {

  /// <summary>
  /// MissingDataWindow present a small window
  ///   that says "There is data available for this snapshot, but
  ///   it has not been downloaded from the Phoenix Meter yet.
  ///   If you have the meter, press the download button.
  ///   If you do not have the meter, data cannot be shown.
  /// </summary>
  public partial class MissingDataWindow : Window {

    /// <summary>
    /// Shown after finding that a snapshot's data is still on the meter.
    /// </summary>
    public MissingDataWindow() {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Centering waits for Loaded so the window's size from SizeToContent is known.
      this.CenterOnMain();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }

    private void SnapshotHelpButton_Click(object sender, RoutedEventArgs e) {
      // Opens the snapshot help topic; the dialog stays open.
      Help.LaunchSnapshotHelpTopic();
    }

  }
}
