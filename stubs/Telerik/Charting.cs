// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.

namespace Telerik.Charting
{
    /// <summary>
    /// The least and greatest values an axis spans.
    /// </summary>
    public struct ValueRange<T>
    {
        internal ValueRange(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }
        public T Maximum { get; }
    }

    /// <summary>
    /// A chart point in data terms: the horizontal axis value first, the vertical one second.
    /// </summary>
    public class DataTuple
    {
        public DataTuple(object firstValue, object secondValue)
        {
            FirstValue = firstValue;
            SecondValue = secondValue;
        }

        public object FirstValue { get; }
        public object SecondValue { get; }
    }
}
