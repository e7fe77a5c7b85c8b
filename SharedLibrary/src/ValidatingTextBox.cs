using System;
using System.Windows.Input;

namespace SharedLibrary
{
    /// <summary>
    /// Returns why text is not valid, or null when it is.
    /// </summary>
    public delegate string ValidateStringHandler(string text);

    public delegate void AcceptStringHandler(string text);

    public class ValidateEventArgs : EventArgs
    {
        public ValidateEventArgs(string text)
        {
            Text = text;
            IsValid = true;
        }

        public string Text { get; private set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// Why the text is not valid. A field, so that a check can fill it as an out argument.
        /// </summary>
        public string Diagnostic;
    }

    public class AcceptEventArgs : EventArgs
    {
        public AcceptEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// A text box that checks an edit before taking it. On Enter or on leaving the box, changed
    /// text is offered to Validate and ValidateString; when both pass, Accept and AcceptString
    /// follow, and otherwise the box shows why.
    /// </summary>
    public class ValidatingTextBox : TextBoxEditor
    {
        public event EventHandler<ValidateEventArgs> Validate;
        public event EventHandler<AcceptEventArgs> Accept;
        public event ValidateStringHandler ValidateString;
        public event AcceptStringHandler AcceptString;

        private readonly DiagnosticDisplay diagnostic;
        private string acceptedText = "";
        private bool committing;

        public ValidatingTextBox()
        {
            diagnostic = new DiagnosticDisplay(this);
        }

        /// <summary>
        /// Shows text as the accepted value, raising no events.
        /// </summary>
        public void SetText(string text)
        {
            acceptedText = text ?? "";
            Text = acceptedText;
            diagnostic.Clear();
        }

        /// <summary>
        /// Puts back the last accepted text; an Accept handler that refuses the change calls it.
        /// </summary>
        public void Revert()
        {
            SetText(acceptedText);
        }

        protected override void Commit()
        {
            // A handler's message box takes the focus, which must not commit the same text again.
            if (committing || Text == acceptedText)
            {
                return;
            }
            committing = true;
            try
            {
                string text = Text;
                string error = ValidateText(text);
                if (error != null)
                {
                    diagnostic.Show(error);
                    return;
                }
                diagnostic.Clear();
                OnAccept(text);
                // What the handlers left (this text, a reverted or a cleared one) is now accepted.
                acceptedText = Text;
            }
            finally
            {
                committing = false;
            }
        }

        private string ValidateText(string text)
        {
            var e = new ValidateEventArgs(text);
            Validate?.Invoke(this, e);
            if (!e.IsValid)
            {
                return e.Diagnostic ?? "not valid";
            }
            return ValidateString?.Invoke(text);
        }

        protected virtual void OnAccept(string text)
        {
            Accept?.Invoke(this, new AcceptEventArgs(text));
            AcceptString?.Invoke(text);
        }
    }

    /// <summary>
    /// A command line: accepted entries go into CommandHistory, and the Up and Down arrows
    /// recall them. Only Enter commits, so a half-typed command is never sent by leaving the box.
    /// </summary>
    public class ValidatingTextBoxWithHistory : ValidatingTextBox
    {
        // Where the arrows are in CommandHistory; at or past its end is the empty entry after
        // the newest command.
        private int position = int.MaxValue;

        protected override bool CommitsOnLostFocus { get { return false; } }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var commands = CommandHistory.Commands;
            if ((e.Key == Key.Up || e.Key == Key.Down) && commands.Count > 0)
            {
                position = Math.Min(position, commands.Count) + (e.Key == Key.Up ? -1 : 1);
                position = Math.Max(0, Math.Min(position, commands.Count));
                Text = position < commands.Count ? commands[position] : "";
                CaretIndex = Text.Length;
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnAccept(string text)
        {
            CommandHistory.Add(text);
            position = int.MaxValue;
            base.OnAccept(text);
        }
    }
}
