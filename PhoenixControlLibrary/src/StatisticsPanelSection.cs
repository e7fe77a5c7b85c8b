/*
 * Ties a WPF Expander to a collection of labeled values and stores the expander's open state and
 * each label's visibility as XML. WriteXml writes one element for the section with a child element
 * per label, and ReadXml reads that same shape back, keeping the current value for anything it
 * cannot parse. Flags are written as "1" or "0".
 */
using SharedLibrary;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Xml;

namespace PhoenixControlLibrary
{
    public class StatisticsPanelSection
    {
        public Expander Expander { get; protected set; }
        public LabelValueCollection Labels { get; protected set; }
        
        #region Expanded
        public bool IsExpanded
        {
            get { return Expander.IsExpanded; }
            set { Expander.IsExpanded = value; }
        }
        #endregion Expanded

        /// <summary>
        /// This constructor leaves Expander and Labels null; any member that uses them needs both
        /// to be set first.
        /// </summary>
        protected StatisticsPanelSection()
        {
        }

        public StatisticsPanelSection(Expander expander, LabelValueCollection labels)
        {
            Expander = expander;
            Labels = labels;
        }

        /// <summary>
        /// Wraps the panel in a new LabelValueCollection and delegates to the main constructor.
        /// </summary>
        public StatisticsPanelSection(Expander expander, Panel panel) : this(expander, new LabelValueCollection(panel))
        {
        }

        public void Show(String name, bool isVisible = true)
        {
            Labels.Show(name, isVisible);
        }

        public void ShowAll(bool isVisible = true)
        {
            Labels.ShowAll(isVisible);
        }

        static public String BoolToIntString(bool b)
        {
            return b ? "1" : "0";
        }

        /// <summary>
        /// Any nonzero integer reads as true, so "2" gives true; a null or non-integer string makes
        /// int.Parse throw, and the Read methods below catch that.
        /// </summary>
        static public bool IntStringToBool(String s)
        {
            return int.Parse(s) == 0 ? false : true;
        }

        static public class XmlName
        {
            public const string IsExpanded = "IsExpanded";
            public const string LabelCount = "LabelCount";
            public const string IsVisible = "IsVisible";
        }


        public void WriteXml(XmlWriter writer, String elementName)
        {
            AssemblyProperties assemblyProperties = new AssemblyProperties(this);
            writer.WriteStartElement(elementName);
                writer.WriteAttributeString(XmlName.IsExpanded, BoolToIntString(IsExpanded));
                // LabelCount is written out, but ReadXml never reads it back.
                writer.WriteAttributeString(XmlName.LabelCount,Labels.Count.ToString());
                foreach (LabeledValue labeledValue in Labels.Values)
                {
                    // Each label's Name becomes an element name, so the name must be a valid XML
                    // name for the writer to accept it.
                    writer.WriteStartElement(labeledValue.Name);
                        writer.WriteAttributeString(XmlName.IsVisible, BoolToIntString(labeledValue.IsVisible));
                    writer.WriteEndElement();
                }
            writer.WriteEndElement();
        }


        public void ReadXml(XmlElement element)
        {
            ReadExpanded(element);

            // Every child node is tried, including non-element nodes; those fail the attribute
            // lookup and are skipped.
            foreach (XmlNode child in element.ChildNodes)
            {
                ReadVisibility(child);
            }
        }

        public void ReadVisibility(XmlNode child)
        {
            String name = child.Name;
            try
            {
                // A missing attribute or a bad number throws, and the catch leaves the label's
                // visibility unchanged; any exception from the name lookup is handled the same
                // way.
                XmlAttribute attribute = child.Attributes[XmlName.IsVisible];
                bool isVisible = IntStringToBool(attribute.Value);
                Labels[name].IsVisible = isVisible;
            }
            catch (Exception )
            {
            }
        }

        public void ReadExpanded(XmlElement element)
        {
            try
            {
                // A missing or non-integer attribute makes the parse throw, and the catch keeps
                // the current expander state.
                IsExpanded = IntStringToBool(element.GetAttribute(XmlName.IsExpanded));
            }
            catch (Exception )
            {
            }
        }


        public override string ToString()
        {
            return String.Format("StatisticsPanelSection {0} count={1}", Expander.Name, Labels.Count );
        }

        /// <summary>
        /// Calls are compiled out unless TRACE_STATS_PANEL_SECTION is defined; the body is empty,
        /// so even enabled calls do nothing.
        /// </summary>
        [Conditional("TRACE_STATS_PANEL_SECTION")]
        protected void Trace(string format, params object[] args)
        {
        }
    }
}
