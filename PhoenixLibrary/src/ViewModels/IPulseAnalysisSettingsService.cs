using System;
using SharedLibrary;

namespace PhoenixLibrary.ViewModels
{
    /// <summary>
    /// The pulse analysis settings window, as the trend panel sees it.
    /// </summary>
    public interface IPulseAnalysisSettingsService : ILocationAndSize
    {
        /// <summary>
        /// The options, and whether the analysis must be recomputed.
        /// </summary>
        event Action<PulseAnalysisOptions, bool> OptionsChanged;

        /// <summary>
        /// Reloads the window's boxes from the options.
        /// </summary>
        void RefreshSettings();
    }
}
