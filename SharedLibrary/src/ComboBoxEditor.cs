using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SharedLibrary
{
    /// <summary>
    /// An editable combo: the user picks an option or types a new value. Typed text is offered
    /// to Validate on Enter or on leaving the combo, and Accept follows when it is valid.
    /// </summary>
    public class ComboBoxEditor : ComboBox
    {
        public event EventHandler<ValidateEventArgs> Validate;
        public event EventHandler<AcceptEventArgs> Accept;

        private readonly DiagnosticDisplay diagnostic;
        private string selectedText = "";
        private bool settingOptions;
        private bool committing;

        public ComboBoxEditor()
        {
            IsEditable = true;
            diagnostic = new DiagnosticDisplay(this);
        }

        /// <summary>
        /// Shows the options, with options.Selected selected, raising no SelectionChanged.
        /// </summary>
        public void SetOptions(ValueOptions options)
        {
            settingOptions = true;
            try
            {
                ItemsSource = options;
                SelectedItem = options.Selected;
            }
            finally
            {
                settingOptions = false;
            }
            diagnostic.Clear();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The handlers of SelectionChanged set new options, so the selection changes that
            // new options make are not reported, or each would set options again.
            if (settingOptions)
            {
                e.Handled = true;
            }
            base.OnSelectionChanged(e);
            selectedText = Text;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
            {
                Commit();
            }
        }

        private void Commit()
        {
            // The text of a chosen option was reported by SelectionChanged.
            string text = Text;
            if (committing || text == selectedText)
            {
                return;
            }
            committing = true;
            try
            {
                var validate = new ValidateEventArgs(text);
                Validate?.Invoke(this, validate);
                if (!validate.IsValid)
                {
                    diagnostic.Show(validate.Diagnostic ?? "not valid");
                    return;
                }
                diagnostic.Clear();
                Accept?.Invoke(this, new AcceptEventArgs(text));
            }
            finally
            {
                committing = false;
            }
        }

        /// <summary>
        /// Takes the keyboard focus from the combo editor that has it, which commits its edit.
        /// </summary>
        public static void ClearFocus()
        {
            // An editable combo's focus is in the text box of its template.
            var focused = Keyboard.FocusedElement as FrameworkElement;
            if (focused is ComboBoxEditor || focused?.TemplatedParent is ComboBoxEditor)
            {
                Keyboard.ClearFocus();
            }
        }
    }
}
