/*
 * Shows the text of a TranscriptBuffer and appends each line the buffer adds. Buffer events are
 * moved to the window's dispatcher before they touch the text box. Closing only hides the window,
 * and Shutdown is the one path to a real close, after which queued appends are ignored. The menu
 * can clear the transcript, copy it or save it to a text file, and other handlers work on the
 * command entry box. The window exposes its visibility, events and position through explicit
 * IPersistentWindow and ILocationAndSize members.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PhoenixLibrary;
using SharedLibrary;

namespace PhoenixControlLibrary
{
    /// <summary>
    /// Interaction logic for TranscriptWindow.xaml
    /// </summary>
    [API( APICategory.Debug )]
    public partial class TranscriptWindow : Window, IPersistentWindow, ILocationAndSize
    {
        /// <summary>
        /// These two static values set the extension and filter used by the Save dialog.
        /// </summary>
        public static string DefaultExtension = ".txt";
        public static string Filter = "TXT Files (*.txt)|*.txt";
        /// <summary>
        /// Set by Shutdown so that appends already queued by BeginInvoke are dropped after the
        /// window closes.
        /// </summary>
        private bool ShuttingDown;

        public TranscriptBuffer TranscriptBuffer { get; protected set; }
        public bool ShowWhenTextAdded { get; set; }

        public TranscriptWindow( TranscriptBuffer buffer )
        {
            InitializeComponent();
            TranscriptBuffer = buffer;
            // This subscription is removed only in Shutdown.
            TranscriptBuffer.TextAdded += Invoke_Buffer_TextAdded;
        }

        // Events
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            Update();
        }

        protected void Update()
        {
            // Replaces the whole text box with the buffer contents, instead of appending to it.
            Transcript.Text = TranscriptBuffer.Contents;
            Transcript.ScrollToEnd();
        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // Closing only hides the window, so the same instance and its buffer subscription stay
            // alive; Shutdown removes this handler and the subscription to allow a real close.
            Hide();
            e.Cancel = true;
        }
        #region IPersistentWindow Members

        public virtual void Shutdown()
        {
            // The flag is set before unsubscribing, because calls queued earlier with BeginInvoke
            // can still run after this point.
            ShuttingDown = true;
            TranscriptBuffer.TextAdded -= Invoke_Buffer_TextAdded;
            // Removing the handler stops Window_Closing from cancelling the Close call that
            // follows.
            Closing -= Window_Closing;
            Close();
        }

        /// <summary>
        /// These explicit members forward to the matching Window members.
        /// </summary>
        bool IPersistentWindow.IsVisible { get { return IsVisible; } }

        void IPersistentWindow.Show() { Show(); }
        void IPersistentWindow.Hide() { Hide(); }
        void IPersistentWindow.Close() { Close(); }
        event System.ComponentModel.CancelEventHandler IPersistentWindow.Closing { add { Closing += value; } remove { Closing -= value; } }
        event DependencyPropertyChangedEventHandler IPersistentWindow.IsVisibleChanged { add { IsVisibleChanged += value; } remove { IsVisibleChanged -= value; } }

        #endregion
        #region ILocationAndSize Members

        /// <summary>
        /// WindowState and RestoreBounds are read-only here, while Top and Left can also be set.
        /// </summary>
        WindowState ILocationAndSize.WindowState { get { return WindowState; } }
        Rect ILocationAndSize.RestoreBounds { get { return RestoreBounds; } }
        double ILocationAndSize.Top { get { return Top; } set { Top = value; } }
        double ILocationAndSize.Left { get { return Left; } set { Left = value; } }

        #endregion

        protected void Invoke_Buffer_TextAdded( object sender, string text )
        {
            // BeginInvoke queues the append on the window's UI thread without waiting, whatever
            // thread raised TextAdded.
            Dispatcher.BeginInvoke( new Action<object, string>( Buffer_TextAdded ), sender, text );
        }

        protected void Buffer_TextAdded( object sender, string text )
        {
            if ( ShuttingDown )
            {
                return;
            }
            // While hidden, text is still added to the box, since Loaded runs only once; with
            // ShowWhenTextAdded set, the window is shown too.
            if ( !IsVisible )
            {
                if ( ShowWhenTextAdded )
                {
                    Show();
                }
            }
            // Each event adds one line, so the text "abc" is appended as "abc\n".
            Transcript.AppendText( text );
            Transcript.AppendText( "\n" );
            // The view scrolls to the end only while the menu option is checked.
            if ( ScrollToEnd_MenuItem.IsChecked )
            {
                Transcript.ScrollToEnd();
            }
        }

        #region Private Methods

        private void Clear()
        {
            // Clears both the buffer and the text box, so a later Update also shows an empty
            // transcript.
            TranscriptBuffer.Clear();
            Transcript.Clear();
        }

        private void CopyAll()
        {
            // Copies from the buffer rather than from the text box.
            Clipboard.SetText( TranscriptBuffer.Contents );
        }

        private void Save()
        {
            // The default file name is the window title, a space and a timestamp, saved on the
            // desktop; DefaultExt adds ".txt" when the user gives no extension.
            SaveFileDialog saveFileDialog = new SaveFileDialog
                                            {
                                                Title = "Save " + Title,
                                                InitialDirectory = StandardPathnames.DesktopFolder,
                                                FileName = Title + " " + StandardPathnames.TimestampString,
                                                CheckPathExists = true,
                                                Filter = Filter,
                                                DefaultExt = DefaultExtension
                                            };
            bool? result = saveFileDialog.ShowDialog();
            // The result is nullable, and only true writes the file.
            if ( result == true )
            {
                // CreateText overwrites any existing file, and the using block closes the writer.
                using ( var streamWriter = System.IO.File.CreateText( saveFileDialog.FileName ) )
                {
                    streamWriter.Write( TranscriptBuffer.Contents );
                }
            }
        }

        #endregion

        #region Event Handlers

        private void Clear_Click( object sender, RoutedEventArgs e )
        {
            Clear();
        }

        private void CopyAll_Click( object sender, RoutedEventArgs e )
        {
            CopyAll();
        }

        private void Copy_Click( object sender, RoutedEventArgs e )
        {
            // Copy, Cut and Paste act on the command entry box, not on the transcript.
            CommandEntry.Copy();
        }

        private void Cut_Click( object sender, RoutedEventArgs e )
        {
            CommandEntry.Cut();
        }

        private void Paste_Click( object sender, RoutedEventArgs e )
        {
            CommandEntry.Paste();
        }

        private void Save_Click( object sender, RoutedEventArgs e )
        {
            Save();
        }

        private void Close_Click( object sender, RoutedEventArgs e )
        {
            // This goes through Window_Closing, so the window only hides unless Shutdown has
            // already run.
            Close();
        }

        private void TranscriptCopy_Click( object sender, RoutedEventArgs e )
        {
            Transcript.Copy();
        }

        private void Transcript_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            // Copy is enabled only while some transcript text is selected.
            TranscriptCopySelection.IsEnabled = Transcript.SelectionLength != 0;
        }

        private void CommandEntry_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            // Copy and Cut share the same rule: both are enabled only when the command entry has a
            // selection.
            CopySelection.IsEnabled = CutSelection.IsEnabled = CommandEntry.SelectionLength != 0;
        }

        // ******************************************************
        // ValidatingTextBoxWithHistory "AcceptString" handler
        // ****************************************************** 

        protected virtual void CommandEntry_AcceptText( string text )
        {
        }
        #endregion
        private void HidePollingCommands_MenuItem_Click( object sender, RoutedEventArgs e )
        {
            MenuItem menuItem = sender as MenuItem;
            if ( menuItem != null )
            {
                // Writes the menu item's checked state into the static TraceLogger.HidePolling
                // setting; a sender that is not a MenuItem is ignored.
                TraceLogger.HidePolling = menuItem.IsChecked;
            }
        }
    }
}
