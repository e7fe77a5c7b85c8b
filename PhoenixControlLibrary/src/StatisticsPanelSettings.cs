/*
 * Saves and restores the layout of a four-section statistics panel as an XML string or file. Each
 * section writes its own element under a versioned root element, and reading hands each section
 * its element back; any failure while reading resets all four sections to the built-in defaults.
 * The Settings property is the string entry point: getting it serializes, assigning blank text
 * applies the defaults, and any other text is parsed. The four section fields must be assigned
 * before any method here is used.
 */
using PhoenixLibrary;
using SharedLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Xml;

namespace PhoenixControlLibrary
{
    public class StatisticsPanelSettings
    {
        /// <summary>
        /// The constructor leaves all four sections null, so the owner must assign them.
        /// </summary>
        public StatisticsPanelSection Buffer;
        public StatisticsPanelSection Bounds;
        public StatisticsPanelSection Selection;
        public StatisticsPanelSection Analysis;

        /// <summary>
        /// Written into every document, but reading never checks it.
        /// </summary>
        public const string SerializationVersion = "V1.5.0.8";

        public static class XmlName
        {
            public const string StartElement = "StatisticsPanelSettings";
            public const string Version = "Version";
            public const string AssemblyVersion = "AssemblyVersion";

            public const string Buffer = "Buffer";
            public const string Bounds = "Bounds";
            public const string Selection = "Selection";
            public const string Analysis = "Analysis";

            /// <summary>
            /// Label names that the Buffer section shows by default.
            /// </summary>
            public const string StatCount = "StatCount";
            public const string StatMean = "StatMean";
            public const string StatMin = "StatMin";
            public const string StatMax = "StatMax";
            public const string StatStddev = "StatStddev";
        }

 


        public StatisticsPanelSettings()
        {
        }

        public string Settings
        {
            get
            {
                return WriteXmlToString();
            }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    SetDefaults();
                }
                else
                {
                    ReadXml(value);
                }
            }
        }

        public void SetDefaults()
        {
            // The expanded states are set before the try, so they still apply if a visibility step
            // below throws.
            Buffer.IsExpanded = Bounds.IsExpanded = Selection.IsExpanded = Analysis.IsExpanded = true;
            // An exception stops the remaining steps, so later sections keep their current
            // visibility; the exception is only traced, not rethrown.
            try
            {
                // Everything in Buffer is hidden first, and then only the five listed statistics
                // are shown.
                Buffer.ShowAll(false);
                Buffer.Show(XmlName.StatCount, true);
                Buffer.Show(XmlName.StatMean, true);
                Buffer.Show(XmlName.StatMin, true);
                Buffer.Show(XmlName.StatMax, true);
                Buffer.Show(XmlName.StatStddev, true);

                Bounds.ShowAll(true);
                Selection.ShowAll(true);
                Analysis.ShowAll(true);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(String.Format("StatisticsPanelSettings.SetDefaults Exception: {0}", exception.Message));
            }
        }

        public string WriteXmlToString()
        {
            using (StringWriter writer = new StringWriter())
            {
                WriteXml(writer);
                return writer.ToString();
            }
        }
        public void WriteXmlToFile(String filename)
        {
            // The string form from WriteXml(TextWriter) uses the default writer settings, so only
            // the file output is indented with tabs.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = ("\t")
            };
            // File.CreateText overwrites an existing file. The inner XmlWriter is disposed first,
            // which flushes its output into the text writer before that writer closes.
            using (TextWriter writer = File.CreateText(filename))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    WriteXml(xmlWriter);
                }
            }
        }

        public void WriteXml(TextWriter stream)
        {
            // Disposing the XmlWriter flushes it; WriteXmlToString depends on this flush before it
            // reads the StringWriter's text.
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                WriteXml(writer);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            AssemblyProperties assemblyProperties = new AssemblyProperties(this);
            writer.WriteStartElement(XmlName.StartElement);
                writer.WriteAttributeString(XmlName.Version, SerializationVersion);
                writer.WriteAttributeString(XmlName.AssemblyVersion, assemblyProperties.AssemblyVersionString);
            
                // Reading finds each section by its element name, so this writing order is not
                // needed when reading.
                Buffer.WriteXml(writer, XmlName.Buffer);
                Bounds.WriteXml(writer, XmlName.Bounds);
                Selection.WriteXml(writer, XmlName.Selection);
                Analysis.WriteXml(writer, XmlName.Analysis);
            writer.WriteEndElement();
        }
 
        public void ReadXml(String xml)
        {
            // Blank input is only asserted against here; the Settings setter already sends blank
            // values to SetDefaults instead.
            Trace.Assert(!String.IsNullOrWhiteSpace(xml), "StackPanelSettings.ReadXml passed empty string");
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    ReadXml(xmlReader);
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                // Malformed XML throws here, and the catch falls back to the defaults.
                document.Load(reader);

                XmlElement root = document.DocumentElement;

                // root[name] returns the first child element with that name, or null. A missing
                // section makes that section's ReadXml throw on the null element, which lands in
                // the catch below. For example, with no Bounds element, Buffer is read first and
                // is then reset by SetDefaults along with the other sections.
                Buffer.ReadXml(root[XmlName.Buffer]);
                Bounds.ReadXml(root[XmlName.Bounds]);
                Selection.ReadXml(root[XmlName.Selection]);
                Analysis.ReadXml(root[XmlName.Analysis]);
            }
            catch (Exception exception)
            {
                TraceXml(".ReadXml exception: {0}", exception.Message);
                TraceXml(".ReadXml Setting Defaults");
                SetDefaults();
           }
        }

        /// <summary>
        /// Calls are compiled out unless TRACE_XML is defined; the body is empty, so even enabled
        /// calls do nothing.
        /// </summary>
        [Conditional("TRACE_XML")]
        protected void TraceXml(string format, params object[] args)
        {
        }
    }
}
