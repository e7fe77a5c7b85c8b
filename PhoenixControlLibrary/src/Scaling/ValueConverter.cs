using System;
using System.Linq;								// for IOrderedEnumerable.Where
using System.Collections.Generic;				// for List
using System.Globalization;						//  for NumberStyles, NumberFormatInfo

using SharedLibrary;
using PhoenixLibrary;

namespace PhoenixControlLibrary.Scaling
{
	//  Interface between text and scaling values.

	//  AutoName is used as the marker for
	//  the Automatic setting option in, e.g. vertical scaling options.
	public abstract class ScaleOptions : ValueOptions
	{
		/// <summary>
		/// Both Auto entries share this label; their values, the infinities, tell them apart.
		/// </summary>
		public const string AutoName = "Auto";
		
		public abstract void Reset();		// For derived types
		public abstract void UpdateOptions();
		public abstract ScaleOptions GetMinimumOptions();
		public abstract ScaleOptions GetMaximumOptions();
		
		public double ActualMinimum {get; set;}			//  These remember only those notable minima and maxima seen during a plot.
		public double ActualMaximum {get; set;}			//  - the action is client code is to set them.

		public double SelectedMinimum {get; set;}		// This is what we expect the range to be. Value in actual value terms
		public double SelectedMaximum {get; set;}		//	- as opposed to actual-plot-range terms       
		
		public ScaleOptions(IValueFormatter valueFormatter)
		: base(valueFormatter)
		{
			// Reset is called from the base constructor, before any derived constructor body runs,
			// so overrides must not use fields a derived constructor sets.
			Reset();
		}

		public virtual void SetActual(double actualMinimum, double actualMaximum)
		{
			ActualMinimum = actualMinimum;
			ActualMaximum = actualMaximum;
		}
		
		//  Options for both Vertical and Horizontal start with the Version number and the Selected (not actual) Minimum and Maximum
		//  Serialize and deserialize those values to and from a settings string for persistent storage
		public const int SerializationVersion = 1;
		public const int HeaderPrefixCount_Version1 = 3;
		public string SaveSettings()
		{
			// Example: "1;-Infinity;Infinity;" then the additions; the values use the current
			// culture, so a decimal comma in a value clashes with none of the separators.
			return string.Join(";",
				SerializationVersion.ToString(),
				SelectedMinimum.ToString(),
				SelectedMaximum.ToString(),
		
				SaveAdditions());
		}

		public void LoadSettings(string settings)
		{
			if (string.IsNullOrWhiteSpace(settings))
				return;
			// Fewer than three fields means no version, minimum and maximum, so the string is left
			// unapplied.
			var arguments = settings.Split(";");
			//  Handle old versions that are too short to even have a version number or minimum or maximum
			if (arguments.Length < HeaderPrefixCount_Version1)
				return;
			// A non-numeric first field throws, and an unknown version is ignored with settings
			// unchanged.
			var version = int.Parse(arguments[0]);
			switch (version)
			{
				case SerializationVersion:
					SelectedMinimum = double.Parse(arguments[1]);
					SelectedMaximum = double.Parse(arguments[2]);
					// Additions start after the three header fields.
					LoadAdditions(arguments, HeaderPrefixCount_Version1);
					break;
			}
		}
	}
	
	//  Horizontal (time) scaling options, with DateTime values held as seconds
	//  by the underlying vertical-oriented value system.
	public class ScaleOptionsHorizontal : ScaleOptionsVertical
	{
		//	DateTime.MinValue and DateTime.MaxValue encode Auto
		public static readonly DateTime MinimumAuto = DateTime.MinValue;
		/// <summary>
		/// DateTime bounds stand for Auto so time values can round-trip through the infinities used
		/// by the numeric base.
		/// </summary>
		public static readonly DateTime MaximumAuto = DateTime.MaxValue;

		public ScaleOptionsHorizontal(IValueFormatter valueConverter)
		: base(valueConverter)
		{}
		
		public override void Reset()
		{
			SelectedMinimum = MinimumAuto;
			SelectedMaximum = MaximumAuto;
		}	

		public void SetActual(DateTime actualMinimum, DateTime actualMaximum)
		{
			ActualMinimum = actualMinimum;
			ActualMaximum = actualMaximum;
		}
		
		public new DateTime ActualMinimum
		{
		 get { return ToDateTime(base.ActualMinimum); }
		// Every DateTime write goes through FromDateTime, so the base keeps only seconds or the
		// infinities.
		set { base.ActualMinimum = FromDateTime(value); }
		}

		public new DateTime ActualMaximum
		{
		 get { return ToDateTime(base.ActualMaximum); }
		set { base.ActualMaximum = FromDateTime(value); }
		}

		public new DateTime SelectedMaximum
		{
		 get { return ToDateTime(base.SelectedMaximum); }
		set { base.SelectedMaximum = FromDateTime(value); }
		}

		public new DateTime SelectedMinimum
		{
		 get { return ToDateTime(base.SelectedMinimum); }
		set { base.SelectedMinimum = FromDateTime(value); }
		}

		//  value is seconds.  Special case for min/max encoded as NegativeInf/PositiveInf
		public static DateTime ToDateTime(double value)
		{
			// The infinities are checked first, because converting them to a time would be out of
			// range.
			if (value == double.PositiveInfinity)
				return MaximumAuto;
			if (value == double.NegativeInfinity)
				return MinimumAuto;
			return value.FromSeconds();
		}

