using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PhoenixLibrary;
using Xunit;

namespace PhoenixTests
{
    /// <summary>
    /// Runs, polling and the preview against the meter stand-in, which gives half the full scale
    /// with 1% noise, at 100 Hz (10 kHz on the high-speed channel).
    /// </summary>
    [Collection("Meter")]
    public class AcquisitionTests
    {
        // Milliseconds to wait for what the meter does, enough on a busy machine; a passing test
        // waits far less.
        private const int Patience = 10000;

        /// <summary>
        /// Given by xUnit through the constructor; every test here opens its PhoenixMeter through
        /// it.
        /// </summary>
        private readonly MeterFixture fixture;

        public AcquisitionTests(MeterFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Starts a run as the program does, calls whileRunning, and waits for End.
        /// </summary>
        private static List<DAQ_State> Run(PhoenixMeter phoenixMeter, Action<List<DAQ_State>> whileRunning = null)
        {
            // Locked on both sides because the state handler and the whileRunning callbacks, which
            // read this list, may run on different threads.
            var states = new List<DAQ_State>();
            var ended = new ManualResetEventSlim();
            // The handler is added on each call and never removed, so a test that calls Run twice
            // on one PhoenixMeter has two handlers during its second run.
            phoenixMeter.DAQ_StateChanged += (sender, e) =>
            {
                lock (states)
                {
                    states.Add(e.DAQ_State);
                }
                if (e.DAQ_State == DAQ_State.End)
                {
                    ended.Set();
                }
            };
            phoenixMeter.PrepareToStart();
            // Cleared between PrepareToStart and Start, so the buffer holds only this run's
            // records and the counts asserted afterwards are exact.
            phoenixMeter.CaptureBuffer.Clear();
            phoenixMeter.Start();
            Assert.True(phoenixMeter.Meter.IsRunning);
            whileRunning?.Invoke(states);
            // The wait gives up after Patience milliseconds, and the assertion then fails the test
            // instead of hanging it.
            Assert.True(ended.Wait(Patience), "The run did not end.");
            Assert.False(phoenixMeter.Meter.IsRunning);
            return states;
        }

        /// <summary>
        /// Checks the condition before each 10 ms sleep, so a condition that already holds returns
        /// at once; the test fails once Patience milliseconds have passed without it.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < Patience, "Timed out.");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ARunFillsTheBufferWithCapacityRecordsOfTheMetersLevel()
        {
            var phoenixMeter = fixture.Open();
            var meter = phoenixMeter.Meter;
            meter.SelectedRange = 1;
            meter.ContinuousMode = false;
            meter.Capacity = 40;
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            phoenixMeter.DataLogger.Destination = log;
            phoenixMeter.DataLogging_Enabled(true);

            var states = Run(phoenixMeter);
            Assert.Equal(DAQ_State.Begin, states.First());
            Assert.Equal(DAQ_State.End, states.Last());
            var records = phoenixMeter.CaptureBuffer.ToList();
            Assert.Equal(40, records.Count);
            // The window is about half the full scale of range 1 plus a small margin for the
            // noise, like the 4.94 to 5.06 window for the 10 W range in the polling test.
            Assert.All(records, record => Assert.InRange(record.Measurement, 0.494, 0.506));
            Assert.All(records, record => Assert.Equal(0u, record.Period));
            // Forty records at 100 Hz are spaced 0.01 s apart, so the first and last are 39 × 0.01
            // = 0.39 s apart; the comparison uses 6 decimal places.
            Assert.Equal(0.39, (records.Last().Timestamp - records.First().Timestamp).TotalSeconds, 6);
            // The run's log, closed at its end: the column line and a line per record.
            Assert.Equal(41, File.ReadAllLines(log).Length);
            File.Delete(log);
            phoenixMeter.Close();
        }

        [Fact]
        public void ARunHasTheSelectedUnitsNotThoseOfTheLastImport()
        {
            var phoenixMeter = fixture.Open();
            phoenixMeter.Meter.ContinuousMode = false;
            phoenixMeter.Meter.Capacity = 10;
            // As the program selects them in power mode.
            Units.SelectedUnits = Units.Watts;
            Run(phoenixMeter);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // The export carries Joules, so the import leaves Joules as the last imported units;
            // the second run must still show the Watts selected before.
            phoenixMeter.CaptureBuffer.SetUnits(Units.Joules);
            phoenixMeter.Export(file, false);
            phoenixMeter.Import(file);
            File.Delete(file);

            Run(phoenixMeter);
            Assert.Same(Units.Watts, phoenixMeter.CaptureBuffer.Units);
            phoenixMeter.Close();
        }

        [Fact]
        public void StopEndsAContinuousRun()
        {
            var phoenixMeter = fixture.Open();
            CaptureBuffer buffer = phoenixMeter.CaptureBuffer;
            Run(phoenixMeter, states =>
            {
                // Waiting for more than five records makes Stop arrive while the continuous run is
                // under way, not before it begins.
                WaitUntil(() => buffer.Count > 5);
                phoenixMeter.Stop();
            });
            // Stop ends the run without the acquisition thread terminating itself, unlike the
            // sensor-removal test below.
            Assert.False(phoenixMeter.Meter.DAQ_Thread_WasTerminated);
            phoenixMeter.Close();
        }

        [Theory]
        [InlineData(false, DAQ_State.WaitingForTrigger)]
        [InlineData(true, DAQ_State.OverallProgress)]
        public void AForcedTriggerTakesOnePassWithItsPretrigger(bool snapshot, DAQ_State waiting)
        {
            var phoenixMeter = fixture.Open();
            var meter = phoenixMeter.Meter;
            meter.HighSpeedChannel_IsSelected = true;
            meter.SelectedRange = 1;
            meter.ContinuousMode = false;
            // With 500 records and 100 of pretrigger, the triggered sample must land at index 100,
            // after the pretrigger records at indices 0 to 99.
            meter.Capacity = 500;
            meter.PreTrigger = 100;
            // Above the level, so only a forced trigger starts the pass.
            meter.TriggerLevelPercent = 90;
            meter.WaitForTriggerEnabled = !snapshot;
            meter.SnapshotModeEnabled = snapshot;

            var states = Run(phoenixMeter, seen =>
            {
                WaitUntil(() => { lock (seen) { return seen.Contains(waiting); } });
                // The meter takes the 100 samples of pretrigger in 10 ms.
                Thread.Sleep(50);
                // The 50 ms wait is five times what the pretrigger needs, so the buffer already
                // holds the full pretrigger when the trigger is forced.
                meter.ForceTrigger();
            });
            var records = phoenixMeter.CaptureBuffer.ToList();
            Assert.Equal(500, records.Count);
            Assert.Equal(100, records.FindIndex(record => (record.Flags & MeasurementFlags.Trigger_Or_Sample) != 0));
            // A single forced trigger must give exactly one pass, so the count is 1.
            Assert.Equal(1, phoenixMeter.CaptureBuffer.TriggerCount);
            phoenixMeter.Close();
        }

        [Fact]
        public void ARunEndsItselfOnARecordTheMeterCouldNotMeasure()
        {
            var phoenixMeter = fixture.Open();
            var meter = phoenixMeter.Meter;
            try
            {
                Run(phoenixMeter, states =>
                {
                    // At least one record must arrive first, so the sensor is removed during the
                    // run and not before it.
                    WaitUntil(() => phoenixMeter.CaptureBuffer.Count > 0);
                    meter.SendCommand("SIM:SENS NONE");
                });
                Assert.True(meter.DAQ_Thread_WasTerminated);
                // The record that ended the run carries both range flags, and the meter no longer
                // reports a sensor.
                Assert.Equal(MeasurementFlags.OverRange | MeasurementFlags.UnderRange, meter.DataAcquisitionThread.TerminationRecord.Flags);
                Assert.Equal((SystemStatusFlags)0, meter.SystemStatus & SystemStatusFlags.HasSensor);
            }
            finally
            {
                // Runs even when an assertion fails, so the tests that follow find the sensor in
                // place.
                meter.SendCommand("SIM:SENS PMPRO");
                phoenixMeter.Close();
            }
        }

        [Fact]
        public void PollingDeliversTheMetersLevelAndTemperature()
        {
            var phoenixMeter = fixture.Open();
            PollingData polled = null;
            var arrived = new ManualResetEventSlim();
            phoenixMeter.MeasurementUpdate += data =>
            {
                // Keeps only the first update that carries a record; later updates are ignored,
                // and the event lets the test thread read it.
                if (data.DataRecord != null && polled == null)
                {
                    polled = data;
                    arrived.Set();
                }
            };
            Assert.True(arrived.Wait(Patience));
            Assert.True(polled.HasSensor && polled.HasTemperature);
            // Auto range on the low-speed channel: the full scale is the largest range, 10 W.
            Assert.InRange(phoenixMeter.Meter.DecodePollingRecord(polled.DataRecord).Measurement, 4.94, 5.06);
            phoenixMeter.Close();
        }

        [Fact]
        public void PollingReportsASensorLeavingAndComingAndANewFault()
        {
            var phoenixMeter = fixture.Open();
            var reports = new BlockingCollection<MeterStatus>();
            phoenixMeter.MeterStatusChanged += (sender, status) => reports.Add(status);
            // Takes reports in order and skips any other status until the expected one appears;
            // each take waits up to Patience milliseconds, and the test fails if none comes.
            Action<MeterStatus> waitFor = expected =>
            {
                MeterStatus status;
                do
                {
                    Assert.True(reports.TryTake(out status, Patience), "No " + expected);
                }
                while (status != expected);
            };
            try
            {
                // Not through SendCommand, which reads the sensor itself and leaves polling no
                // change to find.
                phoenixMeter.Meter.Query("SIM:SENS NONE");
                waitFor(MeterStatus.SensorsRemoved);
                Assert.False(phoenixMeter.Meter.HasSensor);
                phoenixMeter.Meter.Query("SIM:SENS PMPRO");
                waitFor(MeterStatus.SensorsAttached);
                Assert.Equal(SensorType.PmPro, phoenixMeter.SelectedSensorType);
                // Set through the static Device field, which polling reads as the meter's faults.
                Device.FakeSystemFaults_AsUInt = (uint)SystemFaultBits.SensorMemory;
                waitFor(MeterStatus.FaultDetected);
            }
            finally
            {
                // Reset even on failure, because the static value would otherwise show the fault
                // to every later test.
                Device.FakeSystemFaults_AsUInt = 0;
                phoenixMeter.Close();
            }
        }

        [Fact]
        public void ZeroingIsWaitedForUntilTheMeterHasFinished()
        {
            var phoenixMeter = fixture.Open();
            Assert.False(phoenixMeter.ZeroMeter());
            // The test takes the answer 0 to SYST:ZERO? as zeroing being over, and that must
            // already hold when ZeroMeter returns.
            Assert.Equal("0", phoenixMeter.Meter.Query("SYST:ZERO?"));
            phoenixMeter.Close();
        }

        /// <summary>
        /// Counts Post calls with Interlocked because they may come from several threads, then
        /// passes each callback to the base class, which queues it to the thread pool.
        /// </summary>
        private class CountingContext : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback callback, object state)
            {
                Interlocked.Increment(ref Posts);
                base.Post(callback, state);
            }
        }

