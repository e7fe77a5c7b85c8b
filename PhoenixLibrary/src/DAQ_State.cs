using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// The acquisition's states. Starting, Waiting, Running, GiddyUp and Ready are the names the
    /// program's test launcher uses for Begin, WaitingForTrigger, OverallProgress, TransferProgress
    /// and End.
    /// </summary>
    public enum DAQ_State
    {
        None,
        Begin,
        Restarting,
        End,
        Trigger_Requested,
        OverallProgress,
        TransferProgress,
        WaitingForSingleDataRecord,
        WaitingForTrigger,
        Starting = Begin,
        Waiting = WaitingForTrigger,
        Running = OverallProgress,
        GiddyUp = TransferProgress,
        Ready = End,
    }

    public class DAQ_StateEventArgs : EventArgs
    {
        public DAQ_StateEventArgs(DAQ_State state, double progress)
        {
            DAQ_State = state;
            Progress = progress;
        }

        public DAQ_State DAQ_State { get; private set; }

        /// <summary>
        /// Percent done.
        /// </summary>
        public double Progress { get; private set; }
    }
}
