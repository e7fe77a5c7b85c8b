/*
 * Indexes LabeledValue controls by their Name so they can be shown or hidden by name or all at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SharedLibrary
{
    public class LabelValueCollection : Dictionary<string, LabeledValue>
    {
        protected LabelValueCollection()
        {
        }

        /// <summary>
        /// Only children that are LabeledValue and whose GetMenuItem() is non-null are taken; other
        /// children are skipped.
        /// </summary>
        public LabelValueCollection(Panel panel)
            : this()
        {
            foreach (Object o in panel.Children)
            {
                LabeledValue lv = o as LabeledValue;
                if ((lv!=null) && (lv.GetMenuItem()!=null))
                    Add(lv);
            }
        }

        public LabelValueCollection(IEnumerable<LabeledValue> labels)
            : this()
        {
            foreach (LabeledValue lv in labels)
            {
                Add(lv);
            }
        }

        /// <summary>
        /// Two entries with the same Name make the dictionary Add throw.
        /// </summary>
        public void Add(LabeledValue lv)
        {
            Add(lv.Name, lv);
        }

        public void Show(string name, bool isVisible=true)
        {
            // An unknown name throws KeyNotFoundException rather than being ignored.
            this[name].IsVisible = isVisible;
        }

        public void ShowAll(bool isVisible=true)
        {
            foreach (LabeledValue lv in Values)
            {
                lv.IsVisible = isVisible;
            }
        }
    }
}
