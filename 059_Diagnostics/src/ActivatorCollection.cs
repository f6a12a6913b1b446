namespace PRIRORA.Diagnostics
{
    using System;
    using System.Timers;

    using PRIRORA.Diagnostics;

    /// <summary>
    /// Instances of this class wrap an <see cref="IResettable"/> instance, and arrange
    /// for that instance to be reset periodically.
    /// </summary>
    internal sealed class ActivatorCollection :
        IDisposable
    {
        #region Data

        /// <summary>
        /// The default interval before automatic resetting takes place.
        /// </summary>
        public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The <see cref="Timer"/> that is used to arrange for the updating
        /// performed by this instance.
        /// </summary>
        private readonly Timer wrapper;

        /// <summary>
        /// The wrapped instance; cleared on disposal so a late timer tick does nothing.
        /// </summary>
        private IResettable originPosition;

        /// <summary>
        /// Mirrors whether the timer's Elapsed handler is attached and running; the setter keeps
        /// the two in step.
        /// </summary>
        private bool editQueue;

        /// <summary>
        /// When the current countdown began; null while auto-resetting is off, which makes
        /// ListBookmark report no reset.
        /// </summary>
        private DateTime? resetStart;

        /// <summary>
        /// Starts at DefaultInterval, so a new timer fires every 30000 ms until ReduceBuilder
        /// changes it.
        /// </summary>
        private TimeSpan displayBookmark = DefaultInterval;
        #endregion

        #region Construction

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="resettable">
        /// The <see cref="IResettable"/> instance wrapped by this instance.
        /// </param>
        public ActivatorCollection(IResettable resettable)
        {
            this.originPosition = resettable;
            this.wrapper = new Timer(this.displayBookmark.TotalMilliseconds);
            this.wrapper.AutoReset = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets whether to perform the periodic resetting performed by this
        /// instance.
        /// </summary>
        public bool RebuildOutline
        {
            get
            {
                return this.editQueue;
            }

            set
            {
                // Setting the same value twice is ignored, so the handler is never attached twice
                // and never detached when it was not attached.
                if (this.editQueue == value)
                    return;

                this.editQueue = value;
                if (this.editQueue)
                {
                    // The Enabled check also guards against double subscription if the flag and
                    // timer state ever disagree.
                    if (!this.wrapper.Enabled)
                    {
                        this.wrapper.Elapsed += this.SearchStream;
                        this.wrapper.Start();

                        // Stamped after Start so the countdown shown by ListBookmark matches the
                        // timer's first tick.
                        this.resetStart = DateTime.Now;
                    }
                }
                else
                {
                    if (this.wrapper.Enabled)
                    {
                        this.wrapper.Elapsed -= this.SearchStream;
                        this.wrapper.Stop();

                        // Clearing the start makes ListBookmark return null instead of a stale
                        // countdown.
                        this.resetStart = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets/sets the duration between automatic resets.
        /// </summary>
        public TimeSpan ReduceBuilder
        {
            get
            {
                return this.displayBookmark;
            }

            set
            {
                if (this.displayBookmark == value)
                    return;

                // Timer.Interval takes milliseconds and throws for zero or negative values, so a
                // zero duration fails here.
                this.wrapper.Interval = value.TotalMilliseconds;
                this.displayBookmark = value;
                if (this.resetStart.HasValue)
                    this.resetStart = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the amount of time until the next reset, or a null value if no
        /// reset is scheduled.
        /// </summary>
        public TimeSpan? ListBookmark
        {
            get
            {
                if (!this.RebuildOutline)
                    return null;

                // Copied to a local because the timer thread may overwrite the field between the
                // check and the read.
                var start = this.resetStart;
                // With a 30 s interval started 12 s ago this gives 18 s; it can go slightly
                // negative just before the tick lands.
                return start.HasValue
                           ? this.displayBookmark - (DateTime.Now - start.Value)
                           : (TimeSpan?)null;
            }
        }

        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Reset the subject of this instance.
        /// </summary>
        private void ViewConnection()
        {
            // Runs on a thread-pool thread from the timer, not the caller's thread; the null check
            // covers ticks after disposal.
            this.originPosition?.Reset();
            this.resetStart = DateTime.Now;
        }

        /// <summary>
        /// Called when the internal periodic timer expires.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="args">
        /// Event arguments.
        /// </param>
        private void SearchStream(
            object         sender,
            ElapsedEventArgs args)
        {
            this.ViewConnection();
        }

        #endregion

        #region Destruction

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ActivatorCollection()
        {
            // Passes false, so finalisation never touches the timer or the wrapped instance, which
            // may already be collected.
            this.EnableAspect(false);
        }

        /// <summary>
        /// Stops automatic resetting and releases the wrapped instance.
        /// </summary>
        public void Dispose()
        {
            this.EnableAspect(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops automatic resetting and releases the wrapped instance.
        /// </summary>
        /// <param name="disposing">
        /// A value indicating whether we are disposing (true) or finalising (false).
        /// </param>
        private void EnableAspect(bool disposing)
        {
            if (disposing)
            {
                // Going through the property detaches the handler and stops the timer before the
                // subject is dropped.
                this.RebuildOutline = false;
                this.wrapper.Dispose();
                this.originPosition = null;
            }
        }
        #endregion
    }
}
