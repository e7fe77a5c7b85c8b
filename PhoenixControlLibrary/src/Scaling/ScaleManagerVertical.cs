using System;
using System.Diagnostics;                             // For Trace and Conditional
using System.Linq;					//  For IOrderedEnumerable.Where
using System.Globalization;							//  for NumberStyles, NumberFormatInfo
using System.Windows.Controls;
using System.Windows;

using SharedLibrary;
using PhoenixLibrary;

namespace PhoenixControlLibrary.Scaling
{
	//  Provide uniform interface for Y and X scaling
	public class ScaleManagerVertical
	{
		/// <summary>
		/// Public and reassigned by subclass constructors, so callers must not cache it across
		/// construction.
		/// </summary>
		public ScaleOptions ScaleOptions;		
		protected Action<object> UpdateControls;		//   This action will be invoked when options change, after controls updated

		public ComboBoxEditor MinimumCombo { get; protected set; }
		public ComboBoxEditor MaximumCombo { get; protected set; }

		/// <summary>
		/// Separates the vertical and horizontal halves in one saved string, so the inner
		/// ScaleOptions separator ";" must never equal it.
		/// </summary>
		public const string PairSeparator = "|";			//  Since we save both Vertical and Horizontal, need this overall separator,
																	//	which obviously differs from the pair separator that we use within each.
		
		public ScaleManagerVertical(ComboBoxEditor minimumCombo, ComboBoxEditor maximumCombo, Action<object> updateControls)
		{
			MinimumCombo = minimumCombo;
			MaximumCombo = maximumCombo;

			// The handlers are never removed, so the combos keep this manager alive as long as
			// they live.
			MinimumCombo.Validate += Combo_Validate;
			MaximumCombo.Validate += Combo_Validate;
			MinimumCombo.Accept += MinimumCombo_Accept;
			MaximumCombo.Accept += MaximumCombo_Accept;
			MinimumCombo.SelectionChanged += MinimumCombo_SelectionChanged;
			MaximumCombo.SelectionChanged += MaximumCombo_SelectionChanged;

			UpdateControls = updateControls;
			
			ScaleOptions = new ScaleOptionsVertical(new MagnitudeConverter());		// instantiate the container
		}

		//  These own messages are forwarded to ScaleOptions
		public void Reset()
		{
			ScaleOptions.Reset();
			SelectionChanged();
		}

		public void SetActual(double actualMinimum, double actualMaximum)
		{
			ScaleOptions.SetActual(actualMinimum, actualMaximum);
			SelectionChanged();
		}

		//  ComboBox values may have changed. Update ScaleOptions and Controls from chosen Minimum and/or Maximum
		protected void SelectionChanged()
		{
			// Options are rebuilt first, because the combos filter them against the new selected
			// minimum and maximum.
			ScaleOptions.UpdateOptions();		// ScaleOptions encodes how to recreate those new values
			OnUpdateControls();					// And update the combos from whence the ScaleOptions values came (to be included in new order).
		}

		protected void OnUpdateControls()
		{
			var minimumOptions = ScaleOptions.GetMinimumOptions();     			
		 	// GetMinimumOptions keeps only values below the selected maximum, so the two combos
		 	// can never offer a crossed pair.
		 	MinimumCombo.SetOptions(minimumOptions);					// but only the ones less than maximum
			
			var maximumOptions = ScaleOptions.GetMaximumOptions();   			
		 	MaximumCombo.SetOptions(maximumOptions);					// but only the ones more than minimum

			// The callback runs after both combos are refreshed, so it sees the final lists; null
			// means no callback.
			if (UpdateControls != null)
				UpdateControls(this);
		}

		public void AddOption(ValueOption option)
		{
			ScaleOptions.Add(option);			//  Add to known set
		}

		public double ActualMinimum
		{
		 get { return ScaleOptions.ActualMinimum; }
		set { ScaleOptions.ActualMinimum = value; }
		}

		public double ActualMaximum
		{
		 get { return ScaleOptions.ActualMaximum; }
		 set { ScaleOptions.ActualMaximum = value; }
		}

		public double SelectedMaximum
		{
		 get { return ScaleOptions.SelectedMaximum; }
		 set { ScaleOptions.SelectedMaximum = value; }
		}

