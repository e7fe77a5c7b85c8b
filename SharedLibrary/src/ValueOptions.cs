using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SharedLibrary
{
    /// <summary>
    /// Turns a value into the text shown for it.
    /// </summary>
    public interface IValueFormatter
    {
        string Format(double value);
    }

    /// <summary>
    /// A list of choices for a combo, with the one selected.
    /// </summary>
    public interface IValueOptions : IEnumerable
    {
        object Selected { get; }
    }

    /// <summary>
    /// A value and the name a combo shows for it.
    /// </summary>
    public class ValueOption
    {
        public double Value { get; private set; }
        public string Name { get; private set; }

        public ValueOption(double value, string name)
        {
            Value = value;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The options of an editable combo: the originals, generated and replaced as a whole, and the
    /// additions the user typed, which are kept and saved.
    /// </summary>
    public class ValueOptions : List<ValueOption>, IValueOptions
    {
        private readonly List<ValueOption> originals = new List<ValueOption>();
        private readonly List<ValueOption> additions = new List<ValueOption>();

        public ValueOptions(IValueFormatter valueFormatter)
        {
            ValueFormatter = valueFormatter;
        }

        public IValueFormatter ValueFormatter { get; private set; }

        public object Selected { get; private set; }

        public IOrderedEnumerable<ValueOption> Ordered
        {
            get { return this.OrderBy(option => option.Value); }
        }

        public void ClearOriginals()
        {
            foreach (ValueOption option in originals)
            {
                Remove(option);
            }
            originals.Clear();
        }

        public void LoadOriginals(IEnumerable<ValueOption> options)
        {
            foreach (ValueOption option in options)
            {
                AddOriginal(option);
            }
        }

        public void AddOriginal(ValueOption option)
        {
            originals.Add(option);
            base.Add(option);
        }

        /// <summary>
        /// Adds a user's option, which SaveAdditions keeps.
        /// </summary>
        public new void Add(ValueOption option)
        {
            additions.Add(option);
            base.Add(option);
        }

        public ValueOption Find(double value)
        {
            return this.FirstOrDefault(option => option.Value == value);
        }

        public void SetSelected(double value)
        {
            Selected = Find(value);
        }

        /// <summary>
        /// The additions as value;name pairs joined by ";", the separator of the settings string
        /// they are written into.
        /// </summary>
        public string SaveAdditions()
        {
            return string.Join(";", additions.Select(option => option.Value + ";" + option.Name));
        }

        /// <summary>
        /// Reads the value;name pairs that SaveAdditions wrote, from args[startIndex] on. A value
        /// already in the list is not added twice.
        /// </summary>
        public void LoadAdditions(string[] args, int startIndex)
        {
            for (int i = startIndex; i + 1 < args.Length; i += 2)
            {
                double value;
                if (double.TryParse(args[i], out value) && Find(value) == null)
                {
                    Add(new ValueOption(value, args[i + 1]));
                }
            }
        }
    }
}
