using System;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Conditionally resets <see cref="FunctionProvider"/>.
    /// </summary>
    internal sealed class ContextResolver : IDisposable
    {
        /// <summary>
        /// <see cref="TimeSpan"/> representing a default dispatch reset duration of 30 seconds.
        /// </summary>
        public static readonly TimeSpan sessionPosition = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="processor">Operations processor to auto-reset (if enabled).</param>
        public ContextResolver(FunctionProvider processor)
        {
            this.processor = processor;
            // The interval is taken from the default duration of 30 seconds; the timer stays
            // stopped until auto-reset is turned on.
            this.resetTimer = new Timer(resetDuration.TotalMilliseconds) { AutoReset = true };
        }

        /// <summary>
        /// Gets whether or not auto-reset is enabled.
        /// </summary>
        public bool HideActivity
        {
            get { return this.autoResetEnabled; }

            set
            {
                // Don't do anything if the intended value was already set.
                if (this.autoResetEnabled == value) return;

                this.autoResetEnabled = value;

                if (this.autoResetEnabled)
                {
                    // Enable.
                    if (resetTimer.Enabled) return;
                    
                    // The handler is attached only on enable and detached on disable, so a
                    // repeated toggle never subscribes it twice.
                    this.resetTimer.Elapsed += this.OnTimerElapsed;
                    this.resetTimer.Start();
                    // The countdown starts now; until the first elapsed event, ShowXmlFile
                    // measures from this moment.
                    this.lastReset = DateTime.Now;
                }
                else
                {
                    // Disable.
                    if (!this.resetTimer.Enabled) return;
                    
                    this.resetTimer.Elapsed -= this.OnTimerElapsed;
                    this.resetTimer.Stop();
                    // Clearing this makes ShowXmlFile return null even if it is read before the
                    // flag check.
                    this.lastReset = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the auto-reset duration.
        /// </summary>
        public TimeSpan DetachPane
        {
            get { return this.resetDuration; }

            set
            {
                // Don't do anything if the intended value was already set.
                if (this.resetDuration == value) return;

                this.resetDuration = value;
                // Changing the interval on a running System.Timers.Timer restarts its count, so
                // lastReset is moved to now while running.
                this.resetTimer.Interval = this.resetDuration.TotalMilliseconds;
                if (this.resetTimer.Enabled) this.lastReset = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the <see cref="TimeSpan"/> until next auto-reset, or <see langword="null"/> if auto-resetting 
        /// is disabled.
        /// </summary>
        public TimeSpan? ShowXmlFile
        {
            get
            {
                if (!this.HideActivity) return null;
                
                DateTime? lastResetTime = this.lastReset;
                
                // This can go negative if the timer event is late; e.g. a 30s duration with 31s
                // elapsed gives -1s.
                return (!lastResetTime.HasValue) 
                    ? null 
                    : this.resetDuration - (DateTime.Now - lastResetTime.Value);
            }
        }

        #region Private
        private void Reset()
        {
            // This runs on a thread-pool thread from the timer. After Dispose the processor is
            // null, so a late tick does nothing.
            this.processor?.BuildServer();
            this.lastReset = DateTime.Now;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e) { this.Reset(); }

        ~ContextResolver() { this.Dispose(false); }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private void Dispose(bool disposing)
        {
            // The finalizer path does nothing, because the timer and processor are managed objects
            // that may already have been finalized.
            if (!disposing) return;

            // Turning auto-reset off first stops the timer and detaches the handler before the
            // processor reference is dropped.
            this.HideActivity = false;
            this.resetTimer.Dispose();
            this.processor = null;
        }

        private FunctionProvider processor;
        private readonly Timer resetTimer;
        private bool autoResetEnabled;
        private DateTime? lastReset;
        private TimeSpan resetDuration = sessionPosition;
        #endregion
    }
}
