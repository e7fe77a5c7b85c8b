/*
 * Modal dialog for choosing the meter's serial port. On load it refreshes the PortManager passed
 * to the constructor and uses it as the combo box's item source. It then preselects either the
 * manager's current port name or, if that is empty, the last port in the list. Select copies the
 * chosen item's PortName into SelectedPortName and sets DialogResult to true, while Cancel sets it
 * to false. Callers read SelectedPortName after ShowDialog returns.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using PhoenixLibrary;
using SharedLibrary;


namespace PhoenixControlLibrary {
  [API(APICategory.App, @"OpenMeterWindow presents a small window with a combo box listing all
suitable available COM ports, thus prompting the user to select one.
It shows the Friendly port name, from the USB subsystem.
OpenMeterWindow is intended to be a Modal Dialog.
It should be launched with a ShowDialog method.
")]

  public partial class OpenMeterWindow : Window {

    static Object[] BaudRates = {
      "115200",
      "57600",
      "38400",
      "19200",
      "9600" 
    };

    static Object[] Parities = {
      Parity.None,
      Parity.Even,
      Parity.Odd,
      Parity.Mark,
      Parity.Space,
    };

    static Object[] StopBitS = {
      StopBits.One,
      StopBits.OnePointFive,
      StopBits.Two
    };

    static Object[] DataBits = {
      "8",
      "7",
      "6",
      "5"
    };

    static Object[] Handshakes = {
      Handshake.None,
      Handshake.RequestToSend,
      Handshake.XOnXOff,
      Handshake.RequestToSendXOnXOff
    };


    /// <summary>
    /// Set once by the constructor and read in Window_Loaded, so it must not be null when the
    /// window loads.
    /// </summary>
    protected PortManager PortManager { get; set; }

    [API(@"The currently selected Port Name (or null if there is none).

If one is specified when ShowDialog is called, 
it will appear as the current selection in the combo box.

If the user makes a selection SelectedPortName will reflect that choice.")]
    public string SelectedPortName { get; set; }

    /// <summary>
    /// Returns null both when nothing is selected and when the selected item is not a ComPortInfo,
    /// so callers must allow for a null name.
    /// </summary>
    public string PortCombo_SelectedItem_AsPortName {
      get {
        var portInfo = PortCombo.SelectedItem as ComPortInfo;
        if (portInfo == null) 
          return null;
        return portInfo.PortName;
        }
    }

    [API(@"Create an OpenMeterWindow, 
passing in the app's PortManager, which is used to list COM ports.

Creating the window does not make it visible to the user.
OpenMeterWindow is intended to be a Modal Dialog.
It should be launched with a ShowDialog method,
which will return true iff the user makes a selection.")]
    public OpenMeterWindow(PortManager portManager) {
      InitializeComponent();

      PortManager = portManager;
      }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      this.CenterOnMain();

      // We get the portManager to refresh itself so we will be
      // showing an up to date list of available ports to the user.
      PortManager.Refresh();
      // The manager's choice overrides any SelectedPortName the caller set before ShowDialog,
      // because loading runs after that assignment.
      SelectedPortName = PortManager.SelectedPortName;

      // Avoid recursive reentrant call of PortCombo_SelectionChanged
      PortCombo.SelectionChanged -= PortCombo_SelectionChanged;
      // WPF refuses to set ItemsSource while Items still holds entries, so the list is cleared
      // first.
      PortCombo.Items.Clear();
      PortCombo.ItemsSource = PortManager;
      PortCombo.SelectionChanged += PortCombo_SelectionChanged;

      // For example, with ports COM1, COM3 and COM4 and no saved name, the index is Count - 1 = 2,
      // which picks COM4.
      if (string.IsNullOrEmpty(SelectedPortName) && (PortManager.Count > 0)) {
        // If we have no selection, select the last item from the list of ports.
        // This is because the next higher numbered port is probably
        // the one the user wants to select and we want them to hit
        // ENTER and move quickly on to talking to their meter.
        SelectedPortName = PortManager[PortManager.Count - 1].PortName;
        }

      // The name can be absent after the refresh, so the indexer is used only when it is known.
      // Otherwise the combo box is left with no selection.
      if (PortManager.HasPortName(SelectedPortName)) {
        PortCombo.SelectedItem = PortManager[SelectedPortName];
        }

      }

    private void Window_Closed(object sender, EventArgs e) {
      }

    /// <summary>
    /// Calls to these tracing methods are removed by the compiler unless the named symbol is
    /// defined.
    /// </summary>
    [Conditional("TRACE_PORT_NAMES")]
    public static void Trace_PortNames(string format, params object[] args) {
      }

    [Conditional("TRACE_SELECTION_CHANGED")]
    public static void Trace_SelectionChanged(string format, params object[] args) {
      }

    private void PortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      string portName = PortCombo_SelectedItem_AsPortName;
      }

    private void SelectButton_Click(object sender, RoutedEventArgs e) {
      // This can store null if the user presses Select with nothing chosen.
      SelectedPortName = PortCombo_SelectedItem_AsPortName;
      // Setting DialogResult closes the modal window, and ShowDialog returns true.
      DialogResult = true;
      }

    private void CancelButton_Click(object sender, RoutedEventArgs e) {
      // Closes the dialog, and ShowDialog returns false. SelectedPortName keeps whatever value
      // loading gave it.
      DialogResult = false;
      }

    public static void Trace(string format, params Object[] args) {
      }

    }
  }
