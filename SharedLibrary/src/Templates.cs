using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace SharedLibrary
{
    /// <summary>
    /// For looking into a control's look: its template as XAML text.
    /// </summary>
    public static class Templates
    {
        public static ControlTemplate GetTemplate(Control control)
        {
            return control.Template;
        }

        public static string ToXml(object value)
        {
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                XamlWriter.Save(value, writer);
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// For looking into a combo's parts, e.g. the text box inside an editable combo.
    /// </summary>
    public static class ComboContextMenuFixer
    {
        /// <summary>
        /// One line per visual, indented by depth: its type and, if it has one, its name.
        /// </summary>
        public static string VisualTreeAsString(DependencyObject root)
        {
            var text = new StringBuilder();
            AppendVisual(text, root, 0);
            return text.ToString();
        }

        private static void AppendVisual(StringBuilder text, DependencyObject visual, int depth)
        {
            text.Append(' ', depth * 2).Append(visual.GetType().Name);
            string name = (visual as FrameworkElement)?.Name;
            if (!string.IsNullOrEmpty(name))
            {
                text.Append(" \"").Append(name).Append('"');
            }
            text.AppendLine();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                AppendVisual(text, VisualTreeHelper.GetChild(visual, i), depth + 1);
            }
        }
    }
}
