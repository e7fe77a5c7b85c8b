/*
 * A WPF user control that shows one meter reading with its units, scale prefix and title, plus
 * warning indicators and an optional period or frequency readout. It reaches the meter and its
 * statistics through the MainViewModel in its DataContext. Readings come in through the Add
 * overloads. A single data record sets the indicators from its flag bits and may feed the period
 * filter. A Statistics object picks its value by the static MeasurementChoice and sets the
 * indicators from its counters. SetUnits must run before any value is shown, because SetValue
 * reads Units; the SizeChanged handler scales every font to the panel height.
 */
using MeasurementChoice = PhoenixLibrary.MeasurementChoice;
using MeasurementFlags = PhoenixLibrary.MeasurementFlags;
using NumberResolutionOption = PhoenixLibrary.NumberResolutionOption;
using PhoenixMeter = PhoenixLibrary.PhoenixMeter;
using PhoenixPropertyChangedEventArgs = PhoenixLibrary.PhoenixPropertyChangedEventArgs;
using PhysicalUnits = PhoenixLibrary.PhysicalUnits;
using PrimaryStatus = PhoenixLibrary.PrimaryStatus;
using Resources = PhoenixLibrary.Properties.Resources;
using Statistics = PhoenixLibrary.Statistics;
using Units = PhoenixLibrary.Units;
using ValueFormatter = PhoenixLibrary.ValueFormatter;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using Brush = System.Windows.Media.Brush;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using PhoenixControlLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
	/// <summary>
	/// A GUI for displaying current meter measurement or statistics..
	/// </summary>
	public partial class MeasurementPanel : UserControl
	{
		/// <summary>
		/// Each step of this chain yields null when the step before is null, so Meter and
		/// Statistics stay null until the DataContext is a MainViewModel with a meter.
		/// </summary>
		public MainViewModel ViewModel { get { return DataContext as MainViewModel; } }
		public PhoenixMeter PhoenixMeter { get { return (ViewModel == null) ? null : ViewModel.PhoenixMeter; } }
		public Meter Meter { get { return (PhoenixMeter == null) ? null : PhoenixMeter.Meter; } }
		public Statistics Statistics { get { return (PhoenixMeter == null) ? null : PhoenixMeter.Statistics; } }

		private Units Units;

		/// <summary>
		/// Static, so it is shared by every panel instance, and setting it through one panel
		/// changes which statistic all of them show.
		/// </summary>
		public static MeasurementChoice MeasurementChoice { get; protected set; }
		
		[NoIo]
		public static string MeasurementChoiceName
		{
			get
			{
				// Yields an empty string when no option matches, otherwise " [Name]", which
				// UpdateTitle appends to the verbose units text.
				var selected = MeasurementChoiceOption.GetOption(MeasurementChoice);
				return (selected == null) ? "" :
					" [" + selected.Name + "]";
			}
		}

		/// <summary>
		/// If set, show the measurement period.
		/// </summary>
		public bool EnablePeriod
		{
			get { return EnablePeriod_; }
			set
			{
				EnablePeriod_ = value;
				// Loaded collapses PeriodLabel again whatever this flag holds, so the label only
				// reappears if the flag is set after loading.
				PeriodLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		private bool EnablePeriod_;
		private const string TypicalMeasurementText = "399.99 mW";

		/// <summary>
		/// Measurement period is in microseconds; when set it is shown as a frequency.
		/// </summary>
		public bool PeriodAsFrequency = true;
		public bool PeriodFiltered = true;
		/// <summary>
		/// Stored by AddPeriod, but UpdatePeriod reads only the filter's values.
		/// </summary>
		private uint RawPeriod = 200;
		private SimpleFilter SimpleFilter = new SimpleFilter();

		public MeasurementPanel()
		{
			InitializeComponent();
			// The order matters: the first three entries are title labels and the indicators start
			// at FirstIndicatorIndex (3). Visibility changes skip the titles, while font changes
			// apply to all seven labels.
			AllLabels = new TextBlock[]
			{
				TitleLabel,
				TitleLabelLeft, TitleLabelRight,
				OverRangeIndicator, UnderRangeIndicator, OverTempIndicator, MissingIndicator
			};
		}

		/// <summary>
		/// The title labels, followed by the labels that are potential error warnings
		/// </summary>
		private TextBlock[] AllLabels;
		private const int FirstIndicatorIndex = 3;

		private void MeasurementPanel_Loaded(object sender, RoutedEventArgs e)
		{
			// Ignore loading designer property grid viewer.
			if (PhoenixMeter == null)
			{
				return;
			}
			SetLeftTitle();
			SetRightTitle();
			PeriodLabel.Text = "";
			PeriodLabel.Visibility = Visibility.Collapsed;
			// This copies the field into the menu check state and back, so the menu matches the
			// field's initial value.
			this.PeriodFiltered = this.PeriodFilteredMenuItem.IsChecked = PeriodFiltered;
			this.PeriodAsFrequencyMenuItem.IsChecked = PeriodAsFrequency;
			this.PeriodAsDurationMenuItem.IsChecked = !PeriodAsFrequency;
		}

		protected Nullable<double> Previous
		{
			// This is the latest raw reading, not the value chosen by MeasurementChoice.
			get { return (Statistics == null) ? null : Statistics.Current; }
		}

		[NoIo]
		public void SettingsChanged(object sender, PhoenixPropertyChangedEventArgs e)
		{
			// Only a number resolution change reformats the display, and it uses the raw current
			// value. The indicators are then hidden until the next Add sets them.
			if (e.NewValue is NumberResolutionOption)
			{
				var v = Previous;
				if (v != null)
				{
					SetValue((double)v);
				}
				HideAllLabels();
			}
		}

		[NoIo]
		protected void UpdateTitle()
		{
			if (Units != null)
			{
				TitleLabel.Text = Units.Verbose + MeasurementChoiceName;
			}
		}

		public const double MainProportion = 0.65;
		public const double AuxProportion = 0.30;
		public const double TitleProportion = 0.08;

		[NoIo]
		public void SetMeasurementChoice(MeasurementChoice choice)
		{
			MeasurementChoice = choice;
			UpdateTitle();
			if (Previous != null)
			{
				// Re-adding the statistics makes the newly chosen statistic appear at once,
				// instead of waiting for the next reading.
				RefreshValue();
			}
		}

		[NoIo]
		private void RefreshValue()
		{
			if (Statistics != null)
			{
				Add(Statistics);
			}
		}

		[NoIo]
		public void SetUnits(Units units)
		{
			Units = units;

			UpdateTitle();
			UnitsLabel.Text = units.Suffix;

			// Scale factor unknown until we have a measurement.
			ScaleLabel.Text = "";
			if (units.PhysicalUnits == PhysicalUnits.None)
			{
				// With no physical units the value shows a placeholder until a measurement
				// arrives.
				ValueLabel.Text = "-.-";
			}
		}

		[NoIo]
		public void Stop()
		{
			HideAllLabels();
		}


		private const double MinFontSize = 14;
		private const double AuxMinFontSize = 10;
		private const double TitleMinFontSize = 8;
		private double MaxFontSize = 200;

		private Visibility Visible(bool isVisible)
		{
			return isVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private Visibility Visible(MeasurementFlags flags)
		{
			return (flags == MeasurementFlags.None) ? Visibility.Collapsed : Visibility.Visible;
		}

		private void AllLabels_SetVisibility(Visibility visibility)
		{
			for (int i = FirstIndicatorIndex; i < AllLabels.Length; i++)
			{
				AllLabels[i].Visibility = visibility;
			}
		}

		private void AllLabels_SetFontSize(double fontSize)
		{
			for (int i = 0; i < AllLabels.Length; i++)
			{
				AllLabels[i].FontSize = fontSize;
			}
		}

		private void ShowAllLabels(bool visibile)
		{
			AllLabels_SetVisibility(Visible(visibile));
		}

		private void HideAllLabels()
		{
			ShowAllLabels(false);
		}

		/// <summary>
		/// This allows permanent visibility of all warning messages.
		/// </summary>
		private void TestIndicators_Click(object sender, RoutedEventArgs e)
		{
			var menuItem = sender as System.Windows.Controls.MenuItem;
			if (menuItem != null)
			{
				ShowAllLabels(menuItem.IsChecked);
			}
		}

		private void SetIndicators(Statistics Statistics)
		{
			// While the test menu item is checked, the indicators keep the visibility set by
			// TestIndicators_Click and readings do not change them.
			if (TestIndicators_MenuItem.IsChecked)
			return;

			OverTempIndicator.Visibility = Visible(Statistics.OverTemp > 0);
			OverRangeIndicator.Visibility = Visible(Statistics.OverRange > 0);
			UnderRangeIndicator.Visibility = Visible(Statistics.UnderRange > 0);
			MissingIndicator.Visibility = Visible(Statistics.MissingSamples > 0);
		}

		private void SetIndicators(MeasurementFlags Flags)
		{
			if (TestIndicators_MenuItem.IsChecked)
			return;

			// Masking leaves None when the bit is clear, which collapses that indicator. Any set
			// bit makes it visible.
			OverTempIndicator.Visibility = Visible(Flags & MeasurementFlags.OverTemp);
			OverRangeIndicator.Visibility = Visible(Flags & MeasurementFlags.OverRange);
			UnderRangeIndicator.Visibility = Visible(Flags & MeasurementFlags.UnderRange);
			MissingIndicator.Visibility = Visible(Flags & MeasurementFlags.MissingSamples);
		}

		private void SetLeftTitle(string text="")
		{
			TitleLabelLeft.Text = text;
		}

		private void SetRightTitle(string text="", Brush backBrush=null)
		{
			TitleLabelRight.Text = text;
			// A null brush falls back to a white background.
			TitleLabelRight.Background = (backBrush == null) ? Brushes.White : backBrush;
		}

		[NoIo]
		public void SetPrimaryStatus(PrimaryStatus status)
		{
			// Meter, Sensor and Inspect set a message and then fall through to show the
			// notification panel. Operate returns early and shows the results instead. Any other
			// status shows the notification panel with its text unchanged.
			switch (status)
			{
			case PrimaryStatus.Meter:
				NotificationLabel.Text = PhoenixLibrary.Properties.Resources.SearchingForMeter;
				break;
			case PrimaryStatus.Sensor:
				NotificationLabel.Text = PhoenixLibrary.Properties.Resources.SearchingForSensor;
				break;
			case PrimaryStatus.Inspect:
				NotificationLabel.Text = PhoenixLibrary.Properties.Resources.InspectingSensor;
				break;
			case PrimaryStatus.Operate:
				NotificationPanel.Visibility = Visibility.Collapsed;
				ResultPanel.Visibility = Visibility.Visible;
				return;
			}
			NotificationPanel.Visibility = Visibility.Visible;
			ResultPanel.Visibility = Visibility.Collapsed;
		}

		[NoIo]
		public void Add(DataRecordSingle data)
		{
			SetIndicators(data.Flags);
			SetValue(data.Measurement);
			// The period is shown only when the meter's selected data fields include it.
			if (Meter.SelectedDataFields_HasPeriod) AddPeriod(data.Period);
		}

		[NoIo]
		public void Add(Statistics Statistics)
		{
			if (Statistics.Current != null)
			{
				// The current value is passed as the default. Add replaces it with Filtered,
				// Minimum, Mean or Maximum, and any other choice keeps the current reading.
				Add((double)Statistics.Current, Statistics);
			}
		}

		[NoIo]
		protected void Add(double Measurement, Statistics Statistics)
		{
			switch (MeasurementChoice)
			{
			case MeasurementChoice.Filtered:
				Measurement = Statistics.Filtered; break;
			case MeasurementChoice.Minimum:
				Measurement = Statistics.Minimum; break;
			case MeasurementChoice.Mean:
				Measurement = Statistics.Mean; break;
			case MeasurementChoice.Maximum:
				Measurement = Statistics.Maximum; break;
			}
			SetIndicators(Statistics);
			SetValue(Measurement);
		}

		[NoIo]
		private void SetValue(double measurement)
		{
			var value = ValueFormatter.FormatMinMaxScaled(measurement);
			SetValue(value, ValueFormatter.ScaleFactorName);
		}
		[NoIo]
		private void SetValue(string value, string scale="")
		{
			ValueLabel.Text = value;
			// Frequency readings get no scale prefix text.
			ScaleLabel.Text = (Units.PhysicalUnits == PhysicalUnits.Frequency) ? "" : scale;
		}

		private void PeriodFormatMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The sender's identity decides the format, so clicking the duration item sets the
			// flag to false.
			PeriodAsFrequency = (sender == PeriodAsFrequencyMenuItem);
			PeriodAsFrequencyMenuItem.IsChecked = PeriodAsFrequency;
			PeriodAsDurationMenuItem.IsChecked = !PeriodAsFrequency;
			UpdatePeriod();
		}

		private void PeriodFilteredMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The label is not refreshed here, so the change shows on the next AddPeriod.
			PeriodFiltered = PeriodFilteredMenuItem.IsChecked;
		}

		public void AddPeriod(uint period)
		{
			RawPeriod = period;
			SimpleFilter.Add(period);
			UpdatePeriod();
		}

		private void UpdatePeriod()
		{
			// Nothing is shown before the first period sample reaches the filter.
			if (!SimpleFilter.HasValue) return;
			var raw = PeriodFiltered
				? SimpleFilter.Filtered.Value : SimpleFilter.Current.Value;
			if (PeriodAsFrequency)
			{
				// A zero period blanks the label rather than dividing by zero.
				if (raw != 0)
				{
					// The period is in microseconds. For example, 200 gives 0.0002 s, then
					// 1/0.0002 = 5000, shown as "5000 Hz".
					var seconds = raw / 1000000.0;
					var frequency = 1.0 / seconds;
					PeriodLabel.Text = String.Format("{0:f0} Hz", frequency);
				}
				else
				{
					PeriodLabel.Text = "";
				}
			}
			else
			{
				// Duration mode shows the period in microseconds, rounded to a whole number.
				PeriodLabel.Text = String.Format("{0:f0} µS", raw);
			}
		}

		private void ClearPeriod()
		{
			PeriodLabel.Visibility = Visibility.Collapsed;
		}

		private void MeasurementPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var newSize = e.NewSize.Height;
			// Zero or negative heights, as during layout collapse, are ignored so fonts never
			// become zero.
			if (newSize <= 0) return;

			var height = e.NewSize.Height;
			AllLabels_SetFontSize(TitleFontSize(height));
			ValueLabel.FontSize		= MainFontSize(height);
			ScaleLabel.FontSize		= UnitsLabel.FontSize = AuxFontSize(height);
			var row = MainGrid.RowDefinitions[0];
			var column = MainGrid.ColumnDefinitions[0];
		}


		private double MainFontSize(double height)
		{
			// Font sizes scale linearly with the height and only the main size is capped. For
			// example, a height of 400 gives main min(260, 200) = 200, aux 120 and title 32, and
			// the cap applies above about 308 px.
			return Math.Min(MainProportion * height, MaxFontSize);
		}

		private double AuxFontSize(double height)
		{
			return AuxProportion * height;
		}

		private double TitleFontSize(double height)
		{
			return TitleProportion * height;
		}

		/// <summary>
		/// Calls to these trace methods are removed from compiled callers unless the named symbol
		/// is defined.
		/// </summary>
		[Conditional("TRACE_MMT_PANEL")]
		protected void Trace1()
		{
		}

		[Conditional("TRACE_MMT_PANEL")]
		protected void Trace(string format, params object[] args)
		{
		}

		[Conditional("TRACE_MMT_PANEL_INIT")]
		protected void TraceInit(string format, params object[] args)
		{
		}

		[Conditional("TRACE_MMT_PANEL_RESIZE")]
		protected void TraceSize(string format, params object[] args)
		{
		}
	}
}
