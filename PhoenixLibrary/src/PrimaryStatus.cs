using System;

namespace PhoenixLibrary
{
    /// <summary>
    /// What the status bar and measurement panel show. The main window and the measurement panel
    /// name the same four states differently, so each has both names.
    /// </summary>
    public enum PrimaryStatus
    {
        Waiting,
        Searching,
        Inspecting,
        Running,
        Meter = Waiting,
        Sensor = Searching,
        Inspect = Inspecting,
        Operate = Running,
    }
}
