/*
 * Pairs each meter setting value with the name a combo shows for it. Most option classes keep one
 * static array built once, and their GetOption finds an entry by value through NamedOption.Find,
 * giving null when there is none. OperatingModeOption is different: its Options list can be
 * replaced, for instance by the result of SensorOptions, so what GetOption and Default return
 * depends on the last list assigned. RangeOptions and WavelengthOptions are built per instance
 * from a range table or a wavelength list, and they do their own lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// A value and the name a combo shows for it.
    /// </summary>
    public class NamedOption<T>
    {
        public NamedOption(T value, string name)
        {
            Value = value;
            Name = name;
        }

        public T Value { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Returns Name, so a control that shows an item through ToString displays the name rather
        /// than the type.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Linear search using EqualityComparer&lt;T&gt;.Default, which works the same for enums,
        /// uint and double. The first match wins when values repeat. When nothing matches,
        /// FirstOrDefault returns null, because TOption is a class.
        /// </summary>
        protected static TOption Find<TOption>(TOption[] options, T value) where TOption : NamedOption<T>
        {
            return options.FirstOrDefault(option => EqualityComparer<T>.Default.Equals(option.Value, value));
        }
    }

    public class OperatingModeOption : NamedOption<OperatingMode>
    {
        public OperatingModeOption(OperatingMode value, string name)
            : base(value, name)
        {
        }

        /// <summary>
        /// The full list, holding one entry for every OperatingMode value. Options starts as this
        /// array and may later be replaced by a narrower list.
        /// </summary>
        private static readonly OperatingModeOption[] All =
        {
            new OperatingModeOption(OperatingMode.Power, "Power"),
            new OperatingModeOption(OperatingMode.Energy, "Energy"),
            new OperatingModeOption(OperatingMode.LPEM, "Long Pulse Energy"),
            new OperatingModeOption(OperatingMode.Voltage, "Voltage"),
        };

        /// <summary>
        /// The modes offered for the current sensor.
        /// </summary>
        public static OperatingModeOption[] Options { get; set; } = All;

        /// <summary>
        /// The modes the meter's sensor allows; with no sensor, power only.
        /// </summary>
        public static OperatingModeOption[] SensorOptions(Meter meter)
        {
            // All holds every OperatingMode value, so each allowed mode maps to its entry and none
            // maps to null. The result keeps the order of AllowedOperatingModes, not the order of
            // All.
            return meter.AllowedOperatingModes.Select(mode => Find(All, mode)).ToArray();
        }

        /// <summary>
        /// Null when the mode is not offered.
        /// </summary>
        public static OperatingModeOption GetOption(OperatingMode mode)
        {
            // Searches Options, not All, so the result changes when Options is reassigned, for
            // instance after SensorOptions narrows it.
            return Find(Options, mode);
        }

        public static OperatingModeOption Default
        {
            // If Options has been set to an empty array, this falls back to All[0], Power, so
            // Default does not become null in that case.
            get { return Options.Length > 0 ? Options[0] : All[0]; }
        }
    }

    public class TriggerSourceOption : NamedOption<TriggerSource>
    {
        public TriggerSourceOption(TriggerSource value, string name)
            : base(value, name)
        {
        }

        /// <summary>
        /// The initializer runs once, so every GetOption call returns the same instances that this
        /// array offers to a combo.
        /// </summary>
        public static TriggerSourceOption[] Options { get; } =
        {
            new TriggerSourceOption(TriggerSource.Internal, "Internal"),
            new TriggerSourceOption(TriggerSource.External, "External"),
        };

        public static TriggerSourceOption GetOption(TriggerSource value)
        {
            return Find(Options, value);
        }
    }

    public class TriggerSlopeOption : NamedOption<TriggerSlope>
    {
        public TriggerSlopeOption(TriggerSlope value, string name)
            : base(value, name)
        {
        }

        public static TriggerSlopeOption[] Options { get; } =
        {
            new TriggerSlopeOption(TriggerSlope.Positive, "Positive"),
            new TriggerSlopeOption(TriggerSlope.Negative, "Negative"),
        };

        public static TriggerSlopeOption GetOption(TriggerSlope value)
        {
            return Find(Options, value);
        }
    }

    public class LPEM_TriggerLevelOption : NamedOption<TriggerLevel_LPEM>
    {
        public LPEM_TriggerLevelOption(TriggerLevel_LPEM value, string name)
            : base(value, name)
        {
        }

        public static LPEM_TriggerLevelOption[] Options { get; } =
        {
            new LPEM_TriggerLevelOption(TriggerLevel_LPEM.Low, "Low"),
            new LPEM_TriggerLevelOption(TriggerLevel_LPEM.High, "High"),
        };

        public static LPEM_TriggerLevelOption GetOption(TriggerLevel_LPEM value)
        {
            return Find(Options, value);
        }
    }

    public class AnalogOutputLevelOption : NamedOption<AnalogOutputLevel>
    {
        public AnalogOutputLevelOption(AnalogOutputLevel value, string name)
            : base(value, name)
        {
        }

        public static AnalogOutputLevelOption[] Options { get; } =
        {
            new AnalogOutputLevelOption(AnalogOutputLevel.Low, "Low"),
            new AnalogOutputLevelOption(AnalogOutputLevel.High, "High"),
        };

        public static AnalogOutputLevelOption GetOption(AnalogOutputLevel value)
        {
            return Find(Options, value);
        }
    }

    public class AreaCorrectionDimensionOption : NamedOption<AreaCorrectionDimension>
    {
        public AreaCorrectionDimensionOption(AreaCorrectionDimension value, string name)
            : base(value, name)
        {
        }

        public static AreaCorrectionDimensionOption[] Options { get; } =
        {
            new AreaCorrectionDimensionOption(AreaCorrectionDimension.Area, "Area"),
            new AreaCorrectionDimensionOption(AreaCorrectionDimension.Diameter, "Diameter"),
        };

        public static AreaCorrectionDimensionOption GetOption(bool isDiameter)
        {
            // A bool maps to the enum: true gives Diameter and false gives Area. The result is
            // never null, because both values are in Options.
            return Find(Options, isDiameter ? AreaCorrectionDimension.Diameter : AreaCorrectionDimension.Area);
        }
    }

    public class NumberResolutionOption : NamedOption<NumberResolution>
    {
        public NumberResolutionOption(NumberResolution value, string name)
            : base(value, name)
        {
        }

        public static NumberResolutionOption[] Options { get; } =
        {
            new NumberResolutionOption(NumberResolution.Digits3, "3 digits"),
            new NumberResolutionOption(NumberResolution.Digits4, "4 digits"),
            new NumberResolutionOption(NumberResolution.Digits5, "5 digits"),
            new NumberResolutionOption(NumberResolution.Digits6, "6 digits"),
        };

        /// <summary>
        /// Null for an unknown resolution.
        /// </summary>
        public static NumberResolutionOption GetOption(NumberResolution value)
        {
            return Find(Options, value);
        }
    }

    /// <summary>
    /// Which statistic the measurement panel shows.
    /// </summary>
    public enum MeasurementChoice : uint
    {
        /// <summary>
        /// Without explicit values the members count up from 0, so Current is 0 and Maximum is 4.
        /// </summary>
        Current,
        Filtered,
        Minimum,
        Mean,
        Maximum,
    }

    public class MeasurementChoiceOption : NamedOption<MeasurementChoice>
    {
        public MeasurementChoiceOption(MeasurementChoice value, string name)
            : base(value, name)
        {
        }

        public static MeasurementChoiceOption[] Options { get; } =
        {
            new MeasurementChoiceOption(MeasurementChoice.Current, "Current"),
            new MeasurementChoiceOption(MeasurementChoice.Filtered, "Filtered"),
            new MeasurementChoiceOption(MeasurementChoice.Minimum, "Minimum"),
            new MeasurementChoiceOption(MeasurementChoice.Mean, "Mean"),
            new MeasurementChoiceOption(MeasurementChoice.Maximum, "Maximum"),
        };

        public static MeasurementChoiceOption GetOption(MeasurementChoice value)
        {
            return Find(Options, value);
        }
    }

    /// <summary>
    /// The zoom of the beam position target.
    /// </summary>
    public class TargetZoomOption : NamedOption<double>
    {
        public TargetZoomOption(double value, string name)
            : base(value, name)
        {
        }

        /// <summary>
        /// Value is the zoom factor and Name is what the combo shows. Default is the first entry,
        /// ×1.
        /// </summary>
        public static TargetZoomOption[] Options { get; } =
        {
            new TargetZoomOption(1, "×1"),
            new TargetZoomOption(2, "×2"),
            new TargetZoomOption(5, "×5"),
            new TargetZoomOption(10, "×10"),
        };

        public static TargetZoomOption Default
        {
            get { return Options[0]; }
        }
    }

    /// <summary>
    /// A range choice; 0 is auto range.
    /// </summary>
    public class RangeOption : ValueOption
    {
        public RangeOption(double value, string name)
            : base(value, name)
        {
        }
    }

    /// <summary>
    /// The range choices of the selected channel, in the given units.
    /// </summary>
    public class RangeOptions : List<RangeOption>
    {
        private const string AutoName = "Auto";

        /// <summary>
        /// The choices with no sensor: auto range alone.
        /// </summary>
        public RangeOptions()
        {
            // Auto range is stored as the value 0, the same value a range table uses for its auto
            // entry.
            Add(new RangeOption(0, AutoName));
        }

        /// <summary>
        /// One choice per entry of the table, in its order; the entry 0 is auto range.
        /// </summary>
        public RangeOptions(RangeTable rangeTable, Units units)
        {
            foreach (double range in rangeTable)
            {
                // A table of {0, 0.1, 1} gives "Auto" followed by 0.1 and 1, each formatted with a
                // suffix for the given units. An entry is named Auto only when it is exactly 0.
                Add(new RangeOption(range, range == 0 ? AutoName : ValueFormatter.FormatWithSuffix(range, units)));
            }
        }

        public RangeOption Default
        {
            // Returns the first entry in table order: Auto for the no-sensor constructor. It is
            // null only when a table with no entries was passed in.
            get { return this.FirstOrDefault(); }
        }

        public RangeOption MaxRange
        {
            // Sorting by value makes MaxRange the largest range whatever the table order, so {0,
            // 10, 1} gives 10. Auto is 0 and sorts first, so it is returned only when the list
            // holds nothing else.
            get { return this.OrderBy(option => option.Value).LastOrDefault(); }
        }

        /// <summary>
        /// Null for a range that is not in the list.
        /// </summary>
        public RangeOption GetOption(double range)
        {
            // Uses exact double equality, so the value must be the same double the table holds; 0
            // finds Auto.
            return this.FirstOrDefault(option => option.Value == range);
        }
    }

    public class WavelengthOption : NamedOption<uint>
    {
        public WavelengthOption(uint value, string name)
            : base(value, name)
        {
        }
    }

    /// <summary>
    /// The wavelength choices, with the one selected.
    /// </summary>
    public class WavelengthOptions : List<WavelengthOption>, IValueOptions
    {
        /// <summary>
        /// With no wavelength given (0) the options choose their own selection.
        /// </summary>
        public WavelengthOptions(List<uint> wavelengths, uint selected)
        {
            // One option per wavelength, in list order, named with an nm suffix; 1064 becomes
            // "1064 nm". An empty list gives no options.
            AddRange(wavelengths.Select(wavelength => new WavelengthOption(wavelength, wavelength + " nm")));
            // A selected value of 0 takes the first option, which is null when the list is empty.
            // Any other value goes through GetOption, so a wavelength missing from the list leaves
            // SelectedWavelength null.
            SelectedWavelength = selected == 0 ? this.FirstOrDefault() : GetOption(selected);
        }

        public object Selected
        {
            // Exposes the same object as SelectedWavelength, typed as object, which is how this
            // class satisfies IValueOptions.
            get { return SelectedWavelength; }
        }

        public WavelengthOption SelectedWavelength { get; private set; }

        /// <summary>
        /// Null for a wavelength that is not in the list.
        /// </summary>
        public WavelengthOption GetOption(uint wavelength)
        {
            // Compares uint values exactly; when the same wavelength appears twice, the first one
            // in the list is returned.
            return this.FirstOrDefault(option => option.Value == wavelength);
        }
    }
}
