namespace PhoenixConnection
{
    /// <summary>
    /// The panels' places in MainGrid_LayoutState, in the order its getter joins them.
    /// </summary>
    public enum PanelOrdinal : byte
    {
        Statistics = 0,
        Measurements = 1,
        Graphics = 2,
    }
}