		public double SelectedMinimum
		{
		 get { return ScaleOptions.SelectedMinimum; }
		 set { ScaleOptions.SelectedMinimum = value; }
		}


		void MaximumCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Items that are not ValueOption, or a cleared selection, are ignored so the selection
			// is not reset to a default.
			var value = MaximumCombo.SelectedItem as ValueOption;
			if (value != null)
			{
				SelectedMaximum = value.Value;
				SelectionChanged();
			}
		}

		void MinimumCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var value = MinimumCombo.SelectedItem as ValueOption;
			if (value != null)
			{
				SelectedMinimum = value.Value;
				SelectionChanged();
			}
		}

		//  Provide validation for specification of new values in ComboBoxEditor
		void Combo_Validate(object sender, ValidateEventArgs e)
		{
			double value;
			// Only checks the text parses; range against the other combo is not checked here.
			e.IsValid = DoubleValue.ConvertWithSuffix(e.Text, out value, out e.Diagnostic);
		}

		//  Provide new value in ComboBoxEditor
		void MaximumCombo_Accept(object sender, AcceptEventArgs e)
		{
			var valueOption = Combo_Accept(sender, e.Text);
			// Combo_Accept returns null for a sender that is not a ComboBoxEditor, which would
			// throw here.
			SelectedMaximum = valueOption.Value;
			// Only the combos are refreshed, not the options, so a typed value need not be a
			// multiple of the tick spacing.
			OnUpdateControls();
		}

		//  Provide new value in ComboBoxEditor
		void MinimumCombo_Accept(object sender, AcceptEventArgs e)
		{
			var valueOption = Combo_Accept(sender, e.Text);
			SelectedMinimum = valueOption.Value;
			OnUpdateControls();
		}
		
		ValueOption Combo_Accept(object sender, string text)
		{
			var comboBoxEditor = sender as ComboBoxEditor;
			if (comboBoxEditor == null) return null;
			var value = DoubleValue.ConvertWithSuffix(text);
			//  First find by value rather than text, we may already know this value, e.g. "2" and "2m"
			var valueOption = ScaleOptions.Find(value);
			if (valueOption == null)
			{		//  Otherwise create a value with the exact name we're given.
				valueOption = new ValueOption(value, text);
				AddOption(valueOption);
			}
			return valueOption;
		}

		public string SaveSettings()
		{
			return ScaleOptions.SaveSettings();
		}

		public void LoadSettings(string settings)
		{
			ScaleOptions.LoadSettings(settings);
		}
		public string SaveSettings(ScaleManagerVertical vertical, ScaleManagerHorizontal horizontal)
		{
			// Saved as "vertical|horizontal"; LoadSettings splits in the same order.
			return string.Join(PairSeparator,
				vertical.SaveSettings(),
				horizontal.SaveSettings());
		}
		public void LoadSettings(string value, ScaleManagerVertical vertical, ScaleManagerHorizontal horizontal)
		{
			if (string.IsNullOrWhiteSpace(value))
				return;
			// One field means an older save holding horizontal settings only; three or more fields
			// are ignored.
			var args = value.Split(PairSeparator);
			switch (args.Length)
			{
				case 1: horizontal.LoadSettings(args[0]);
						break;
				case 2: vertical.LoadSettings(args[0]);
					    horizontal.LoadSettings(args[1]);
						break;
			}
		}

		#region Trace and Debug

		[Conditional("TRACE")]
		protected void Trace(string format, params object[] args)
		{
			    Debug.WriteLine(format, args);
		}
		
		//  One conditional function per trace conditional symbol
		
		[Conditional("TRACE_RESET")]
		public void TraceReset(string fmt, params object[] args)
		{
			Trace(fmt, args);
		}
	
		[Conditional("TRACE_LOAD_SAVE")]
		public void TraceLoadSave(string fmt, params object[] args)
		{
			Trace(fmt, args);
		}
		[Conditional("TRACE_COMBO_BOXES")]
		public void TraceCombos(string fmt, params object[] args)
		{
			Trace(fmt, args);
		}
		[Conditional("TRACE_UPDATE")]
		public void TraceUpdate(string fmt, params object[] args)
		{
			Trace(fmt, args);
		}

		#endregion		//  Trace and Debug		
	}		// ScaleManagerVertical

}
