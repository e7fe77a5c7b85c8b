using System;
using System.Windows;
using PhoenixLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The new, non-modal, dotNET equivalent of the original IF2 Communications window
    /// that shows the same stuff internal to a PhoenixMeter dll.
    /// </summary>
    [SharedLibrary.API(SharedLibrary.APICategory.Windows)]
    public class TraceWindow : TranscriptWindow, SharedLibrary.IWindowWasOpen
    {
		protected Meter Meter;

		[SharedLibrary.API(SharedLibrary.APICategory.None)]
		public TraceWindow(Meter meter) : base (new SharedLibrary.TranscriptBuffer())
		{
            Meter = meter;
			Title = "Communications Transcript";
		}

        protected override void CommandEntry_AcceptText(String text)
        {
            String s = CommandEntry.Text;
			// Commands are refused while the meter runs; with no meter the text is simply dropped.
			if (Meter != null && Meter.IsRunning) {
				MessageBox.Show("Stop meter. THEN press up arrow to restore your entered text.", "Commands not allowed while meter is running",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
			} else if (Meter != null) {
				Meter.SendCommand(s);
			}
            // The entry is cleared in every case, so the user recovers refused text with the up
            // arrow.
            CommandEntry.Text = "";
        }
 
        // Open the window from before if it was open last time we used it.
        public bool WindowWasOpen { get; set; }
        public void OpenIfWindowWasOpen()
        {
            if (WindowWasOpen)
            {
                this.Show();
            }
        }

    	public override void Shutdown()
    	{
            // Visibility is captured before the base shutdown so OpenIfWindowWasOpen can restore
            // it next time.
            WindowWasOpen = this.IsVisible;
            base.Shutdown();
    	}
    }
}
