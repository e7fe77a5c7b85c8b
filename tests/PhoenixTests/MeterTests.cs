using System;
using System.Globalization;
using System.IO;
using System.Linq;
using PhoenixLibrary;
using SharedLibrary;
using Xunit;

namespace PhoenixTests
{
    /// <summary>
    /// The meter on a serial line: the library against the meter stand-in.
    /// </summary>
    [Collection("Meter")]
    public class MeterTests
    {
        private readonly MeterFixture fixture;

        public MeterTests(MeterFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void OpenReadsIdentityAndSensorAndCloseEndsIt()
        {
            var phoenixMeter = fixture.Open();
            Assert.True(phoenixMeter.IsOpen);
            Assert.Equal("PX-2", phoenixMeter.Meter.SystemType);
            Assert.Equal(SensorType.PmPro, phoenixMeter.SelectedSensorType);
            Assert.Equal("StandIn-FastThermal10", phoenixMeter.SelectedSensor.ModelName);
            Assert.True(phoenixMeter.Meter.HasSensor && phoenixMeter.Meter.IsDualSpeed);
            Assert.False(phoenixMeter.Meter.ObsoleteHardwareOrFirmware());

            phoenixMeter.Close();
            Assert.False(phoenixMeter.IsOpen);
            Assert.False(phoenixMeter.Meter.HasSensor);
        }

        [Fact]
        public void CloseReportsTheDisconnectionOnceForEachOpening()
        {
            var phoenixMeter = fixture.Open();
            int disconnections = 0;
            // As the program's handler does, the meter is closed again on the report.
            phoenixMeter.MeterStatusChanged += (sender, status) =>
            {
                if (status == MeterStatus.Disconnected)
                {
                    disconnections++;
                    // Closing again from inside the report must not raise a second report.
                    phoenixMeter.Close();
                }
            };
            phoenixMeter.Close();
            // A second Close on a closed meter reports nothing.
            phoenixMeter.Close();
            Assert.Equal(1, disconnections);

            // Each reopening arms one more disconnection report.
            phoenixMeter.Open(new Channel_SerialPort(fixture.PortName));
            phoenixMeter.Close();
            Assert.Equal(2, disconnections);
        }

        [Fact]
        public void SettingsReachTheMeterAndAreReadAtTheNextOpen()
        {
            var phoenixMeter = fixture.Open();
            var meter = phoenixMeter.Meter;
            meter.SelectedRange = 1;
            meter.WavelengthCorrection = 532;
            meter.TriggerLevel = 0.5;
            meter.AreaCorrection_Enabled = true;
            meter.AreaCorrectionValue = 2;
            meter.AreaCorrectionIsDiameter = true;
            // The meter keeps the level as a percent of the range.
            Assert.Equal(50, meter.TriggerLevelPercent, 6);
            phoenixMeter.Close();

            // Without factory settings the meter keeps what was sent, so these values are read
            // back from the meter.
            meter = fixture.Open(factorySettings: false).Meter;
            Assert.Equal(1, meter.SelectedRange);
            Assert.Equal(532u, meter.WavelengthCorrection);
            Assert.Equal(0.5, meter.TriggerLevel, 6);
            Assert.True(meter.AreaCorrection_Enabled && meter.AreaCorrectionIsDiameter);
            Assert.Equal(2, meter.AreaCorrectionValue);
            meter.Close();
        }

        [Fact]
        public void ASettingsFileBringsBackTheAreaCorrectionAsDiameterOrArea()
        {
            var phoenixMeter = fixture.Open();
            var meter = phoenixMeter.Meter;
            var serializer = new MeterSettingsSerializer(meter, phoenixMeter.PreviewBufferController, phoenixMeter.ErrorLogger);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".phocon");
            Action<bool, double> setArea = (diameter, value) =>
            {
                // Area mode is set first so the value is checked against the area limits. Only
                // then is the mode switched, which can be refused if the value doesn't fit.
                meter.AreaCorrectionIsDiameter = false;
                meter.AreaCorrectionValue = value;
                meter.AreaCorrectionIsDiameter = diameter;
            };
            // 60 is outside the diameter limits, so the meter refuses diameter mode while it holds it.
            foreach (bool diameter in new[] { true, false })
            {
                setArea(diameter, diameter ? 6 : 60);
                serializer.Save(file);
                // Setting the opposite mode and value means the load must change both.
                setArea(!diameter, diameter ? 60 : 6);
                serializer.Load(file);
                Assert.Equal((diameter, diameter ? 6.0 : 60.0), (meter.AreaCorrectionIsDiameter, meter.AreaCorrectionValue));
            }
            // An empty transcript shows the load applied mode and value in an order the meter
            // accepts.
            Assert.Equal("", phoenixMeter.ErrorLogger.TranscriptBuffer.Contents);
            File.Delete(file);
            meter.Close();
        }

