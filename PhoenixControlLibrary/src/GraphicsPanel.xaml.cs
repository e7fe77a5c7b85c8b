using System.Windows.Controls;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// The graphics views as tabs, in GraphicsTabIndex order; the main window reaches each panel
    /// by its public field.
    /// </summary>
    public partial class GraphicsPanel : UserControl
    {
        public GraphicsPanel()
        {
            InitializeComponent();
        }

        public int SelectedIndex
        {
            get { return Tabs.SelectedIndex; }
            set { Tabs.SelectedIndex = value; }
        }
    }
}
