using System.Windows;
using System.Windows.Controls;

namespace SharedLibrary
{
    /// <summary>
    /// A label and its value on one line, as the statistics panel shows them. Its menu item lets
    /// the user show or hide it.
    /// </summary>
    public class LabeledValue : DockPanel
    {
        private readonly TextBlock label = new TextBlock { Margin = new Thickness(0, 0, 6, 0) };
        private readonly TextBlock value = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        private MenuItem menuItem;

        public LabeledValue()
        {
            SetDock(label, Dock.Left);
            Children.Add(label);
            Children.Add(value);
        }

        public string Label
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public string Value
        {
            get { return value.Text; }
            set { this.value.Text = value; }
        }

        /// <summary>
        /// Settable, unlike UIElement.IsVisible: a hidden value takes no room.
        /// </summary>
        public new bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set
            {
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (menuItem != null)
                {
                    menuItem.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// A checkable item that shows or hides this value.
        /// </summary>
        public MenuItem GetMenuItem()
        {
            if (menuItem == null)
            {
                menuItem = new MenuItem { Header = Label, IsCheckable = true, IsChecked = IsVisible };
                menuItem.Click += (sender, e) => IsVisible = menuItem.IsChecked;
            }
            return menuItem;
        }
    }
}
