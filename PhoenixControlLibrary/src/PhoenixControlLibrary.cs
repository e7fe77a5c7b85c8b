/*
 * Declares a parameterless export callback type and the four graphics tab indices, numbered 0 to 3
 * in order.
 */
namespace PhoenixControlLibrary
{
    public delegate void ExportBufferData();

    public enum GraphicsTabIndex
    {
        Tuning,
        Trend,
        Histogram,
        Stability
    }
}
