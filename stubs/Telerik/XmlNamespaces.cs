// Stand-in for the Telerik chart controls, which can't be had here; it draws nothing.
// TrendPanel.xaml reaches the chart types through this XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
