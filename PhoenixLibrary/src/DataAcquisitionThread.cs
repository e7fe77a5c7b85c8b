using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using SharedLibrary;

namespace PhoenixLibrary
{
    /// <summary>
    /// Fills the capture buffer from the meter between Start and Stop. It fetches the samples the
    /// meter has taken (ACQ:DATA?, SCPI.2.cs) every few milliseconds, holding the meter's I/O lock
    /// only for each exchange, so that the program may force a trigger meanwhile. It reports its
    /// progress through PhoenixMeter.DAQ_StateChanged, holding no lock.
    /// </summary>
    public class DataAcquisitionThread
    {
        private const int FetchInterval = 20;
        private const int RecordTimeout = 2000;
        // ACQ:DATA? hands over at most this many records; a full batch is followed at once.
        private const int MaximumBatch = 2000;

        private readonly PhoenixMeter phoenixMeter;
        private readonly object logLock = new object();
        private bool logOpen;
        private volatile bool running;
        private volatile bool stopRequested;
        private volatile bool abortRequested;
        // In the trigger modes a run is made of passes of Capacity samples.
        private bool triggerMode;
        private bool snapshot;

        internal DataAcquisitionThread(PhoenixMeter phoenixMeter)
        {
            this.phoenixMeter = phoenixMeter;
        }

        /// <summary>
        /// True when the last run ended itself on a record the meter could not measure.
        /// </summary>
        public bool WasTerminated { get; private set; }

        /// <summary>
        /// The record whose flags made the thread end itself.
        /// </summary>
        public DataRecordSingle TerminationRecord { get; private set; }

        /// <summary>
        /// From Start until just before End is raised.
        /// </summary>
        internal bool IsRunning
        {
            get { return running; }
        }

        private Meter Meter
        {
            get { return phoenixMeter.Meter; }
        }

        /// <summary>
        /// Starts the meter's run, with the data log open when logging is on, then the thread.
        /// Throws when the meter refuses the run or the log cannot be opened.
        /// </summary>
        internal void Start()
        {
            WasTerminated = false;
            TerminationRecord = null;
            stopRequested = abortRequested = false;
            snapshot = Meter.SnapshotModeEnabled;
            triggerMode = snapshot || Meter.WaitForTriggerEnabled;
            running = true;
            try
            {
                SetLogging(phoenixMeter.DataLogger.LoggingEnabled);
                Meter.Command(SCPI.AcquisitionStart);
            }
            catch
            {
                running = false;
                SetLogging(false);
                throw;
            }
            // Records are timed from the start of the run, counted from the epoch of ToSeconds, so
            // the trend's time axis and its scale show elapsed seconds.
            DateTime start = 0.0.FromSeconds();
            new Thread(() => Run(start)) { Name = "DataAcquisition", IsBackground = true }.Start();
        }

        /// <summary>
        /// Opens the data log when a run is under way and it is not open yet, or closes it.
        /// Throws when the log cannot be opened.
        /// </summary>
        internal void SetLogging(bool enabled)
        {
            lock (logLock)
            {
                if (enabled && running && !logOpen)
                {
                    phoenixMeter.DataLogger.Open();
                    logOpen = true;
                }
                else if (!enabled && logOpen)
                {
                    phoenixMeter.DataLogger.Close();
                    logOpen = false;
                }
            }
        }

        /// <summary>
        /// Asks the run to end; End follows once the meter has handed over its last samples.
        /// </summary>
        internal void Stop()
        {
            stopRequested = true;
        }

        /// <summary>
        /// Ends the run now, before the channel closes.
        /// </summary>
        internal void Abort()
        {
            if (!running)
            {
                return;
            }
            abortRequested = true;
            try
            {
                Meter.Command(SCPI.AcquisitionStop);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException || e is MeterException)
            {
                // The meter is going or gone; the run ends with it.
            }
        }