        [Fact]
        public void ASettingThatEndsSnapshotModeShowsItEnded()
        {
            var meter = fixture.Open().Meter;
            // The stand-in's high-speed channel has no auto range, so no range change ends it.
            var changes = new Action[]
            {
                () => meter.OperatingMode = OperatingMode.Energy,
                () => meter.HighSpeedChannel_IsSelected = false,
                () => meter.Capacity = meter.SnapshotMaxCapacity + 1,
            };
            foreach (Action change in changes)
            {
                // Each round starts from a state where snapshot mode can be turned on.
                meter.OperatingMode = OperatingMode.Power;
                meter.HighSpeedChannel_IsSelected = true;
                meter.SelectedRange = 1;
                meter.Capacity = 500;
                meter.SnapshotModeEnabled = true;
                change();
                Assert.False(meter.SnapshotModeEnabled);
            }
            meter.Close();
        }

        [Fact]
        public void AnOutOfRangeTriggerLevelIsRefusedWithItsMessage()
        {
            var meter = fixture.Open().Meter;
            meter.SelectedRange = 1;
            double level = meter.TriggerLevel;

            Assert.Contains("between", meter.TriggerLevel_Validate("99"));
            Assert.Null(meter.TriggerLevel_Validate("0.5"));
            var refusal = Assert.Throws<MeterException>(() => meter.TriggerLevel = 99);
            Assert.Contains("between", refusal.Message);
            // A refused level leaves the earlier level in place.
            Assert.Equal(level, meter.TriggerLevel);
            meter.Close();
        }

        [Fact]
        public void WavelengthsAreAddedAndRemoved()
        {
            var meter = fixture.Open().Meter;
            var table = meter.WavelengthsTable;
            table.Add(808);
            Assert.True(table.Contains(808) && table.IsAdded(808));
            Assert.Contains(808u, table.Ordered);
            // Adding a wavelength that is already in the table is refused.
            Assert.Throws<MeterException>(() => table.Add(808));

            table.Remove(808);
            Assert.False(table.Contains(808));
            // A calibrated wavelength cannot be removed.
            Assert.Throws<MeterException>(() => table.Remove(1064));
            meter.Close();
        }

        [Fact]
        public void SendCommandWritesTheExchangeToTheTranscriptAndNotesTheChange()
        {
            var meter = fixture.Open().Meter;
            // Pending changes are cleared so that only the command's own change is seen below.
            meter.GetAndClearPendingChanges();
            // The transcript buffer is static. The finally block sets it back to null so later
            // tests don't log into it.
            TraceLogger.TranscriptBuffer = new TranscriptBuffer();
            try
            {
                meter.SendCommand("CONF:WAV 355");
                // An unknown command gets an error answer in the transcript, not an exception.
                meter.SendCommand("BOGUS");
                string transcript = TraceLogger.TranscriptBuffer.Contents;
                Assert.Contains("> CONF:WAV 355\n< OK", transcript);
                Assert.Contains("> BOGUS\n< ERR 100", transcript);
            }
            finally
            {
                TraceLogger.TranscriptBuffer = null;
            }
            Assert.Equal(355u, meter.WavelengthCorrection);
            // A raw command that changes a setting is noted like any other setting change.
            Assert.True((meter.GetAndClearPendingChanges() & PropertyChangedType.OperationSettingsChanged) != 0);
            meter.Close();
        }

