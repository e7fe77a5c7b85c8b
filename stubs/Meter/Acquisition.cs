// Stands in for the meter: its runs, records, polling and zeroing, as the acquisition commands at
// the top of PhoenixLibrary/src/SCPI.2.cs define them. The samples are computed from the
// settings when the program asks for them: a level at half the full scale with 1% noise; in energy
// mode a pulse of that energy every 10 ms; in LPEM mode a pulse a second, whose energy is worked
// out over 0.3 s. In the trigger modes the beam is on for the last 0.3 s of every 0.5 s, so that
// the level crosses the trigger level.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace MeterStandIn
{
    public partial class StandInMeter
    {
        private const int MaximumBatch = 2000;
        private const double BeamPeriod = 0.5;
        private const double BeamOff = 0.2;
        private const long LpemCycleSamples = 100;
        private const long LpemCalculationSamples = 30;
        private const double ZeroingTime = 0.5;

        // The bits of MeasurementFlags that the stand-in sets.
        private const uint CouldNotMeasure = 0x3;
        private const uint MissingSamples = 0x8;
        private const uint Calculating = 0x40;
        private const uint TriggerSample = 0x80;
        private const uint EnergyBoundary = 0x100;

        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Random random = new Random(17);
        private Run run;
        private bool forceTrigger;
        private long lastPolledPulse = -1;
        private double zeroingUntil;

        private class Sample
        {
            public double Time;
            public double Value;
            public uint Flags;
            public uint Period;
            public double X;
            public double Y;
            public long Sequence;
        }

        /// <summary>
        /// A run, with the settings it started with.
        /// </summary>
        private class Run
        {
            public double Started;
            public double Interval;
            public string Mode;
            public double Level;
            public double TriggerLevel;
            public bool Negative;
            public bool External;
            public bool Quad;
            public bool Sequence;
            public bool TriggerMode;
            public bool Snapshot;
            public bool Continuous;
            public uint Capacity;
            public uint PreTrigger;
            // WAIT, CAPT or XFER (a pass is complete and being handed over).
            public string State;
            public bool Ending;
            public long Next;
            public double Previous;
            public uint Taken;
            public bool Missing;
            // The samples from before the trigger, or the snapshot being taken.
            public readonly List<Sample> Held = new List<Sample>();
            public readonly Queue<Sample> Ready = new Queue<Sample>();
        }

        partial void RegisterAcquisitionCommands()
        {
            commands["ACQ:STAR"] = parameters =>
            {
                RequireSensor();
                run = Model();
                run.Started = Now;
                UpdateAcquisitionStatus();
                return "OK";
            };
            commands["ACQ:STOP"] = parameters => { StopRun(); return "OK"; };
            commands["ACQ:DATA?"] = parameters => { Send(Fetch()); return null; };
            // The trigger comes with the first sample after the command, so the samples due by
            // now are taken first.
            commands["TRIG:FORC"] = parameters =>
            {
                if (run != null)
                {
                    Advance(run);
                }
                forceTrigger = true;
                return "OK";
            };

            Register("MEAS", () => Sensor == null ? "NA" : Polled(false));
            Register("MEAS:PULS", () => Sensor == null || (Mode != "ENER" && Mode != "LPEM") ? "NA" : Polled(true));
            // The temperature is 24 plus a random fraction, rounded to one decimal. It always
            // stays between 24.0 and 25.0 rather than following the sensor.
            Register("SENS:TEMP", () => Sensor != null && Sensor.Features.Contains("TEMP") ? Real(Math.Round(24 + random.NextDouble(), 1)) : "NA");

            commands["SYST:ZERO"] = parameters => { RequireSensor(); StartZeroing(); return "OK"; };
            Register("SYST:ZERO", () => Bool(Now < zeroingUntil));
            // The meter zeroes itself when it enters LPEM mode.
            var setMode = commands["CONF:MODE"];
            commands["CONF:MODE"] = parameters =>
            {
                string before = Mode;
                string answer = setMode(parameters);
                if (Mode == "LPEM" && before != "LPEM")
                {
                    StartZeroing();
                }
                return answer;
            };
        }

        private double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        /// <summary>
        /// A run with the settings in force.
        /// </summary>
        private Run Model()
        {
            bool fast = Channel == "HIGH" && (Mode == "POW" || Mode == "VOLT");
            var model = new Run
            {
                Interval = fast ? 1e-4 * (Decimation ? DecimationRate : 1) : 0.01,
                Mode = Mode,
                Level = 0.5 * FullScale(),
                TriggerLevel = TriggerPercent / 100 * FullScale(),
                Negative = TriggerSlope == "NEG",
                External = TriggerSource == "EXT",
                Quad = Sensor.Type == "QUAD",
                Sequence = SequenceIds,
                TriggerMode = WaitForTrigger || Snapshot,
                Snapshot = Snapshot,
                Continuous = Continuous && !Snapshot,
                Capacity = Capacity,
                PreTrigger = PreTrigger,
            };
            model.State = model.TriggerMode ? "WAIT" : "CAPT";
            return model;
        }

        private Sample MakeSample(Run model, long index)
        {
            double t = index * model.Interval;
            double noise = 0.01 * (2 * random.NextDouble() - 1);
            bool beamOn = !model.TriggerMode || t % BeamPeriod >= BeamOff;
            var sample = new Sample { Time = t, Sequence = index, Value = model.Level * (beamOn ? 1 + noise : noise) };
            if (model.Mode == "ENER")
            {
                sample.Period = (uint)Math.Round(model.Interval * 1e6);
            }
            else if (model.Mode == "LPEM")
            {
                long phase = index % LpemCycleSamples;
                if (phase < LpemCalculationSamples)
                {
                    sample.Flags = Calculating;
                    sample.Value = model.Level * phase / LpemCalculationSamples;
                }
                else if (phase == LpemCalculationSamples)
                {
                    sample.Flags = EnergyBoundary;
                }
                else
                {
                    sample.Value = 0;
                }
            }
            if (model.Quad)
            {
                sample.X = 0.3 + noise;
                sample.Y = -0.2 - noise;
            }
            return sample;
        }

        /// <summary>
        /// The newest sample, or in the energy modes the newest pulse not polled before.
        /// </summary>
        private string Polled(bool pulse)
        {
            Run model = Model();
            model.TriggerMode = false;
            long index = (long)(Now / model.Interval);
            if (pulse)
            {
                long number = Mode == "LPEM" ? (long)Math.Floor((index - LpemCalculationSamples) / (double)LpemCycleSamples) : index;
                if (number < 0 || number == lastPolledPulse)
                {
                    return "NA";
                }
                lastPolledPulse = number;
                index = Mode == "LPEM" ? number * LpemCycleSamples + LpemCalculationSamples : number;
            }
            Sample sample = MakeSample(model, index);
            sample.Time = 0;
            return Format(sample, model.Quad, false);
        }

        /// <summary>
        /// Takes the samples due by now, following the trigger and the passes.
        /// </summary>
        private void Advance(Run model)
        {
            double elapsed = Now - model.Started;
            if (Sensor == null && !model.Ending)
            {
                model.Ready.Enqueue(new Sample { Time = elapsed, Flags = CouldNotMeasure });
                model.State = "XFER";
                model.Ending = true;
            }
            long last = (long)Math.Floor(elapsed / model.Interval);
            for (; model.Next <= last; model.Next++)
            {
                if (model.State == "XFER")
                {
                    model.Next = last + 1;
                    break;
                }
                Sample sample = MakeSample(model, model.Next);
                if (model.State == "WAIT")
                {
                    bool crossed = !model.External && (model.Negative
                        ? model.Previous > model.TriggerLevel && sample.Value <= model.TriggerLevel
                        : model.Previous < model.TriggerLevel && sample.Value >= model.TriggerLevel);
                    model.Previous = sample.Value;
                    if (!crossed && !forceTrigger)
                    {
                        model.Held.Add(sample);
                        // A pass holds at most Capacity samples, the trigger sample among them.
                        if (model.Held.Count > Math.Min(model.PreTrigger, model.Capacity - 1))
                        {
                            model.Held.RemoveAt(0);
                        }
                        continue;
                    }
                    forceTrigger = false;
                    sample.Flags |= TriggerSample;
                    model.State = "CAPT";
                    model.Taken = (uint)model.Held.Count;
                    if (!model.Snapshot)
                    {
                        model.Held.ForEach(held => Enqueue(model, held));
                        model.Held.Clear();
                    }
                }
                model.Previous = sample.Value;
                if (model.Snapshot)
                {
                    model.Held.Add(sample);
                }
                else
                {
                    Enqueue(model, sample);
                }
                model.Taken++;
                if (model.Taken >= model.Capacity && (model.TriggerMode || !model.Continuous))
                {
                    model.Held.ForEach(held => model.Ready.Enqueue(held));
                    model.Held.Clear();
                    model.State = "XFER";
                    model.Ending |= !model.Continuous;
                }
            }
        }

        private static void Enqueue(Run model, Sample sample)
        {
            model.Ready.Enqueue(sample);
            if (model.Ready.Count > MaximumCapacity)
            {
                model.Ready.Dequeue();
                model.Missing = true;
            }
        }

        /// <summary>
        /// The answer to ACQ:DATA?: the status line and the records.
        /// </summary>
        private string Fetch()
        {
            if (run == null)
            {
                return "IDLE,0,0,0";
            }
            Run model = run;
            Advance(model);
            var lines = new List<string>();
            while (lines.Count < MaximumBatch && model.Ready.Count > 0)
            {
                Sample sample = model.Ready.Dequeue();
                if (model.Missing)
                {
                    sample.Flags |= MissingSamples;
                    model.Missing = false;
                }
                lines.Add(Format(sample, model.Quad, model.Sequence));
            }
            string state = model.State;
            long taken = state == "XFER" ? Math.Max(0, model.Capacity - model.Ready.Count) : model.Taken;
            if (state == "XFER" && model.Ready.Count == 0)
            {
                if (model.Ending)
                {
                    state = "DONE";
                    run = null;
                }
                else
                {
                    // The pass has been fetched: the meter arms again.
                    state = model.State = "WAIT";
                    model.Taken = 0;
                }
            }
            if (state == "WAIT")
            {
                taken = model.Held.Count;
            }
            UpdateAcquisitionStatus();
            lines.Insert(0, string.Join(",", state, taken, model.Capacity, lines.Count));
            return string.Join("\n", lines);
        }

        private void StopRun()
        {
            if (run == null)
            {
                return;
            }
            run.Ending = true;
            // A pass under way in the trigger modes is completed first.
            if (!run.TriggerMode || run.State == "WAIT")
            {
                run.Held.Clear();
                run.State = "XFER";
            }
            UpdateAcquisitionStatus();
        }

        private void UpdateAcquisitionStatus()
        {
            AcquisitionStatus = run == null ? 0 : 0x40000u | (run.State == "WAIT" ? 0x80000u : 0) | (run.State == "XFER" ? 0x100000u : 0);
        }

        private static string Format(Sample sample, bool quad, bool sequence)
        {
            var fields = new List<string>
            {
                ((long)Math.Round(sample.Time * 1e6)).ToString(CultureInfo.InvariantCulture),
                sample.Value.ToString("G7", CultureInfo.InvariantCulture),
                "0x" + sample.Flags.ToString("X4"),
                sample.Period.ToString(CultureInfo.InvariantCulture),
            };
            if (quad)
            {
                fields.Add(Real(sample.X));
                fields.Add(Real(sample.Y));
            }
            if (sequence)
            {
                fields.Add(sample.Sequence.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", fields);
        }

        /// <summary>
        /// Zeroing measures the ambient offset, which only an optical sensor sees.
        /// </summary>
        private void StartZeroing()
        {
            zeroingUntil = Now + ZeroingTime;
            // Nothing is measured here. The baseline is set at once: 1% of the smallest positive
            // low range for an optical sensor, zero for any other. The zeroing state lasts only
            // ZeroingTime on the clock.
            ZeroBaseline = Sensor.Type == "OPTICAL" ? 0.01 * Sensor.LowRanges.Where(range => range > 0).Min() : 0;
        }
    }
}