        private void Run(DateTime start)
        {
            phoenixMeter.OnDAQ_StateChanged(DAQ_State.Begin, 0);
            Exception failure = null;
            try
            {
                Acquire(start);
            }
            catch (Exception e)
            {
                failure = e;
            }
            // Not running first, so that logging turned on meanwhile cannot open a log that
            // nothing would close.
            running = false;
            SetLogging(false);

            var reports = new List<MeterStatus>();
            if (abortRequested)
            {
                failure = null;
            }
            else if (failure is TimeoutException || failure is IOException || failure is UnauthorizedAccessException)
            {
                reports.Add(MeterStatus.Disconnected);
            }
            else
            {
                if (failure != null)
                {
                    phoenixMeter.ErrorLogger.ReportError("Data acquisition stopped: {0}", failure.Message);
                }
                try
                {
                    // A sensor lost during the run is reported at once, and SystemStatus is
                    // current when the program asks why the run ended.
                    reports = Meter.ReadStatus();
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is UnauthorizedAccessException)
                {
                    reports.Add(MeterStatus.Disconnected);
                }
                catch (Exception e) when (e is InvalidOperationException || e is MeterException)
                {
                }
            }
            if (reports.Contains(MeterStatus.Disconnected))
            {
                // Polling would find the meter gone as well; it is reported once, here.
                phoenixMeter.PollingThread.Stop();
            }
            phoenixMeter.OnDAQ_StateChanged(DAQ_State.End, 100);
            foreach (MeterStatus report in reports)
            {
                phoenixMeter.OnMeterStatusChanged(report);
            }
            phoenixMeter.PollingThread.Wake();
        }

        private void Acquire(DateTime start)
        {
            CaptureBuffer buffer = phoenixMeter.CaptureBuffer;
            DataLogger logger = phoenixMeter.DataLogger;
            bool lpem = Meter.LPEM_Mode_IsSelected;
            var lines = new List<string>();
            DAQ_State lastState = DAQ_State.Begin;
            int lastPercent = -1;
            bool stopSent = false;
            bool newPass = false;
            int passRecords = 0;
            string state = SCPI.Capturing;
            while (!abortRequested)
            {
                if (stopRequested && !stopSent)
                {
                    Meter.Command(SCPI.AcquisitionStop);
                    stopSent = true;
                    if (triggerMode && (state == SCPI.Capturing || state == SCPI.Transferring))
                    {
                        // The pass under way is completed before the run ends.
                        phoenixMeter.OnDAQ_StateChanged(DAQ_State.Trigger_Requested, 0);
                    }
                }

                string[] status = Fetch(lines);
                state = status[0];
                int taken = int.Parse(status[1], CultureInfo.InvariantCulture);
                int total = int.Parse(status[2], CultureInfo.InvariantCulture);
                foreach (string line in lines)
                {
                    DataRecordSingle record = Meter.DecodeRecord(line, start);
                    if ((record.Flags & SCPI.CouldNotMeasure) == SCPI.CouldNotMeasure)
                    {
                        WasTerminated = true;
                        TerminationRecord = record;
                        Meter.Command(SCPI.AcquisitionStop);
                        return;
                    }
                    if (newPass)
                    {
                        // The finished pass stayed on show until the next one began.
                        buffer.Clear();
                        phoenixMeter.PreviewBufferController.EnergyRecordsProcessed = 0;
                        newPass = false;
                    }
                    buffer.Add(record);
                    if (lpem && (record.Flags & MeasurementFlags.Energy_Boundary) != 0)
                    {
                        buffer.AddEnergyRecord(record);
                    }
                    // Logs only while the log is open.
                    logger.Log(record);
                    passRecords++;
                    if (triggerMode && passRecords == total && state != SCPI.Done)
                    {
                        passRecords = 0;
                        newPass = true;
                        phoenixMeter.OnDAQ_StateChanged(DAQ_State.Restarting, 100);
                    }
                }
                if (state == SCPI.Done || state == SCPI.Idle)
                {
                    return;
                }

                DAQ_State daqState = state == SCPI.Waiting ? (snapshot ? DAQ_State.OverallProgress : DAQ_State.WaitingForTrigger)
                    : passRecords == 0 && !snapshot ? DAQ_State.WaitingForSingleDataRecord
                    : DAQ_State.TransferProgress;
                int percent = total > 0 ? Math.Min(100, (int)(100L * taken / total)) : 0;
                if (daqState != lastState || percent != lastPercent)
                {
                    phoenixMeter.OnDAQ_StateChanged(daqState, percent);
                    lastState = daqState;
                    lastPercent = percent;
                }
                if (lines.Count < MaximumBatch)
                {
                    Thread.Sleep(FetchInterval);
                }
            }
        }

        /// <summary>
        /// One ACQ:DATA? exchange: returns the status fields and puts the record lines in lines.
        /// </summary>
        private string[] Fetch(List<string> lines)
        {
            lines.Clear();
            lock (Meter.IoLock)
            {
                string[] status = Meter.Query(SCPI.AcquisitionData + "?", true).Split(',');
                int count = int.Parse(status[3], CultureInfo.InvariantCulture);
                for (int i = 0; i < count; i++)
                {
                    lines.Add(Meter.Channel.ReadLine(RecordTimeout));
                }
                return status;
            }
        }
    }
}
