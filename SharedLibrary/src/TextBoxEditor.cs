using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SharedLibrary
{
    /// <summary>
    /// A text box whose edit takes effect when the user presses Enter or leaves the box.
    /// </summary>
    public abstract class TextBoxEditor : TextBox
    {
        /// <summary>
        /// Whether leaving the box commits the edit as Enter does.
        /// </summary>
        protected virtual bool CommitsOnLostFocus { get { return true; } }

        protected abstract void Commit();

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (CommitsOnLostFocus)
            {
                Commit();
            }
        }

        /// <summary>
        /// Takes the keyboard focus from the editor that has it, which commits its edit.
        /// </summary>
        public static void ClearFocus()
        {
            if (Keyboard.FocusedElement is TextBoxEditor)
            {
                Keyboard.ClearFocus();
            }
        }
    }

    /// <summary>
    /// Shows why an editor's text was refused: a red border, and the reason as its tooltip,
    /// until Clear puts back the border and tooltip the editor had.
    /// </summary>
    internal class DiagnosticDisplay
    {
        private readonly Control control;
        private object toolTip;
        private object borderBrush;
        private bool showing;

        public DiagnosticDisplay(Control control)
        {
            this.control = control;
        }

        public void Show(string diagnostic)
        {
            if (!showing)
            {
                toolTip = control.ReadLocalValue(FrameworkElement.ToolTipProperty);
                borderBrush = control.ReadLocalValue(Control.BorderBrushProperty);
                showing = true;
            }
            control.ToolTip = diagnostic;
            control.BorderBrush = Brushes.Red;
        }

        public void Clear()
        {
            if (showing)
            {
                Restore(FrameworkElement.ToolTipProperty, toolTip);
                Restore(Control.BorderBrushProperty, borderBrush);
                showing = false;
            }
        }

        private void Restore(DependencyProperty property, object localValue)
        {
            if (localValue == DependencyProperty.UnsetValue)
            {
                control.ClearValue(property);
            }
            else
            {
                control.SetValue(property, localValue);
            }
        }
    }
}