		//  Our value that will be used as the value of SelectedMinimum or SelectedMaximum (the raw type
		//  required by the underlying  vertical-oriented value system).
		public static double FromDateTime(DateTime value)
		{
			if (value == MaximumAuto)
				return double.PositiveInfinity;
			if (value == MinimumAuto)
				return double.NegativeInfinity;
			return value.ToSeconds();
		}
	}

	//  In this ScaleOption both Minimum and Maximum entries are derived from the same generated list of ValueOptions (multiples of the minor tick spacing).
	//  But ...
	//	The list of legal Minimum ValueOptions should consist of the Minimum list but without any entries >= SelectedMaximum
	//	The list of legal Maximum ValueOptions should consist of the Maximum list but without any entries <= SelectedMinimum
	//	NOTE do not confuse SelectedMinimum/SelectedMaximum choice with ActualMinimum/ActualMaximum plot range: Selected is what the user wants to see, Actual is what is currently at hand.
	public class ScaleOptionsVertical : ScaleOptions
	{
		public const double MinimumAuto = double.NegativeInfinity;
		public const double MaximumAuto = double.PositiveInfinity;
		
		public ScaleOptionsVertical(IValueFormatter valueConverter)
		:  base(valueConverter)
		{}

		public override void Reset()
		{
			SelectedMinimum = MinimumAuto;
			SelectedMaximum = MaximumAuto;
		}

		public override void UpdateOptions()
		{
			ClearOriginals();

			LoadOriginals(new[]
				{   new ValueOption(MinimumAuto, AutoName),
					new ValueOption(MaximumAuto, AutoName)
				});
			
			//  The options extend 20% beyond the maximum.
			var actualMaximum = (SelectedMaximum == MaximumAuto ? ActualMaximum : SelectedMaximum) * 1.2;

			// A zero ceiling, as with no data yet, leaves only the two Auto entries.
			if (actualMaximum == 0)
				return;				//  Cannot calculate log10 of 0
			
			//  Tick spacing is a function of the maximum
			double minorTickSpacing = MathExtensions.MinorTicks(actualMaximum);

			// Repeated adding can drift, so the last tick may fall just short of or past the
			// ceiling.
			for (var tick = minorTickSpacing; tick <= actualMaximum; tick += minorTickSpacing)
			{
				var label = ValueFormatter.Format(tick);
				var option = new ValueOption(tick, label);
				AddOriginal(option);
			}
		}
		
		//  Our Minimum list is our maximum list minus the current selected maximum and auto.
		public override ScaleOptions GetMinimumOptions()
		{
			var minimumOptions = new ScaleOptionsVertical(ValueFormatter);
			// Strict less-than leaves out the Auto maximum and any value at or above the selected
			// maximum, so the minimum stays below it.
			minimumOptions.AddRange(Ordered.Where(vo => vo.Value < SelectedMaximum));
			minimumOptions.SetSelected(SelectedMinimum);
			return minimumOptions;
		}
	
		//  Our Maximum list (in natural order) is our maximum list minus the current selected minimum and auto.
		public override ScaleOptions GetMaximumOptions()
		{
			var maximumOptions = new ScaleOptionsVertical(ValueFormatter);
			// Strict greater-than leaves out the Auto minimum.
			maximumOptions.AddRange(Ordered.Where(vo => vo.Value > SelectedMinimum));
			maximumOptions.SetSelected(SelectedMaximum);
			return maximumOptions;			
		}
	}

	//  For the tuning page

	//  Keep a ScaleOption for notable trigger levels.
	//  This ScaleOption uses the real range values as the basis for its options.
	//  SelectedMaximum - chosen value in this scale, or infinity meaning AUTO.
	public class ScaleOptionsTuning : ScaleOptionsVertical
	{
		/// <summary>
		/// Zero rather than minus infinity, as trigger levels start at 0; the Auto minimum is a
		/// real value.
		/// </summary>
		public new const double MinimumAuto = 0;			//  trigger levels go from 0 to range values.
		public new const double MaximumAuto = double.PositiveInfinity;

		public RangeTable RangeTable;			// set by SetRangeTable

		public bool MaximumIsAuto
		{
			// Tests infinity directly, matching MaximumAuto.
			get { return SelectedMaximum == double.PositiveInfinity; }
		}
		
		public ScaleOptionsTuning(IValueFormatter valueConverter)
		: base(valueConverter)
		{}
		
		public override void Reset()
		{
			SelectedMinimum = MinimumAuto;
			SelectedMaximum = MaximumAuto;
		}

		public void SetRangeTable(RangeTable rangeTable)
		{
			var actualMax = rangeTable.Maximum;
			
			RangeTable = rangeTable;								// Use this rangeTable for the basis on which to create the options list in UpdateOptions
			// The minimum is fixed at 0; only the table maximum is recorded.
			SetActual(0, actualMax);			// Record the current absolute maximum level
		}

		public override void UpdateOptions()
		{
			ClearOriginals();											// The static set of possible values, from which we will only select thoe range choices that make sense
			LoadOriginals(new[]											// including the <Auto> selections 
				{   new ValueOption(MinimumAuto, AutoName),
					new ValueOption(MaximumAuto, AutoName)
				});

			//  For tuning, the minimum auto value is always 0, and the maximum is always infinity as no other state makes sense.
			//  So the options are simply the range list of whatever batteries may be connected
			if (RangeTable != null)
				foreach (double value in RangeTable)
				{
					// Zero entries are skipped because the Auto minimum already stands for 0.
					if (value != 0)
						AddOriginal(new ValueOption(value, ValueFormatter.Format(value)));
				}
		}
	}
}
