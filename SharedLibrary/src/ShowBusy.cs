namespace SharedLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Enhancements to dependency object to allow setting a Busy cursor, and 
    /// disabling user input attributed to the objects as is customarily the desired effect.
    /// </summary>
    /// <remarks>
    /// To Show Busy and disable other controls from having input:
    /// using ( new ShowBusy(frameworkElement) )
    /// {
    /// }
    /// </remarks>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "We completely control this hierarchy")]
    public class ShowBusy : IDisposable
    {
        /// <summary>
        /// The busy cursor to show
        /// </summary>
        public Cursor BusyCursor = Cursors.Wait;
        /// <summary>
        /// The element used to disable other controls from input
        /// </summary>
        protected FrameworkElement FrameworkElement;
        /// <summary>
        /// A do nothing ShowBusy object for use with boolean enabling
        /// of busy cursor
        /// </summary>
        protected bool NotReally;
        /// <summary>
        /// Initializes a new instance of the ShowBusy class.
        /// </summary>
        /// <param name="element">The element to be disabled and on which we will hang the Busy cursor</param>
        public ShowBusy(FrameworkElement element) : this(element, false)
        {            
        }
        /// <summary>
        /// Initializes a new instance of the ShowBusy class.
        /// </summary>
        /// <param name="element">The element to be disabled and on which we will hang the Busy cursor</param>
        /// <param name="notReally">
        /// ShowBusy is used in the customary, "using ( new ShowBusy( frameworkElement ) ) {};" idiom, and therefore not particularly 
        /// amenable to restructuring with a wrapper and boolean, but in 
        /// high performance areas you may want to parameterize this functionality 
        /// as controllable from a ShowBusyEnabled configuration setting, in this situation,
        /// when you construct your wrappers with ShowBusyEnabled as false, there will be no performance impact because ShowBusy won't do a thing
        /// </param>
        /// <example>
        /// <code>
        /// public ShowBusy GetShowBusy(FrameworkElement element)
        /// {
        ///		return new ShowBusy(element, ShowBusyEnabled == false);
        /// }
        /// </code>
        /// </example>
        public ShowBusy(FrameworkElement element, bool notReally)
        {
            this.FrameworkElement = element;
            // A null element is treated as a no-op instance, so Show and Hide never dereference
            // it.
            this.NotReally = notReally || element == null;
            // Showing starts at construction, which is what makes the using idiom work: the block
            // body runs while busy and Dispose ends it.
            this.Show();
        }
        /// <summary>
        /// Called explicitly or through the Dispose interface, indicates you are done with this instance
        /// </summary>
        public virtual void Dispose()
        {
            // No-op instances never changed the cursor or the element, so there is nothing to
            // restore.
            if (this.NotReally == true)
            {
                return;
            }

            this.Hide();
        }
        /// <summary>
        /// Sets the cursor and disables the framework element
        /// </summary>
        public virtual void Show()
        {
            if (this.NotReally == true)
            {
                return;
            }

            // The override cursor applies to the whole application, not just this element, until
            // it is set back to null.
            Mouse.OverrideCursor = this.BusyCursor;
            this.FrameworkElement.IsEnabled = false;
        }
        /// <summary>
        /// Clears the cursor and reenables the framework element
        /// </summary>
        public virtual void Hide()
        {
            if (this.NotReally == true)
            {
                return;
            }

            // Clears the override outright instead of restoring a previous value, so an outer busy
            // scope loses its cursor when an inner one ends.
            Mouse.OverrideCursor = null;
            this.FrameworkElement.IsEnabled = true;
        }
    }

    /// <summary>
    /// ShowBusy that doesn't clear any states until every nested Show has been Disposed/Hidden.  
    /// ShowBusyNesting is very appropriate when behavior it surrounds may call another
    /// behavior that also uses ShowBusy.  In that situation you may indeed prefer the nested ShowBusy logic to be a no-op, so use ShowBusyNesting
    /// </summary>
    public class ShowBusyNesting : ShowBusy
    {
        /// <summary>
        /// Supports tracking, for each element, how many times Show() has been called without a corresponding Hide()
        /// </summary>
        protected static readonly Dictionary<FrameworkElement, int> NestingLevels = new Dictionary<FrameworkElement, int>();
        /// <summary>
        /// Initializes a new instance of the ShowBusyNesting class.
        /// </summary>
        /// <param name="element">The element to be disabled and running through ShowBusy</param>
        public ShowBusyNesting(FrameworkElement element) : base(element)
        {
        }
        /// <summary>
        /// Called explicitly or through the Dispose interface, indicates you are done with this instance
        /// </summary>
        public override void Dispose()
        {
            // Hide decrements the element's count, which Show raised.
            this.Hide();
        }
        /// <summary>
        /// Counts the nesting level, then sets the cursor and disables the framework element.
        /// </summary>
        public override void Show()
        {
            // Each element has its own count, so nested scopes on other elements restore their own;
            // a no-op instance counts nothing.
            if (this.NotReally == false)
            {
                NestingLevels[this.FrameworkElement] = NestingLevels.GetValueOrDefault(this.FrameworkElement) + 1;
            }
            base.Show();
        }
        /// <summary>
        /// Clears the cursor and reenables the framework element but only when the outermost nesting level is left.  In other words, ShowBusy can be nested and this accommodates without a problem.
        /// </summary>
        public override void Hide()
        {
            if (this.NotReally == true)
            {
                return;
            }

            // Only the exit that brings the element's count back to zero or below restores the
            // cursor and element; for example, after two Shows the first Hide leaves the count at 1
            // and the state unchanged.
            int level = NestingLevels.GetValueOrDefault(this.FrameworkElement) - 1;
            if (level <= 0)
            {
                NestingLevels.Remove(this.FrameworkElement);
                base.Hide();
            }
            else
            {
                NestingLevels[this.FrameworkElement] = level;
            }
        }
    }
    /// <summary>
    /// Enhanced ShowBusy class that waits until the UI is Idle to remove all logic when disposed/hidden
    /// </summary>
    public class ShowBusyUntilIdle : ShowBusy, IDisposable
    {
        /// <summary>
        /// For simple performance measuring
        /// </summary>
        protected DispatcherTimer DispatcherTimer;
        /// <summary>
        /// For simple performance measuring
        /// </summary>
        protected double PreviousTotal;
        /// <summary>
        /// For simple performance measurng
        /// </summary>
        protected TimeSpan Interval = TimeSpan.FromTicks(2000000);
        /// <summary>
        /// For simple performance measuring
        /// </summary>
        protected TimeSpan MaxDuration = TimeSpan.FromSeconds(10);
        /// <summary>
        /// For simple performance measuring
        /// </summary>
        protected TimeSpan Elapsed = TimeSpan.Zero;

        /// <summary>
        /// Initializes a new instance of the ShowBusyUntilIdle class.
        /// </summary>
        /// <param name="element">The element to be disabled and on which we will hang the Busy cursor</param>
        /// <param name="notReally">
        /// ShowBusy is used in the customary, "using ( new ShowBusy( frameworkElement ) ) {};" idiom, and therefore not particularly 
        /// amenable to restructuring with a wrapper and boolean, but in 
        /// high performance areas you may want to parameterize this functionality 
        /// as controllable from a ShowBusyEnabled configuration setting, in this situation,
        /// when you construct your wrappers with ShowBusyEnabled as false, there will be no performance impact because ShowBusy won't do a thing
        /// </param>
        /// <example>
        /// <code>
        /// public ShowBusy GetShowBusy(FrameworkElement element)
        /// {
        ///		return new ShowBusy(element, ShowBusyEnabled == false);
        /// }
        /// </code>
        /// </example>
        public ShowBusyUntilIdle(FrameworkElement element, bool notReally) : base(element, notReally)
        {
        }
        /// <summary>
        /// Initializes a new instance of the ShowBusyUntilIdle class.
        /// </summary>
        /// <param name="element">The element that becomes busy</param>
        public ShowBusyUntilIdle(FrameworkElement element) : base(element, false)
        {
        }
        /// <summary>
        /// Called explicitly or through the Dispose interface, indicates you are done with this instance
        /// </summary>
        public override void Dispose()
        {
            // Dispose does not hide at once; it starts the idle timer, and Stop later hides when
            // activity settles or the time limit is reached.
            if (this.NotReally == true)
            {
                return;
            }

            StopWhenIdle();
        }
        /// <summary>
        /// Stops showing busy immediately
        /// </summary>
        public void Stop()
        {
            if (this.NotReally == true)
            {
                return;
            }

            // The timer exists only once Dispose has started it.
            this.DispatcherTimer?.Stop();
            this.Hide();
        }
        /// <summary>
        /// Stops showing busy after the UI dispatcher is idle
        /// </summary>
        public void BlockUntilIdle()
        {
            if (this.NotReally == true)
            {
                return;
            }

            this.Dispose();

            // Runs the dispatcher until the timer has stopped itself, so queued work and the timer
            // ticks can still run while the caller waits.
            var frame = new DispatcherFrame();
            this.DispatcherTimer.Tick += (sender, e) => frame.Continue = this.DispatcherTimer.IsEnabled;
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// When the UI dispatcher is idle call Hide after the idle timeout is up to stop showing so
        /// that all work queued during the ui dispatcher activity is quiet.
        /// </summary>
        protected void StopWhenIdle()
        {
            if (this.NotReally == true)
            {
                return;
            }

            // Takes a baseline of processor time, so the first tick measures only the activity
            // since disposal.
            this.PreviousTotal = this.GetTotal();
            // SystemIdle priority means ticks run only once the dispatcher has nothing more urgent
            // queued, and the interval is 2,000,000 ticks, which is 0.2 seconds.
            this.DispatcherTimer = new DispatcherTimer(this.Interval, DispatcherPriority.SystemIdle, DispatcherTimer_Tick, this.FrameworkElement.Dispatcher);
            this.DispatcherTimer.Start();
        }
        /// <summary>
        /// React to the SystemIdle event
        /// </summary>
        /// <param name="sender">automatic.</param>
        /// <param name="e">automatic.</param>
        protected void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Elapsed counts intervals rather than wall time, so with a 10 second limit Stop is
            // forced on the 50th tick, however late the ticks arrive.
            this.Elapsed += this.Interval;
            if (this.Elapsed >= this.MaxDuration)
            {
                this.Stop();
                return;
            }

            var newTotal = this.GetTotal();
            // This is the processor seconds used by the whole process in the last interval, not
            // just the UI thread.
            var processorTimeSpentInLastInterval = newTotal - this.PreviousTotal;
            this.PreviousTotal = newTotal;

            // Less than 1 ms of processor time in one interval is taken as idle, so busy is shown
            // until the first quiet interval.
            if (processorTimeSpentInLastInterval < 0.001)
            {
                this.Stop();
            }
        }
        /// <summary>
        /// Extract an amount of CPU time from Process from which we can calc our own performance
        /// measurements
        /// </summary>
        /// <returns>The CPU time</returns>
        protected double GetTotal()
        {
            // CPU Time
            using (var process = Process.GetCurrentProcess())
            {
                return process.TotalProcessorTime.TotalSeconds;
            }
        }
        /// <summary>
        /// Note that ShowBusy is a very low level class, so it cannot safely 
        /// trace through normal logging paths, therefore it is switched on and off
        /// with the TRACE_SHOW_BUSY conditional compilation symbol.
        /// </summary>
        /// <param name="format">What to write</param>
        /// <param name="args">Replacement variables</param>
        [Conditional("TRACE_SHOW_BUSY")]
        protected void Trace(string format, params object[] args)
        {
        }
    }
}
