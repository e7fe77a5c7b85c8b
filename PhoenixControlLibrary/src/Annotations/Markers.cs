namespace PhoenixControlLibrary.Annotations
{
    /// <summary>
    /// Marks the trigger, searching, energy and pre-trigger lines, so TrendPanel can remove them
    /// all by this type.
    /// </summary>
    public interface ITriggerMarker
    {
    }

    /// <summary>
    /// Marks the level and time lines drawn from a pulse analysis.
    /// </summary>
    public interface IPulseAnalysisMarker
    {
    }

    /// <summary>
    /// Marks the tracking cross-hairs and their intersection.
    /// </summary>
    public interface ITrackerCursorMarker
    {
    }
}
