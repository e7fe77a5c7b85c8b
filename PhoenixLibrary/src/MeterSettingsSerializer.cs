using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace PhoenixLibrary
{
    /// <summary>
    /// Loads and saves a .phocon settings file: the meter's settings, the preview settings and the
    /// scale managers' strings, as plain XML:
    ///   &lt;MeterSettings&gt;
    ///     &lt;Meter&gt;&lt;OperatingMode&gt;Power&lt;/OperatingMode&gt;...&lt;/Meter&gt;
    ///     &lt;PreviewBufferController&gt;&lt;Capacity&gt;1000&lt;/Capacity&gt;...&lt;/PreviewBufferController&gt;
    ///     &lt;ScaleManagerHorizontal&gt;...&lt;/ScaleManagerHorizontal&gt;...
    ///   &lt;/MeterSettings&gt;
    /// Values are written in the invariant culture. A file that cannot be read throws; a setting that
    /// the meter refuses or that cannot be read is reported to the ErrorLogger, and the others still
    /// load.
    /// </summary>
    public class MeterSettingsSerializer
    {
        private const string RootName = "MeterSettings";

        // The meter's settings in the order they are loaded: the mode and channel choose the ranges,
        // the range comes before the trigger level, and a setting comes before the switch that
        // turns it on. Snapshot mode is last, as it needs the others.
        private static readonly string[] MeterSettings =
        {
            nameof(Meter.OperatingMode), nameof(Meter.HighSpeedChannel_IsSelected), nameof(Meter.SelectedRange),
            nameof(Meter.WavelengthCorrection),
            nameof(Meter.AreaCorrectionValue), nameof(Meter.AreaCorrectionIsDiameter), nameof(Meter.AreaCorrection_Enabled),
            nameof(Meter.GainCompensationFactor), nameof(Meter.GainCompensation_Enabled),
            nameof(Meter.Speedup_Enabled), nameof(Meter.SmoothingEnabled), nameof(Meter.AnalogOutputLevel),
            nameof(Meter.DecimationRate), nameof(Meter.Decimation_Enabled),
            nameof(Meter.TriggerSource), nameof(Meter.TriggerSlope), nameof(Meter.TriggerDelay),
            nameof(Meter.TriggerLevel_LPEM), nameof(Meter.TriggerLevelPercent), nameof(Meter.WaitForTriggerEnabled),
            nameof(Meter.ContinuousMode), nameof(Meter.Capacity), nameof(Meter.PreTrigger),
            nameof(Meter.MeasurementWindow), nameof(Meter.SnapshotModeEnabled),
        };

        private static readonly string[] PreviewSettings =
        {
            nameof(PreviewBufferController.Capacity), nameof(PreviewBufferController.Period),
        };

        public MeterSettingsSerializer(Meter meter, PreviewBufferController previewBufferController, ErrorLogger errorLogger)
        {
            Meter = meter;
            PreviewBufferController = previewBufferController;
            ErrorLogger = errorLogger;
        }

        public Meter Meter { get; private set; }
        public PreviewBufferController PreviewBufferController { get; private set; }
        public ErrorLogger ErrorLogger { get; private set; }

        public string ScaleManagerHorizontal_Settings { get; set; }
        public string ScaleManagerVertical_Settings { get; set; }
        public string ScaleManagerTuning_Settings { get; set; }

        public void Load(string filename)
        {
            XElement root = XDocument.Load(filename).Root;
            if (root == null || root.Name != RootName)
            {
                throw new FormatException(string.Format("{0} is not a settings file", filename));
            }
            // The scale strings are taken first: the callers apply them even when a setting below
            // fails.
            ScaleManagerHorizontal_Settings = (string)root.Element(nameof(ScaleManagerHorizontal_Settings));
            ScaleManagerVertical_Settings = (string)root.Element(nameof(ScaleManagerVertical_Settings));
            ScaleManagerTuning_Settings = (string)root.Element(nameof(ScaleManagerTuning_Settings));
            // The meter turns to diameter only while its value is inside the diameter limits, which
            // the area limits take in: so the value is loaded as an area first, then its dimension.
            Meter.AreaCorrectionIsDiameter = false;
            LoadProperties(root.Element(nameof(Meter)), Meter, MeterSettings);
            LoadProperties(root.Element(nameof(PreviewBufferController)), PreviewBufferController, PreviewSettings);
        }

        public void Save(string filename)
        {
            new XDocument(new XElement(RootName,
                SaveProperties(nameof(Meter), Meter, MeterSettings),
                SaveProperties(nameof(PreviewBufferController), PreviewBufferController, PreviewSettings),
                new XElement(nameof(ScaleManagerHorizontal_Settings), ScaleManagerHorizontal_Settings ?? ""),
                new XElement(nameof(ScaleManagerVertical_Settings), ScaleManagerVertical_Settings ?? ""),
                new XElement(nameof(ScaleManagerTuning_Settings), ScaleManagerTuning_Settings ?? ""))).Save(filename);
        }

        private static XElement SaveProperties(string name, object owner, string[] properties)
        {
            var element = new XElement(name);
            foreach (string property in properties)
            {
                object value = owner.GetType().GetProperty(property).GetValue(owner);
                element.Add(new XElement(property, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            return element;
        }

        /// <summary>
        /// Sets each property the element holds, in the order of the list; setting the meter's sends
        /// the value to it when one is open.
        /// </summary>
        private void LoadProperties(XElement element, object owner, string[] properties)
        {
            if (element == null)
            {
                return;
            }
            foreach (string property in properties)
            {
                XElement value = element.Element(property);
                if (value == null)
                {
                    continue;
                }
                PropertyInfo info = owner.GetType().GetProperty(property);
                object parsed;
                try
                {
                    parsed = info.PropertyType.IsEnum ? Enum.Parse(info.PropertyType, value.Value)
                                                      : Convert.ChangeType(value.Value, info.PropertyType, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    ReportRefused(property, value.Value, e.Message);
                    continue;
                }
                try
                {
                    // Unwrapped, so that a meter that is gone ends the load with its own exception.
                    info.SetValue(owner, parsed, BindingFlags.DoNotWrapExceptions, null, null, null);
                }
                catch (MeterException e)
                {
                    ReportRefused(property, value.Value, e.Message);
                }
            }
        }

        private void ReportRefused(string property, string value, string message)
        {
            ErrorLogger.ReportError("Load Meter Settings: {0} = {1}: {2}", property, value, message);
        }
    }
}
