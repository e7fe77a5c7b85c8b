/*
 * Holds the pulse analysis settings that a settings window binds to: three threshold percents and
 * their levels, an energy baseline source, display switches and a list of named percent sets.
 * Percents and thresholds are two views of the same values. Setting a percent recomputes its
 * threshold from EnergyBaseline and MaximumThreshold, and setting a threshold recomputes its
 * percent; each raises PropertyChanged for both names when they change. Changes of the baseline
 * source or custom level raise UpdateComputations, and the trend panel sets
 * EnergyBaselineLowerCursorLevel as it computes. The Settings string saves and restores all of
 * this, writing the baseline and maximum before the percents so the restored thresholds are placed
 * against them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using PhoenixLibrary.ViewModels;

namespace PhoenixLibrary
{
    /// <summary>
    /// Where the energy baseline comes from.
    /// </summary>
    public enum SettingsOptions
    {
        /// <summary>
        /// Zero is the enum's default value, so a new instance starts with a zero baseline, and
        /// EnergyBaseline returns 0 for it.
        /// </summary>
        Zero,
        LowerCursor,
        Custom,
    }

    /// <summary>
    /// A named set of lower, middle and upper percents.
    /// </summary>
    public class PopularOption
    {
        /// <summary>
        /// The array is kept as given, not copied; AddPopularOption_Execute passes a fresh one, and
        /// the Settings setter passes arrays it has just parsed.
        /// </summary>
        internal PopularOption(double[] percents)
        {
            Percents = percents;
        }

        /// <summary>
        /// Stands for percents that match no named set; compared by reference.
        /// </summary>
        public static PopularOption CustomOption { get; } = new PopularOption(null);

        /// <summary>
        /// The percents as ratios, lower, middle, upper, for PulseAnalysisOptions.SetPercents.
        /// </summary>
        public object Value
        {
            get { return Percents; }
        }

        internal double[] Percents { get; private set; }

        internal bool Matches(double lower, double middle, double upper)
        {
            // The 1e-9 tolerance absorbs tiny floating-point differences, so 0.1 and 0.1 + 1e-12
            // match; CustomOption, having no percents, never matches.
            return Percents != null && Math.Abs(Percents[0] - lower) < 1e-9 && Math.Abs(Percents[1] - middle) < 1e-9 && Math.Abs(Percents[2] - upper) < 1e-9;
        }

        /// <summary>
        /// The name shown in the combo, e.g. "10% - 50% - 90%".
        /// </summary>
        public override string ToString()
        {
            // Each ratio is scaled to a percent and printed with at most two decimals in the
            // current culture: {0.1, 0.5, 0.9} gives "10% - 50% - 90%", and 0.125 gives "12.5%",
            // with the culture's own decimal sign.
            return Percents == null ? "Custom"
                : string.Join(" - ", Percents.Select(p => (p * 100).ToString("0.##", CultureInfo.CurrentCulture) + "%"));
        }
    }

    /// <summary>
    /// The pulse analysis settings. Percents are held as ratios: 25% is 0.25. A percent places its
    /// threshold between the energy baseline (0%) and MaximumThreshold (100%), so setting either
    /// one moves the other.
    /// </summary>
    public class PulseAnalysisOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// SetDefaults runs before any handler can be attached, so no handler sees the initial
        /// values; with MaximumThreshold and the baseline both 0, every threshold starts at 0.
        /// </summary>
        public PulseAnalysisOptions()
        {
            SetDefaults();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asks the trend panel to recompute; raised when the energy baseline changes.
        /// </summary>
        public event Action UpdateComputations;

        /// <summary>
        /// Stores the value and raises PropertyChanged under the caller's name, or the name given.
        /// An equal value changes nothing and returns false, which the baseline setters use to
        /// raise UpdateComputations only on a real change.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }

        private int _settingsTab_SelectedIndex;

        public int SettingsTab_SelectedIndex
        {
            get { return _settingsTab_SelectedIndex; }
            set { SetField(ref _settingsTab_SelectedIndex, value); }
        }

        private double _upperPercent;

        public double UpperPercent
        {
            get { return _upperPercent; }
            // Both steps run even when the percent is unchanged, so assigning the same percent
            // still re-places its threshold against the current baseline and maximum. With
            // baseline 0 and MaximumThreshold 2, setting UpperPercent to 0.9 gives UpperThreshold
            // 1.8.
            set { SetField(ref _upperPercent, value); SetField(ref _upperThreshold, Level(value), nameof(UpperThreshold)); }
        }

        private double _middlePercent;

        public double MiddlePercent
        {
            get { return _middlePercent; }
            set { SetField(ref _middlePercent, value); SetField(ref _middleThreshold, Level(value), nameof(MiddleThreshold)); }
        }

        private double _lowerPercent;

        public double LowerPercent
        {
            get { return _lowerPercent; }
            set { SetField(ref _lowerPercent, value); SetField(ref _lowerThreshold, Level(value), nameof(LowerThreshold)); }
        }

        private double _maximumThreshold;

        /// <summary>
        /// The 100% level; each analysis sets it to the highest sample of the selection.
        /// </summary>
        public double MaximumThreshold
        {
            get { return _maximumThreshold; }
            // CalculateThresholds runs even when the maximum is equal, and it keeps the percents
            // fixed while the three levels move. With percents 0.1, 0.5 and 0.9 over a zero
            // baseline, a maximum going from 2 to 4 moves the thresholds from 0.2, 1, 1.8 to 0.4,
            // 2, 3.6.
            set { SetField(ref _maximumThreshold, value); CalculateThresholds(); }
        }

        private double _upperThreshold;

        public double UpperThreshold
        {
            get { return _upperThreshold; }
            // This is the reverse direction: with baseline 0 and MaximumThreshold 2, an
            // UpperThreshold of 1.5 becomes UpperPercent 0.75. When the maximum equals the
            // baseline, every threshold maps to 0.
            set { SetField(ref _upperThreshold, value); SetField(ref _upperPercent, CalculateRatio(value), nameof(UpperPercent)); }
        }

        private double _middleThreshold;

        public double MiddleThreshold
        {
            get { return _middleThreshold; }
            set { SetField(ref _middleThreshold, value); SetField(ref _middlePercent, CalculateRatio(value), nameof(MiddlePercent)); }
        }

        private double _lowerThreshold;

        public double LowerThreshold
        {
            get { return _lowerThreshold; }
            set { SetField(ref _lowerThreshold, value); SetField(ref _lowerPercent, CalculateRatio(value), nameof(LowerPercent)); }
        }

        private double _minimumThreshold;

        /// <summary>
        /// The lowest sample of the last analysed selection.
        /// </summary>
        public double MinimumThreshold
        {
            get { return _minimumThreshold; }
            internal set { SetField(ref _minimumThreshold, value); }
        }

        // The display switches, by property name; a switch never set is on.
        private readonly Dictionary<string, bool> shown = new Dictionary<string, bool>();

        /// <summary>
        /// A switch with no entry counts as on, so the dictionary only holds switches that have
        /// been changed at some time. The name defaults to the calling property's name.
        /// </summary>
        private bool Shown([CallerMemberName] string name = null)
        {
            return !shown.TryGetValue(name, out bool isShown) || isShown;
        }

        /// <summary>
        /// Raises PropertyChanged only when the effective state flips, so setting an unset switch
        /// to true adds no entry.
        /// </summary>
        private void Show(bool value, [CallerMemberName] string name = null)
        {
            if (Shown(name) != value)
            {
                shown[name] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Each switch is stored under its own property name. That name is also the key
        /// ShowSwitchNames finds by reflection and the key the Settings string writes as "Show."
        /// plus the name, so renaming one of these properties changes its saved key.
        /// </summary>
        public bool ShowAnalysisLevelLow_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowAnalysisLevelMiddle_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowAnalysisLevelHigh_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowEnergyBaselineLevel_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowMaximumLevel_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowPeakPowerLevel_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowAveragePowerLevel_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowRiseTimeStart_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowRiseTimeStop_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowFallTimeStart_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowFallTimeStop_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowMiddleTimeStart_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowMiddleTimeStop_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowEnergyTimeStart_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowEnergyTimeStop_IsChecked { get { return Shown(); } set { Show(value); } }
        public bool ShowPeakPowerTime_IsChecked { get { return Shown(); } set { Show(value); } }

        /// <summary>
        /// The level of the chosen baseline.
        /// </summary>
        public double EnergyBaseline
        {
            get
            {
                // LowerCursor follows the level the trend panel last set, and Custom follows the
                // user's level; Level and CalculateRatio read the baseline afresh on each use.
                switch (EnergyBaselineSettings)
                {
                    case SettingsOptions.LowerCursor: return EnergyBaselineLowerCursorLevel;
                    case SettingsOptions.Custom: return EnergyBaselineCustomLevel;
                    default: return 0;
                }
            }
        }

        public string EnergyBaselineCustomLevelText
        {
            get { return ValueFormatter.FormatReal(EnergyBaselineCustomLevel); }
        }

        private readonly List<PopularOption> popularOptions = new List<PopularOption>();

        /// <summary>
        /// CustomOption first, then the named sets.
        /// </summary>
        public IEnumerable<PopularOption> PopularOptions
        {
            // Builds a new array on each read, so a bound list gets a snapshot, and sets added or
            // removed later appear only when the property is read again.
            get { return new[] { PopularOption.CustomOption }.Concat(popularOptions).ToArray(); }
        }

        private SettingsOptions _energyBaselineSettings;

        public SettingsOptions EnergyBaselineSettings
        {
            get { return _energyBaselineSettings; }
            set
            {
                // This setter moves no threshold itself. It only raises UpdateComputations, and
                // only when the value actually changed.
                if (SetField(ref _energyBaselineSettings, value))
                {
                    UpdateComputations?.Invoke();
                }
            }
        }

        private double _energyBaselineCustomLevel;

        public double EnergyBaselineCustomLevel
        {
            get { return _energyBaselineCustomLevel; }
            set
            {
                if (SetField(ref _energyBaselineCustomLevel, value))
                {
                    UpdateComputations?.Invoke();
                }
            }
        }

        private bool _pulseAnalysisEnabled;

        public bool PulseAnalysisEnabled
        {
            get { return _pulseAnalysisEnabled; }
            set { SetField(ref _pulseAnalysisEnabled, value); }
        }

        private double _energyBaselineLowerCursorLevel;

        /// <summary>
        /// Set by the trend panel as it computes, so it raises no UpdateComputations.
        /// </summary>
        public double EnergyBaselineLowerCursorLevel
        {
            get { return _energyBaselineLowerCursorLevel; }
            set { SetField(ref _energyBaselineLowerCursorLevel, value); }
        }

        /// <summary>
        /// The view model the settings window shares with the trend panel.
        /// </summary>
        internal MainViewModel MainViewModel { get; private set; }

        public string Settings
        {
            get
            {
                // Popular sets are written as "lower;middle;upper" triples joined by "|", each
                // ratio in round-trip "R" format with the invariant culture, e.g.
                // "0.1;0.5;0.9|0.2;0.5;0.8".
                var values = new List<(string, object)>
                {
                    ("SettingsTab", SettingsTab_SelectedIndex), ("Lower", LowerPercent), ("Middle", MiddlePercent), ("Upper", UpperPercent),
                    ("Maximum", MaximumThreshold), ("Baseline", EnergyBaselineSettings), ("CustomLevel", EnergyBaselineCustomLevel),
                    ("Enabled", PulseAnalysisEnabled),
                    ("Popular", string.Join("|", popularOptions.Select(o => string.Join(";", o.Percents.Select(p => p.ToString("R", CultureInfo.InvariantCulture)))))),
                };
                // Only switches that have an entry in the dictionary are written. When the string
                // is applied, a missing key leaves that switch as it is.
                values.AddRange(shown.Select(s => ("Show." + s.Key, (object)s.Value)));
                return KeyValueSettings.Join(values.ToArray());
            }
            set
            {
                // Every Get falls back to the current value, so a key absent from the string
                // leaves that setting unchanged.
                KeyValueSettings.Apply(value, v =>
                {
                    int tab = v.Get("SettingsTab", SettingsTab_SelectedIndex);
                    double lower = v.Get("Lower", LowerPercent), middle = v.Get("Middle", MiddlePercent), upper = v.Get("Upper", UpperPercent);
                    double maximum = v.Get("Maximum", MaximumThreshold), customLevel = v.Get("CustomLevel", EnergyBaselineCustomLevel);
                    var baseline = v.Get("Baseline", EnergyBaselineSettings);
                    bool enabled = v.Get("Enabled", PulseAnalysisEnabled);
                    string popular = v.Get("Popular", (string)null);
                    // Empty entries between bars are skipped, but an empty ratio inside a set
                    // makes double.Parse throw a FormatException.
                    var popularPercents = popular == null ? null : popular.Split('|', StringSplitOptions.RemoveEmptyEntries)
                        .Select(o => o.Split(';').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray()).ToList();
                    // This check and all the parsing come before the first assignment below, so a
                    // malformed Popular value throws with nothing changed yet.
                    if (popularPercents != null && popularPercents.Any(p => p.Length != 3))
                    {
                        throw new FormatException("a popular option has not three percents");
                    }
                    var switches = new Dictionary<string, bool>();
                    // ShowSwitchNames covers the sixteen display switches, so each one is read,
                    // with its current state as the fallback.
                    foreach (string name in ShowSwitchNames)
                    {
                        switches[name] = v.Get("Show." + name, Shown(name));
                    }

                    SettingsTab_SelectedIndex = tab;
                    // The baseline source, custom level and maximum go straight into their fields,
                    // raising no PropertyChanged, no UpdateComputations and no
                    // CalculateThresholds. They must be in place before SetPercents, whose setters
                    // place each threshold against this baseline and maximum.
                    _energyBaselineSettings = baseline;
                    _energyBaselineCustomLevel = customLevel;
                    PulseAnalysisEnabled = enabled;
                    _maximumThreshold = maximum;
                    SetPercents(new[] { lower, middle, upper });
                    // Without a Popular key the current named sets stay. An empty Popular value
                    // yields an empty list, not null, and so clears them all.
                    if (popularPercents != null)
                    {
                        popularOptions.Clear();
                        popularOptions.AddRange(popularPercents.Select(p => new PopularOption(p)));
                    }
                    foreach (var s in switches)
                    {
                        Show(s.Value, s.Key);
                    }
                });
            }
        }

        /// <summary>
        /// Lists the public properties whose names start with "Show", read once when the type is
        /// initialised. Any later public property with that prefix would be treated as a switch
        /// too.
        /// </summary>
        private static readonly string[] ShowSwitchNames = typeof(PulseAnalysisOptions).GetProperties()
            .Where(p => p.Name.StartsWith("Show", StringComparison.Ordinal)).Select(p => p.Name).ToArray();

        /// <summary>
        /// The ratio of a level between the baseline (0) and MaximumThreshold (1).
        /// </summary>
        public double CalculateRatio(double level)
        {
            double span = MaximumThreshold - EnergyBaseline;
            // With baseline 1 and maximum 3, a level of 2.5 gives (2.5 - 1) / 2 = 0.75. A zero
            // span returns 0 rather than dividing by zero. Levels outside the span give ratios
            // below 0 or above 1, and nothing clamps them.
            return span == 0 ? 0 : (level - EnergyBaseline) / span;
        }

        private double Level(double ratio)
        {
            // This is the inverse of CalculateRatio: with baseline 1 and maximum 3, a ratio of
            // 0.75 gives 1 + 0.75 * 2 = 2.5.
            return EnergyBaseline + ratio * (MaximumThreshold - EnergyBaseline);
        }

        /// <summary>
        /// Places the thresholds by the percents.
        /// </summary>
        public void CalculateThresholds()
        {
            // Writes the threshold fields directly instead of using the threshold setters, so the
            // percents are not recomputed from the levels and stay exactly as they were.
            SetField(ref _lowerThreshold, Level(LowerPercent), nameof(LowerThreshold));
            SetField(ref _middleThreshold, Level(MiddlePercent), nameof(MiddleThreshold));
            SetField(ref _upperThreshold, Level(UpperPercent), nameof(UpperThreshold));
        }

        /// <summary>
        /// The named set matching the percents, or CustomOption.
        /// </summary>
        public PopularOption SelectedPopularOption()
        {
            // The first set within tolerance wins. Callers in this class compare the result by
            // reference with CustomOption.
            return popularOptions.FirstOrDefault(o => o.Matches(LowerPercent, MiddlePercent, UpperPercent)) ?? PopularOption.CustomOption;
        }

        /// <summary>
        /// Takes a PopularOption.Value: the lower, middle and upper ratios.
        /// </summary>
        public void SetPercents(object percents)
        {
            // Needs an array of at least three ratios; CustomOption.Value is null and would throw
            // here. Each setter raises its own events, and the thresholds follow.
            var p = (double[])percents;
            LowerPercent = p[0];
            MiddlePercent = p[1];
            UpperPercent = p[2];
        }

        /// <summary>
        /// Names the current percents, unless a set already has them.
        /// </summary>
        public void AddPopularOption_Execute()
        {
            // The guard keeps the same percents from being stored twice, and the new set copies
            // the current values into a fresh array.
            if (SelectedPopularOption() == PopularOption.CustomOption)
            {
                popularOptions.Add(new PopularOption(new[] { LowerPercent, MiddlePercent, UpperPercent }));
            }
        }

        /// <summary>
        /// Removes the set that has the current percents.
        /// </summary>
        public void RemovePopularOption_Execute()
        {
            // When no set matches, CustomOption is passed; the list never holds it, so nothing is
            // removed.
            popularOptions.Remove(SelectedPopularOption());
        }

        /// <summary>
        /// 10%, 50% and 90% over a zero baseline, and the usual named sets.
        /// </summary>
        public void SetDefaults()
        {
            // Drops any sets the user added and restores the three built-in ones.
            popularOptions.Clear();
            popularOptions.Add(new PopularOption(new[] { 0.1, 0.5, 0.9 }));
            popularOptions.Add(new PopularOption(new[] { 0.2, 0.5, 0.8 }));
            popularOptions.Add(new PopularOption(new[] { 0.05, 0.5, 0.95 }));
            // Written to the fields directly, so no UpdateComputations is raised.
            // MaximumThreshold, the display switches, PulseAnalysisEnabled and the tab keep their
            // values.
            _energyBaselineSettings = SettingsOptions.Zero;
            _energyBaselineCustomLevel = 0;
            // Sets 0.1, 0.5 and 0.9 through the percent setters, so the thresholds are re-placed
            // against the zero baseline and the current maximum.
            SetPercents(popularOptions[0].Value);
        }

        public void AttachMainViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        /// <summary>
        /// Takes the levels of the trend's threshold markers; the percents follow.
        /// </summary>
        public void SetThresholds(double lower, double middle, double upper)
        {
            // Each setter computes its percent from the level. With baseline 0 and maximum 2,
            // levels 0.2, 1 and 1.8 give 0.1, 0.5 and 0.9, and MaximumThreshold is left as it is.
            LowerThreshold = lower;
            MiddleThreshold = middle;
            UpperThreshold = upper;
        }
    }
}
