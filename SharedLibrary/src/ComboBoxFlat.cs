using System.Windows;
using System.Windows.Controls;

namespace SharedLibrary
{
    public class ComboBoxFlat : ComboBox
    {
        public ComboBoxFlat()
            : base()
        {
        }

        public void Reload(object[] items, object selected=null)
        {
            // Items must be empty before ItemsSource is assigned, because WPF rejects ItemsSource
            // while Items holds entries; a previous ItemsSource is released first, as Items cannot
            // be cleared while one is in use.
            ItemsSource = null;
            Items.Clear();
            ItemsSource = items;
            if (selected!=null)
            {
                SelectedItem = selected;
            }
            else if ((items!=null) && (items.Length>0))
            {
                // With no explicit selection, the first item is picked; null or empty items leave
                // the selection untouched.
                SelectedItem = items[0];
            }
        }
    }
}
