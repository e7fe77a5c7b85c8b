// Stands in for the meter: the sensors it can have attached, each with its channels, modes,
// features, ranges, calibrated wavelengths and aperture.
using System;
using System.Linq;

namespace MeterStandIn
{
    public class SensorModel
    {
        public string Type;
        public string Model;
        public string Serial;
        public string Qualifier;
        public string[] Channels;
        public string[] Modes;
        public string[] Features;
        // Full-scale ranges of each channel; 0 is auto range.
        public double[] LowRanges;
        public double[] HighRanges;
        public uint[] Wavelengths;
        public uint DefaultWavelength;
        public uint MinWavelength;
        public uint MaxWavelength;
        // Aperture diameters, in mm, that area correction accepts.
        public double MinDiameter;
        public double MaxDiameter;

        public static readonly SensorModel[] All =
        {
            new SensorModel
            {
                Type = "THERMO", Model = "StandIn-Thermal30", Serial = "T0411", Qualifier = "thermal, 30 W, 19 mm",
                Channels = new[] { "LOW" }, Modes = new[] { "POW", "LPEM" },
                Features = new[] { "TEMP", "SPEEDUP", "SMOOTH", "AOUT" },
                LowRanges = new[] { 0, 0.3, 3, 30 }, HighRanges = new double[0],
                Wavelengths = new uint[] { 532, 1064, 10600 }, DefaultWavelength = 1064, MinWavelength = 190, MaxWavelength = 11000,
                MinDiameter = 0.5, MaxDiameter = 19,
            },
            new SensorModel
            {
                Type = "PMPRO", Model = "StandIn-FastThermal10", Serial = "F2207", Qualifier = "fast thermal, 10 W, 10 mm",
                Channels = new[] { "LOW", "HIGH" }, Modes = new[] { "POW", "ENER", "LPEM", "VOLT" },
                Features = new[] { "TEMP", "SPEEDUP", "SMOOTH", "AOUT", "FASTENERGY" },
                LowRanges = new[] { 0, 0.1, 1, 10 }, HighRanges = new[] { 0.1, 1, 10 },
                Wavelengths = new uint[] { 355, 532, 1064 }, DefaultWavelength = 1064, MinWavelength = 190, MaxWavelength = 2100,
                MinDiameter = 0.5, MaxDiameter = 10,
            },
            new SensorModel
            {
                Type = "PYRO", Model = "StandIn-Pyro25", Serial = "P0093", Qualifier = "pyroelectric, 25 mm",
                Channels = new[] { "HIGH" }, Modes = new[] { "ENER" }, Features = new[] { "AOUT" },
                LowRanges = new double[0], HighRanges = new[] { 0.0002, 0.002, 0.02, 0.2 },
                Wavelengths = new uint[] { 266, 532, 1064 }, DefaultWavelength = 1064, MinWavelength = 190, MaxWavelength = 12000,
                MinDiameter = 1, MaxDiameter = 25,
            },
            new SensorModel
            {
                Type = "OPTICAL", Model = "StandIn-Photodiode2", Serial = "O1530", Qualifier = "silicon photodiode",
                Channels = new[] { "LOW", "HIGH" }, Modes = new[] { "POW" }, Features = new[] { "TEMP", "AOUT" },
                LowRanges = new[] { 0, 2e-6, 2e-5, 2e-4, 2e-3, 2e-2 }, HighRanges = new[] { 2e-6, 2e-5, 2e-4, 2e-3, 2e-2 },
                Wavelengths = new uint[] { 633, 850, 1064 }, DefaultWavelength = 633, MinWavelength = 400, MaxWavelength = 1100,
                MinDiameter = 0.5, MaxDiameter = 8,
            },
            new SensorModel
            {
                Type = "QUAD", Model = "StandIn-Quad10", Serial = "Q0310", Qualifier = "thermal quadrant, 10 mm",
                Channels = new[] { "LOW" }, Modes = new[] { "POW" }, Features = new[] { "TEMP" },
                LowRanges = new double[] { 0, 1, 10 }, HighRanges = new double[0],
                Wavelengths = new uint[] { 1064, 10600 }, DefaultWavelength = 1064, MinWavelength = 190, MaxWavelength = 11000,
                MinDiameter = 0.5, MaxDiameter = 10,
            },
        };

        /// <summary>
        /// Null for NONE; an unknown type is refused.
        /// </summary>
        public static SensorModel Find(string type)
        {
            if (string.Equals(type, "NONE", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var model = All.FirstOrDefault(sensor => string.Equals(sensor.Type, type, StringComparison.OrdinalIgnoreCase));
            if (model == null)
            {
                throw new Refusal(201, "No sensor of type " + type);
            }
            return model;
        }
    }
}
