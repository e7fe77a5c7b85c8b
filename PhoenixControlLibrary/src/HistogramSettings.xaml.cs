/*
 * Window for histogram settings: the constructor loads the layout defined in XAML, and the
 * handlers below are the targets of its bin count combo box and its range, over, under, missed and
 * exclude-negative controls.
 */
using System.Windows;
using System.Windows.Controls;

using SharedLibrary;

namespace PhoenixControlLibrary {
  public partial class HistogramSettings : Window {

    public HistogramSettings() {
      // InitializeComponent builds the controls from the XAML and attaches the handlers below, so
      // it must run before any named control is used.
      InitializeComponent();
    }

    private void BinCountCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {

    }

    private void CurrentRange_Click(object sender, RoutedEventArgs e) {

    }

    private void FromData_Click(object sender, RoutedEventArgs e) {

    }

    private void RecomputeButton_Click(object sender, RoutedEventArgs e) {

    }

    private void ExplicitMinMax_Click(object sender, RoutedEventArgs e) {

    }

    private void ShowOver_Click(object sender, RoutedEventArgs e) {

    }

    private void ShowUnder_Click(object sender, RoutedEventArgs e) {

    }

    private void ShowMissed_Click(object sender, RoutedEventArgs e) {

    }

    private void ExcludeNegative_Click(object sender, RoutedEventArgs e) {

    }

  }
}
