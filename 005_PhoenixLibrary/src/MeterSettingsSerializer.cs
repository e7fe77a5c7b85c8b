using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// Loads and saves a .phocon settings file: the meter's settings, the preview settings and the
    /// scale managers' strings.
    /// </summary>
    public class MeterSettingsSerializer
    {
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
            throw new NotImplementedException();
        }

        public void Save(string filename)
        {
            throw new NotImplementedException();
        }
    }
}
