/*
 * Adds a BoundText dependency property to a Run and copies each new value into the Run's Text, so
 * a binding on BoundText drives the displayed text.
 */
using System.Windows;
using System.Windows.Documents;

namespace SharedLibrary
{
    public class BindableRun : Run
    {
        public static readonly DependencyProperty BoundTextProperty =
            DependencyProperty.Register(
            "BoundText",
            typeof(string),
            typeof(BindableRun),
            new PropertyMetadata(onBoundTextChanged));

        /// <summary>
        /// Copying runs one way only; setting Text directly leaves BoundText unchanged.
        /// </summary>
        static void onBoundTextChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Run)d;
            control.Text = (string)e.NewValue;
        }

        public string BoundText
        {
            get { return (string)GetValue(BoundTextProperty); }
            set { SetValue(BoundTextProperty, value); }
        }
    }
}
