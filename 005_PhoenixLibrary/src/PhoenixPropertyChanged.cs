using System;

namespace PhoenixLibrary
{
    public delegate void PhoenixPropertyChanged(object sender, PhoenixPropertyChangedEventArgs e);

    /// <summary>
    /// A change of one property, with the value before and after it.
    /// </summary>
    public class PhoenixPropertyChangedEventArgs : EventArgs
    {
        public PhoenixPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
