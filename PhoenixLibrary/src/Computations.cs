using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// What is computed over the trend selection: the energy baseline and the pulse analysis.
    /// </summary>
    public class Computations
    {
        public Computations()
        {
            BufferBounds = new BufferBounds();
            PulseAnalysisOptions = new PulseAnalysisOptions();
            PulseAnalyzer = new PulseAnalyzer(PulseAnalysisOptions);
        }

        public BufferBounds BufferBounds { get; private set; }
        public PulseAnalysisOptions PulseAnalysisOptions { get; private set; }
        public PulseAnalyzer PulseAnalyzer { get; private set; }

        public PulseAnalysisResults PulseAnalysisResults
        {
            get { return PulseAnalyzer.Results; }
        }

        public double EnergyBaselineLevel
        {
            get { return PulseAnalysisOptions.EnergyBaseline; }
        }

        /// <summary>
        /// The trend's selection cursors are shown; the analysis needs them.
        /// </summary>
        public bool SelectionActive { get; set; }

        /// <summary>
        /// Recomputes over the buffer's part inside BufferBounds: the pulse analysis runs while it
        /// is enabled and a selection is active.
        /// </summary>
        public void AttachCaptureBuffer(CaptureBuffer buffer)
        {
            if (SelectionActive && PulseAnalysisOptions.PulseAnalysisEnabled)
            {
                PulseAnalyzer.Analyze(buffer.Slice(BufferBounds));
            }
        }
    }
}
