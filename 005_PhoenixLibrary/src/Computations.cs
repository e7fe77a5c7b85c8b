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
            get { throw new NotImplementedException(); }
        }

        public bool SelectionActive
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Recomputes over the buffer's part inside BufferBounds.
        /// </summary>
        public void AttachCaptureBuffer(CaptureBuffer buffer)
        {
            throw new NotImplementedException();
        }
    }
}
