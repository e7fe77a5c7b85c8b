using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using PhoenixLibrary;
using PhoenixLibrary.ViewModels;
using SharedLibrary;
using Xunit;

namespace PhoenixTests
{
    /// <summary>
    /// Units and number formats, the combos' option lists and the main view model.
    /// </summary>
    [Collection("Converters")]
    public class FormatTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this resets the static culture and
        /// resolution before each one. The "Converters" collection keeps these tests from running
        /// alongside others that share the same statics.
        /// </summary>
        public FormatTests()
        {
            // The expected strings use '.' as the decimal point, so they hold only under the
            // invariant culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Four significant digits: 1234.56 J/cm² shows as "1.235 kJ/cm²".
            ValueFormatter.Resolution = NumberResolution.Digits4;
        }

        /// <summary>
        /// The prefix is chosen after rounding. 999.96 W rounds to 1000 at four digits, which shows
        /// as "1 kW" rather than "1000 W".
        /// </summary>
        [Theory]
        [InlineData(0.0125, PhysicalUnits.Watts, false, "12.5 mW")]
        [InlineData(999.96, PhysicalUnits.Watts, false, "1 kW")]
        [InlineData(1234.56, PhysicalUnits.Joules, true, "1.235 kJ/cm²")]
        [InlineData(0, PhysicalUnits.Volts, false, "0 V")]
        public void FormatWithSuffixTakesThePrefixOfTheMagnitude(double value, PhysicalUnits units, bool perArea, string expected)
        {
            Assert.Equal(expected, value.FormatWithSuffix(new Units(units, perArea)));
        }

        [Fact]
        public void ConvertersFormatInTheirStaticUnitsAndMode()
        {
            // Units is static, so this carries over to every later MagnitudeConverter. With
            // per-area units in this mode, 0.2 shows as "200 mJ/cm²".
            MagnitudeConverter.Units = new Units(OperatingMode.LPEM, true);
            Assert.Equal("200 mJ/cm²", new MagnitudeConverter().Format(0.2));
            Assert.Equal("1.5 s", new SecondsConverter().Format(1.5));
            // A record's time is its run's elapsed seconds on the epoch of ToSeconds.
            Assert.Equal("1.5 s", ValueFormatter.FormatWithSuffix(1.5.FromSeconds(), false, true));
            // PyroMode is static and is restored in the finally block, so a failed assertion
            // cannot leave it set for later tests.
            SecondsConverter.PyroMode = true;
            try
            {
                // In pyro mode, 12.2 shows as a whole number with no unit suffix.
                Assert.Equal("12", new SecondsConverter().Format(12.2));
            }
            finally
            {
                SecondsConverter.PyroMode = false;
            }
        }

        [Fact]
        public void FixedFormatLosesWhatIsBelowSmallestNonZeroAndScaledFormatKeepsItsDigits()
        {
            double smallest = ValueFormatter.SmallestNonZero();
            Assert.NotEqual("0", ValueFormatter.FormatReal(smallest));
            // A third of the smallest non-zero value falls below fixed format and reads "0".
            Assert.Equal("0", ValueFormatter.FormatReal(smallest / 3));
            Assert.Equal("4.000E-005", ValueFormatter.FormatScientific(0.00004));
            // 0.39999 scaled by milli is 399.99, which rounds at four digits to "400.0".
            // ScaleFactorName then reports that prefix.
            Assert.Equal("400.0", ValueFormatter.FormatMinMaxScaled(0.39999));
            Assert.Equal("m", ValueFormatter.ScaleFactorName);
            Assert.Equal("25%", ValueFormatter.FormatPercentWithSuffix(0.25));
        }

        [Fact]
        public void OptionListsSelectWhatTheirCallersExpect()
        {
            // A range of 0 is listed as "Auto". It takes index 0, so each real range sits one
            // place after its index in the table.
            var ranges = new RangeOptions(new RangeTable(new[] { 0, 0.1, 1, 10 }), Units.Watts);
            Assert.Equal(new[] { "Auto", "100 mW", "1 W", "10 W" }, ranges.Select(option => option.Name));
            Assert.Equal(10, ranges.MaxRange.Value);
            // GetOption(1) looks up by value, and the range 1 sits at index 2 behind Auto.
            Assert.Same(ranges[2], ranges.GetOption(1));
            Assert.Equal(0, new RangeOptions().Default.Value);

            var wavelengths = new List<uint> { 355, 532, 1064 };
            // A wavelength of 0 is not in the list, so the first one, 355, is selected.
            Assert.Equal(355u, new WavelengthOptions(wavelengths, 0).SelectedWavelength.Value);
            var selected = new WavelengthOptions(wavelengths, 532);
            Assert.Same(selected.GetOption(532), selected.Selected);
            Assert.Equal("532 nm", selected.SelectedWavelength.Name);
            // With no wavelengths there is nothing to select, and the result is null rather than
            // an exception.
            Assert.Null(new WavelengthOptions(new List<uint>(), 0).SelectedWavelength);

            Assert.Equal(new[] { OperatingMode.Power }, OperatingModeOption.SensorOptions(new Meter()).Select(option => option.Value));
            Assert.Null(NumberResolutionOption.GetOption(0));
            Assert.Equal(AreaCorrectionDimension.Diameter, AreaCorrectionDimensionOption.GetOption(true).Value);
            Assert.Equal(DialogSelection.None, LaunchDialogOption.Options[0].Value);
        }

