using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PhoenixLibrary
{
    /// <summary>
    /// Polls the meter while acquisition is stopped: measurements, sensor changes, faults and
    /// disconnection. It runs from the meter's opening to its closing, and raises its reports
    /// holding no lock.
    /// </summary>
    public class PollingThread
    {
        private const int Period = 250;

        private readonly PhoenixMeter phoenixMeter;
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        // Each Start makes a new generation; a thread of an older one ends at its next turn.
        private int generation;
        private volatile bool pollingEnabled = true;
        private volatile bool updateEnabled = true;
        private volatile bool suspended;

        internal PollingThread(PhoenixMeter phoenixMeter)
        {
            this.phoenixMeter = phoenixMeter;
        }

        public bool Polling_Enabled
        {
            get { return pollingEnabled; }
            set { pollingEnabled = value; }
        }

        /// <summary>
        /// Continuous update of the measurement panels: without it a poll reads only the status.
        /// </summary>
        public bool Update_Enabled
        {
            get { return updateEnabled; }
            set { updateEnabled = value; }
        }

        /// <summary>
        /// Holds polling, e.g. while the system sleeps or the meter restores its settings.
        /// </summary>
        public void Suspend()
        {
            suspended = true;
        }

        public void Resume()
        {
            suspended = false;
        }

        internal void Start()
        {
            int mine = Interlocked.Increment(ref generation);
            new Thread(() => Run(mine)) { Name = "Polling", IsBackground = true }.Start();
        }

        internal void Stop()
        {
            Interlocked.Increment(ref generation);
            wake.Set();
        }

        /// <summary>
        /// Polls now, e.g. when a run has ended.
        /// </summary>
        internal void Wake()
        {
            wake.Set();
        }

        private bool IsCurrent(int mine)
        {
            return mine == Volatile.Read(ref generation);
        }

        private void Run(int mine)
        {
            Meter meter = phoenixMeter.Meter;
            while (true)
            {
                wake.WaitOne(Period);
                if (!IsCurrent(mine))
                {
                    return;
                }
                if (!pollingEnabled || suspended || meter.IsRunning || !meter.IsOpen)
                {
                    continue;
                }
                try
                {
                    Poll(meter);
                }
                catch (MeterException)
                {
                    // A refused poll is left out.
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
                {
                    // A meter closed meanwhile is no disconnection.
                    if (IsCurrent(mine))
                    {
                        phoenixMeter.OnMeterStatusChanged(MeterStatus.Disconnected);
                    }
                    return;
                }
            }
        }

        private void Poll(Meter meter)
        {
            List<MeterStatus> reports = meter.ReadStatus();
            bool hasSensor = meter.HasSensor;
            string record = null;
            string temperature = null;
            if (updateEnabled && hasSensor)
            {
                record = meter.Query(meter.PollingQuery, true);
                if (meter.SensorHasTemperature)
                {
                    temperature = meter.Query(SCPI.SensorTemperature + "?", true);
                }
            }
            foreach (MeterStatus report in reports)
            {
                phoenixMeter.OnMeterStatusChanged(report);
            }
            phoenixMeter.OnMeasurementUpdate(new PollingData(hasSensor, temperature, record));
        }
    }

    /// <summary>
    /// One poll's result, passed by PhoenixMeter.MeasurementUpdate.
    /// </summary>
    public class PollingData
    {
        internal PollingData(bool hasSensor, string sensorTemperature, string dataRecord)
        {
            HasSensor = hasSensor;
            HasTemperature = sensorTemperature != null;
            SensorTemperature = sensorTemperature;
            DataRecord = dataRecord;
        }

        public bool HasSensor { get; private set; }
        public bool HasTemperature { get; private set; }

        /// <summary>
        /// As the meter answers it; may be "NA".
        /// </summary>
        public string SensorTemperature { get; private set; }

        /// <summary>
        /// The raw record, for Meter.DecodePollingRecord.
        /// </summary>
        public object DataRecord { get; private set; }
    }
}