        [Fact]
        public void ThePreviewBringsTheNewestSamplesThroughTheCreatorsContext()
        {
            var context = new CountingContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            // The context is in place only while Open runs, so that the PhoenixMeter and its
            // preview controller capture it as their creator's context; the finally block restores
            // the previous one for the rest of the thread.
            SynchronizationContext.SetSynchronizationContext(context);
            PhoenixMeter phoenixMeter;
            try
            {
                phoenixMeter = fixture.Open();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            var controller = phoenixMeter.PreviewBufferController;
            controller.Period = 0.2;
            controller.Capacity = 10;
            int count = 0;
            var updated = new ManualResetEventSlim();
            controller.PreviewUpdate += sender =>
            {
                // Waits for an update that shows samples from after the first ten (at 100 Hz);
                // a preview of the oldest samples never does.
                if (sender.PreviewBuffer.Count > 0 && sender.PreviewBuffer.Last.Timestamp > phoenixMeter.CaptureBuffer.First.Timestamp.AddSeconds(0.1))
                {
                    count = sender.PreviewBuffer.Count;
                    updated.Set();
                }
            };
            Run(phoenixMeter, states =>
            {
                Assert.True(updated.Wait(Patience));
                phoenixMeter.Stop();
            });
            // The preview is full at its capacity of 10, showing the newest samples and not the
            // whole buffer.
            Assert.Equal(10, count);
            // Updates came through the context that was current when the meter was opened.
            Assert.True(context.Posts > 0);
            phoenixMeter.Close();
        }
    }
}