        [Fact]
        public void ASettingMadeWithNoMeterOpenIsSentAtOpen()
        {
            var phoenixMeter = fixture.Open();
            phoenixMeter.Close();
            // The meter is closed, so the setting is held and sent at the next open.
            phoenixMeter.Meter.UploadSequenceIDs = true;

            phoenixMeter.Open(new Channel_SerialPort(fixture.PortName));
            Assert.True(phoenixMeter.Meter.UploadSequenceIDs);
            phoenixMeter.Close();
        }

        [Fact]
        public void OpeningAPortWhereNoMeterAnswersSaysSoAndLeavesTheMeterClosed()
        {
            var phoenixMeter = new PhoenixMeter();
            var refusal = Assert.Throws<IOException>(() => phoenixMeter.Open(new Channel_SerialPort(fixture.SilentPortName)));
            Assert.Equal(string.Format("No meter answered on {0}.", fixture.SilentPortName), refusal.Message);
            Assert.False(phoenixMeter.IsOpen);
        }
    }

    /// <summary>
    /// The rules that typed text, answers and ports go through.
    /// </summary>
    public class MeterRulesTests
    {
        [Fact]
        public void TypedTextIsReadInTheUsersCultureAndCheckedWithAMessage()
        {
            var culture = CultureInfo.CurrentCulture;
            // CurrentCulture applies to this thread only and is restored in the finally block.
            // Under de-DE, "1,5" reads as 1.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                uint whole;
                double real;
                Assert.Equal(1.5, FromUser.Real("1,5"));
                Assert.Throws<FormatException>(() => FromUser.Real("x"));
                // Surrounding spaces are allowed. A negative number does not parse as unsigned.
                Assert.True(FromUser.UInt32(" 7 ", out whole) && whole == 7);
                Assert.False(FromUser.UInt32("-1", out whole));
                // The validators return null when the text passes and a message when it does not.
                // "GZ" refuses zero.
                Assert.Null(Validate.UInt_GZ("5", out whole));
                Assert.NotNull(Validate.UInt_GZ("0", out whole));
                Assert.NotNull(Validate.UInt_GZ("five", out whole));
                // The limit is inclusive, so 1000 passes and 1001 does not.
                Assert.Null(Validate.UInt32("1000", 1000));
                Assert.NotNull(Validate.UInt32("1001", 1000));
                Assert.NotNull(Validate.Real_GZ("0", out real));
                Assert.Equal("1064", Validate.StripSuffix("1064 nm"));
                Assert.NotNull(Meter.GainCompensationFactor_Validate("0"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(" NA ", true)]
        [InlineData("12", false)]
        [InlineData(null, false)]
        public void ScpiKnowsTheNotAvailableAnswer(string answer, bool isNA)
        {
            // The answer is matched after trimming spaces, and null is not NA.
            Assert.Equal(isNA, SCPI.IsNA(answer));
        }

        [Fact]
        public void PortManagerPicksTheLastUsbPortOtherThanTheOneThatFailed()
        {
            var ports = new[]
            {
                new ComPortInfo("COM1", null, null),
                new ComPortInfo("COM10", @"USB\VID_0403&PID_6001\A1", null),
                new ComPortInfo("COM3", @"USB\VID_0403&PID_6001\B2", null),
            };
            var portManager = new PortManager(() => ports);
            // COM10 is picked over COM3 even though it comes first in the list. COM1, which has no
            // hardware id, never qualifies.
            Assert.Equal("COM10", portManager.FindQualifiedCandidateName(null));
            Assert.Equal("COM3", portManager.FindQualifiedCandidateName("COM10"));
            // If no port has a hardware id, there is no candidate.
            Assert.Null(new PortManager(() => ports.Take(1)).FindQualifiedCandidateName(null));
            // An interface path with '#' in place of '\' and a trailing braced GUID matches the
            // same hardware id.
            Assert.True(ports[1].SameHardwareId(@"\\?\USB#VID_0403&PID_6001#A1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}"));
        }
    }
}
