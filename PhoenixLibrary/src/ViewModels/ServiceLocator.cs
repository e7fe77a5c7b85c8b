using System;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// Creates the shared objects before the first window reads them, and hands out the same ones
    /// by every route.
    /// </summary>
    public static class ServiceLocator
    {
        static ServiceLocator()
        {
            PhoenixMeter = new PhoenixMeter();
            MainViewModel = new MainViewModel(PhoenixMeter);
        }

        public static PhoenixMeter PhoenixMeter { get; private set; }
        public static MainViewModel MainViewModel { get; private set; }

        public static Meter Meter
        {
            get { return PhoenixMeter.Meter; }
        }

        public static Statistics Statistics
        {
            get { return PhoenixMeter.Statistics; }
        }

        public static Computations Computations
        {
            get { return PhoenixMeter.Computations; }
        }

        public static ErrorLogger ErrorLogger
        {
            get { return PhoenixMeter.ErrorLogger; }
        }

        public static PulseAnalysisOptions PulseAnalysisOptions
        {
            get { return PhoenixMeter.Computations.PulseAnalysisOptions; }
        }

        /// <summary>
        /// The pulse analysis settings window, which the program hands in.
        /// </summary>
        public static IPulseAnalysisSettingsService PulseAnalysisSettingsService { get; set; }
    }
}
