using System;
using System.Collections.Generic;
using System.ComponentModel;
using PhoenixLibrary.ViewModels;

namespace PhoenixLibrary
{
    /// <summary>
    /// Where the energy baseline comes from.
    /// </summary>
    public enum SettingsOptions
    {
        Zero,
        LowerCursor,
        Custom,
    }

    /// <summary>
    /// A named set of upper, middle and lower percents.
    /// </summary>
    public class PopularOption
    {
        /// <summary>
        /// Stands for percents that match no named set; compared by reference.
        /// </summary>
        public static PopularOption CustomOption
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The percents, for PulseAnalysisOptions.SetPercents.
        /// </summary>
        public object Value
        {
            get { throw new NotImplementedException(); }
        }
    }

    /// <summary>
    /// The pulse analysis settings. Percents are held as ratios: 25% is 0.25.
    /// </summary>
    public class PulseAnalysisOptions : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asks the trend panel to recompute.
        /// </summary>
        public event Action UpdateComputations;

        private void SetField<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private int _settingsTab_SelectedIndex;

        public int SettingsTab_SelectedIndex
        {
            get { return _settingsTab_SelectedIndex; }
            set { SetField(ref _settingsTab_SelectedIndex, value, nameof(SettingsTab_SelectedIndex)); }
        }

        private double _upperPercent;

        public double UpperPercent
        {
            get { return _upperPercent; }
            set { SetField(ref _upperPercent, value, nameof(UpperPercent)); }
        }

        private double _middlePercent;

        public double MiddlePercent
        {
            get { return _middlePercent; }
            set { SetField(ref _middlePercent, value, nameof(MiddlePercent)); }
        }

        private double _lowerPercent;

        public double LowerPercent
        {
            get { return _lowerPercent; }
            set { SetField(ref _lowerPercent, value, nameof(LowerPercent)); }
        }

        private double _maximumThreshold;

        public double MaximumThreshold
        {
            get { return _maximumThreshold; }
            set { SetField(ref _maximumThreshold, value, nameof(MaximumThreshold)); }
        }

        private double _upperThreshold;

        public double UpperThreshold
        {
            get { return _upperThreshold; }
            set { SetField(ref _upperThreshold, value, nameof(UpperThreshold)); }
        }

        private double _middleThreshold;

        public double MiddleThreshold
        {
            get { return _middleThreshold; }
            set { SetField(ref _middleThreshold, value, nameof(MiddleThreshold)); }
        }

        private double _lowerThreshold;

        public double LowerThreshold
        {
            get { return _lowerThreshold; }
            set { SetField(ref _lowerThreshold, value, nameof(LowerThreshold)); }
        }

        public bool ShowAnalysisLevelLow_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowAnalysisLevelMiddle_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowAnalysisLevelHigh_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowEnergyBaselineLevel_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowMaximumLevel_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowPeakPowerLevel_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowAveragePowerLevel_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowRiseTimeStart_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowRiseTimeStop_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowFallTimeStart_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowFallTimeStop_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowMiddleTimeStart_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowMiddleTimeStop_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowEnergyTimeStart_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowEnergyTimeStop_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public bool ShowPeakPowerTime_IsChecked
        {
            get { throw new NotImplementedException(); }
        }

        public double EnergyBaseline
        {
            get { throw new NotImplementedException(); }
        }

        public double MinimumThreshold
        {
            get { throw new NotImplementedException(); }
        }

        public string EnergyBaselineCustomLevelText
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<PopularOption> PopularOptions
        {
            get { throw new NotImplementedException(); }
        }

        public SettingsOptions EnergyBaselineSettings
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double EnergyBaselineCustomLevel
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public bool PulseAnalysisEnabled
        {
            get { throw new NotImplementedException(); }
        }

        public double EnergyBaselineLowerCursorLevel
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public string Settings
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        public double CalculateRatio(double level)
        {
            throw new NotImplementedException();
        }

        public void CalculateThresholds()
        {
            throw new NotImplementedException();
        }

        public PopularOption SelectedPopularOption()
        {
            throw new NotImplementedException();
        }

        public void SetPercents(object percents)
        {
            throw new NotImplementedException();
        }

        public void AddPopularOption_Execute()
        {
            throw new NotImplementedException();
        }

        public void RemovePopularOption_Execute()
        {
            throw new NotImplementedException();
        }

        public void SetDefaults()
        {
            throw new NotImplementedException();
        }

        public void AttachMainViewModel(MainViewModel mainViewModel)
        {
            throw new NotImplementedException();
        }

        public void SetThresholds(double lower, double middle, double upper)
        {
            throw new NotImplementedException();
        }
    }
}