        [Fact]
        public void MainViewModelRaisesPropertyChangedAndKeepsItsSettings()
        {
            // The events are compared in order. Setting SensorIsQuad to the same value a second
            // time raises nothing, and SensorOrBufferIsQuad is raised once by the setter and again
            // by Update.
            var viewModel = new MainViewModel(new PhoenixMeter());
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            viewModel.SensorIsQuad = true;
            viewModel.SensorIsQuad = true;
            viewModel.Update(null);
            Assert.Equal(new[] { "SensorIsQuad", "SensorOrBufferIsQuad", "HasSensor", "IsRunning", "IsNotRunning",
                                 "HasSensorNotRunning", "SensorOrBufferIsQuad" }, raised);
            Assert.True(viewModel.SensorOrBufferIsQuad);

            viewModel.ShowCursors_IsChecked = true;
            // A view model with no meter can still take and give settings.
            var restored = new MainViewModel(null);
            restored.Settings = viewModel.Settings;
            Assert.True(restored.ShowCursors_IsChecked);
            // The malformed "maybe" leaves ShowCursors as it was. SnapToTriggers, which comes
            // after it, is not applied either.
            restored.Settings = "ShowCursors_IsChecked=maybe\nSnapToTriggers_IsChecked=True";
            Assert.True(restored.ShowCursors_IsChecked && !restored.SnapToTriggers_IsChecked);
        }
    }

    [Collection("Meter")]
    public class MeterSettingsFileTests
    {
        private readonly MeterFixture fixture;

        public MeterSettingsFileTests(MeterFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SettingsSavedFromTheMeterLoadBackIntoItAndARefusedOneIsReported()
        {
            var phoenixMeter = fixture.Open();
            Meter meter = phoenixMeter.Meter;
            PreviewBufferController preview = phoenixMeter.PreviewBufferController;
            ErrorLogger errorLogger = phoenixMeter.ErrorLogger;
            // A unique temporary name keeps runs from writing over each other's files.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".phocon");
            meter.HighSpeedChannel_IsSelected = true;
            meter.SelectedRange = 1;
            meter.TriggerLevelPercent = 25;
            meter.TriggerSlope = TriggerSlope.Negative;
            meter.Capacity = 5000;
            meter.PreTrigger = 100;
            meter.SnapshotModeEnabled = true;
            preview.Period = 0.5;
            // The vertical scale settings pass through the file as an opaque string.
            new MeterSettingsSerializer(meter, preview, errorLogger) { ScaleManagerVertical_Settings = "1;0;2;" }.Save(file);

            // The meter and the preview period are reset to other values, so every value checked
            // below has to come from the file.
            meter.SystemRestore();
            preview.Period = 1;
            var loaded = new MeterSettingsSerializer(meter, preview, errorLogger);
            loaded.Load(file);
            Assert.Equal("1;0;2;", loaded.ScaleManagerVertical_Settings);
            Assert.True(meter.HighSpeedChannel_IsSelected && meter.SnapshotModeEnabled);
            Assert.Equal((1.0, 25.0, TriggerSlope.Negative), (meter.SelectedRange, meter.TriggerLevelPercent, meter.TriggerSlope));
            Assert.Equal((5000u, 100u, 0.5), (meter.Capacity, meter.PreTrigger, preview.Period));

            // The meter refuses a range of 5. The refusal is written to the transcript, and the
            // settings after it (the trigger slope here) still load.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<SelectedRange>1<", "<SelectedRange>5<"));
            meter.SystemRestore();
            loaded.Load(file);
            Assert.Contains("SelectedRange = 5", errorLogger.TranscriptBuffer.Contents);
            Assert.Equal(TriggerSlope.Negative, meter.TriggerSlope);

            File.WriteAllText(file, "not a settings file");
            // A file that is not XML throws out of Load instead of being reported to the
            // transcript.
            Assert.Throws<XmlException>(() => loaded.Load(file));
            File.Delete(file);
            meter.Close();
        }
    }
}
