using System;

namespace PhoenixLibrary
{
    public delegate void PhoenixPropertyChanged(object sender, PhoenixPropertyChangedEventArgs e);

    /// <summary>
    /// A change of one property; the handlers read only the value after it.
    /// </summary>
    public class PhoenixPropertyChangedEventArgs : EventArgs
    {
        public PhoenixPropertyChangedEventArgs(object oldValue, object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }
}
