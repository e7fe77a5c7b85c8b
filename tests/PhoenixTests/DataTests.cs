using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PhoenixLibrary;
using SharedLibrary;
using Xunit;

namespace PhoenixTests
{
    public class DataTests : IDisposable
    {
        // A run's records are timed from its start on the epoch of ToSeconds.
        private static readonly DateTime T0 = 0.0.FromSeconds();
        private readonly string folder = Directory.CreateTempSubdirectory("data").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static DataRecordSingle Record(int ms, double value, MeasurementFlags flags = MeasurementFlags.None)
        {
            return new DataRecordSingle(T0.AddMilliseconds(ms), value, flags, 1000);
        }

        private static CaptureBuffer Buffer(params double[] values)
        {
            var buffer = new CaptureBuffer();
            for (int i = 0; i < values.Length; i++)
            {
                buffer.Add(Record(i, values[i]));
            }
            return buffer;
        }

        [Fact]
        public void TheHelpPagesThatHelpOpensShipBesideTheProgram()
        {
            string program = typeof(DataTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(attribute => attribute.Key == "Program").Value;
            Assert.True(File.Exists(Path.Combine(program, Help.HelpFileName)) && File.Exists(Path.Combine(program, Help.SnapshotTopic)));
        }

        [Fact]
        public void StatisticsOfAKnownBufferAndOfAnEmptyOne()
        {
            CaptureBuffer buffer = Buffer(2, 4, 4, 4, 5, 5, 7, 9);
            buffer.Add(Record(8, double.NaN, MeasurementFlags.OverRange | MeasurementFlags.MissingSamples));
            var statistics = new Statistics();
            statistics.Load(buffer);
            Assert.Equal(8, statistics.Count);
            Assert.Equal(5, statistics.Mean, 12);
            Assert.Equal(2, statistics.Minimum);
            Assert.Equal(9, statistics.Maximum);
            Assert.Equal(Math.Sqrt(32.0 / 7), statistics.StandardDeviation, 12);
            Assert.Equal(9, statistics.Current);
            Assert.Equal((1, 1, 1, 2), (statistics.MissingSamples, statistics.Impossible, statistics.OverRange, statistics.SevereErrors));

            statistics.Load(new CaptureBuffer());
            Assert.Equal(0, statistics.Count);
            Assert.Null(statistics.Current);
            Assert.True(double.IsNaN(statistics.Mean) && double.IsNaN(statistics.StandardDeviation));
            Assert.Equal(0, statistics.SevereErrors);
        }

        [Fact]
        public void CircularBufferKeepsTheNewestRecords()
        {
            var buffer = new CaptureBufferCircular(3);
            for (int i = 0; i < 5; i++)
            {
                buffer.Add(Record(i, i, i == 0 ? MeasurementFlags.Trigger_Or_Sample : MeasurementFlags.None));
            }
            Assert.Equal(new double[] { 2, 3, 4 }, buffer.Select(r => r.Measurement));
            Assert.Equal(0, buffer.TriggerCount);
            Assert.Equal(3, buffer[T0.AddMilliseconds(2.6)].Measurement);
        }

        // Trapezoid pulses every 100 ms: 10 ms rising from 0 W to 10 W, 20 ms at 10 W, 10 ms falling.
        [Fact]
        public void PulseAnalysisMeasuresAKnownPulseTrain()
        {
            var buffer = new CaptureBuffer();
            for (int ms = 0; ms < 300; ms++)
            {
                int phase = ms % 100;
                buffer.Add(Record(ms, phase <= 10 ? phase : phase <= 30 ? 10 : phase <= 40 ? 40 - phase : 0));
            }
            var computations = new Computations { SelectionActive = true };
            computations.PulseAnalysisOptions.PulseAnalysisEnabled = true;
            // The selection ends inside the third pulse, which is left out.
            computations.BufferBounds.Set(T0, T0.AddMilliseconds(220), 0, 10);
            computations.AttachCaptureBuffer(buffer);

            PulseProperties[] pulses = computations.PulseAnalysisResults.Pulses.ToArray();
            Assert.Equal(2, pulses.Length);
            Assert.Equal((1.0, 5.0, 9.0), (computations.PulseAnalysisOptions.LowerThreshold, computations.PulseAnalysisOptions.MiddleThreshold, computations.PulseAnalysisOptions.UpperThreshold));
            PulseProperties second = pulses[1];
            Assert.Equal(T0.AddMilliseconds(101), second.RiseStartTime);
            Assert.Equal(T0.AddMilliseconds(109), second.RiseStopTime);
            Assert.Equal(T0.AddMilliseconds(131), second.FallStartTime);
            Assert.Equal(T0.AddMilliseconds(139), second.FallStopTime);
            Assert.Equal(0.030, second.MiddleWidth, 9);
            Assert.Equal(0.299, second.Energy.Total, 9);
            Assert.Equal(10, computations.PulseAnalysisResults.Mean.PeakPower);
            Assert.Equal(2, computations.PulseAnalysisResults.FindPulse(T0.AddMilliseconds(120)).Index);
            Assert.Null(computations.PulseAnalysisResults.FindPulse(T0.AddMilliseconds(170)));
        }

        [Fact]
        public void DataLoggerWritesCsvAndTsvWithReductionAndANameCollision()
        {
            string csv = Path.Combine(folder, "log.csv");
            File.WriteAllText(csv, "kept");
            var logger = new DataLogger
            {
                Destination = csv,
                FileFormat = FileFormat.Csv,
                FileNameCollisionRemedy = DestinationCollisionRemedy.Automatically,
                ReductionType = ReductionType.Skip,
                SampleCount = 3,
                SkippedSampleAction = SkippedSampleAction.Average,
            };
            Assert.Equal(new double[] { 2, 5, 7 }, Log(logger, 1, 2, 3, 4, 5, 6, 7));
            Assert.Equal(Path.Combine(folder, "log (1).csv"), logger.Filename);
            Assert.Equal("kept", File.ReadAllText(csv));

            logger.Destination = Path.Combine(folder, "log.tsv");
            logger.FileFormat = FileFormat.Tsv;
            logger.ReductionType = ReductionType.Time;
            logger.SampleInterval = 2;
            logger.TimeScale = TimeScale.MilliSeconds;
            logger.SkippedSampleAction = SkippedSampleAction.Discard;
            Assert.Equal(new double[] { 10, 12, 14 }, Log(logger, 10, 11, 12, 13, 14));
            Assert.Contains('\t', File.ReadAllText(logger.Filename));
        }

        // The log is read back as the program imports a buffer file.
        private static double[] Log(DataLogger logger, params double[] values)
        {
            logger.Open();
            for (int i = 0; i < values.Length; i++)
            {
                logger.Log(Record(i, values[i]));
            }
            logger.Close();
            var meter = new PhoenixMeter();
            meter.Import(logger.Filename);
            return meter.CaptureBuffer.Select(r => r.Measurement).ToArray();
        }

        [Fact]
        public void ErrorLoggerKeepsTimestampedReports()
        {
            var logger = new ErrorLogger();
            string added = null;
            logger.TranscriptBuffer.TextAdded += (sender, text) => added = text;
            logger.ReportError("Error Starting Meter: {0}", "port busy");
            Assert.EndsWith("  Error Starting Meter: port busy", added);
            logger.ReportError("Power Event: {0");
            string[] lines = logger.TranscriptBuffer.Contents.TrimEnd('\n').Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("Power Event: {0 ", lines[1]);
            Assert.True(DateTime.TryParse(lines[0].Substring(0, 23), out _));
        }

        [Theory]
        [InlineData("buffer.csv", false, 5)]
        [InlineData("selection.csv", true, 3)]
        public void ExportedBufferImportsBackWithItsRecords(string name, bool selectionOnly, int count)
        {
            var meter = new PhoenixMeter();
            CaptureBuffer buffer = meter.CaptureBuffer;
            for (int i = 0; i < 5; i++)
            {
                buffer.Add(Record(i, 1e-3 * i + 1e-9, i == 2 ? MeasurementFlags.Trigger_Or_Sample : MeasurementFlags.None));
            }
            buffer.Add(new DataRecordQuad(T0.AddMilliseconds(5), 0.5, MeasurementFlags.None, 7, 0.25, -0.5));
            buffer.AddEnergyRecord(Record(9, 0.125));
            buffer.SetUnits(new Units(PhysicalUnits.Joules, true));
            buffer.Header.SetBufferBounds(new BufferBounds { First = T0.AddMilliseconds(1), Last = T0.AddMilliseconds(3), Lower = -1, Upper = 1 });
            var written = buffer.ToArray();
            string file = Path.Combine(folder, name);
            meter.Export(file, selectionOnly);
            // Times are written as the run's elapsed seconds.
            Assert.Contains(string.Join(",", "0.002", "0.002000001", "0x0080", "1000"), File.ReadAllText(file));
            Assert.Equal(selectionOnly, buffer.HasUnsavedData);

            var other = new PhoenixMeter();
            other.Import(file);
            CaptureBuffer read = other.CaptureBuffer;
            var expected = selectionOnly ? written.Skip(1).Take(count) : written;
            Assert.Equal(expected.Select(r => (r.Timestamp, r.Measurement, r.Flags, r.Period)), read.Select(r => (r.Timestamp, r.Measurement, r.Flags, r.Period)));
            Assert.Equal(selectionOnly ? 0 : 1, read.OfType<DataRecordQuad>().Count(q => q.X == 0.25 && q.Y == -0.5));
            Assert.Equal(0.125, read.EnergyRecords[0].Measurement);
            Assert.Equal((PhysicalUnits.Joules, true), (read.Units.PhysicalUnits, read.Units.AreaCorrection));
            Assert.Equal(buffer.Header.BufferBounds.Settings, read.Header.BufferBounds.Settings);
            Assert.Equal(file, read.Filename);
        }

        [Theory]
        [InlineData("Timestamp,Measurement,Flags,Period\n0,abc,0x0000,0\n")]
        [InlineData("Timestamp,Measurement,Flags,Period\n0,1\n")]
        [InlineData("1,2,3\n")]
        public void MalformedFileIsRefusedAndTheBufferKept(string text)
        {
            string file = Path.Combine(folder, "bad.csv");
            File.WriteAllText(file, text);
            var meter = new PhoenixMeter();
            meter.CaptureBuffer.Add(Record(0, 1));
            Assert.Throws<PhoenixLibrary.ImportExport.Exception>(() => meter.Import(file));
            Assert.Equal(1, meter.CaptureBuffer.Count);
        }

        [Fact]
        public void SettingsStringsRoundTripAndUnreadableOnesChangeNothing()
        {
            var options = new PulseAnalysisOptions { EnergyBaselineSettings = SettingsOptions.Custom, EnergyBaselineCustomLevel = 0.5, ShowFallTimeStop_IsChecked = false };
            options.SetPercents(new[] { 0.15, 0.5, 0.85 });
            options.AddPopularOption_Execute();
            var copy = new PulseAnalysisOptions { Settings = options.Settings };
            Assert.Equal(options.Settings, copy.Settings);
            Assert.Same(copy.PopularOptions.Last(), copy.SelectedPopularOption());
            Assert.False(copy.ShowFallTimeStop_IsChecked);

            var logger = new DataLogger { Destination = "a=b.csv", SampleCount = 4 };
            string settings = logger.Settings;
            logger.Settings = "SampleCount=x\nDestination=c.csv";
            Assert.Equal(settings, logger.Settings);
            Assert.Equal(settings, new DataLogger { Settings = settings }.Settings);
        }
    }
}
