/*
 * Calls AttachNode on a TemplateOptions object at a fixed interval, using a System.Timers.Timer.
 * It records when that last happened so the time left until the next call can be reported.
 * AutoReset attaches the Elapsed handler and starts the timer, or detaches it and stops the timer.
 * ResetTime changes the interval, and NextReset works out the remaining time from lastReset.
 * Elapsed runs on a thread-pool thread while Dispose sets managed to null, so InternalReset copies
 * it to a local before checking it.
 */
using System;
using System.Threading;
using System.Timers;

namespace PRIRORA.Diagnostics
	{
    // Wrapper around System.Timers.Timer to provide periodic auto-reset ability.
    internal sealed class MethodResolver : IDisposable
        {
        public static readonly TimeSpan DefaultResetTime = TimeSpan.FromSeconds( 30.0 );

        private TemplateOptions managed;
        private readonly System.Timers.Timer timer;
        private bool autoReset;
        private DateTime? lastReset;
        private TimeSpan resetTime = DefaultResetTime;

        public MethodResolver( TemplateOptions managed )
            {
            this.managed = managed;
            this.timer = new System.Timers.Timer( resetTime.TotalMilliseconds );
            // Timer.AutoReset makes Elapsed repeat every interval until Stop is called; it does
            // not start the timer by itself.
            this.timer.AutoReset = true;
            }

        public bool AutoReset
            {
            get
                {
                return this.autoReset;
                }
            set
                {
                // Setting the same value again returns here, so a second "on" does not attach the
                // handler twice.
                if ( this.autoReset == value )
                    {
                    return;
                    }

                this.autoReset = value;
                if ( this.autoReset == true )
                    {
                    if ( this.timer.Enabled == false )
                        {
                        this.timer.Elapsed += this.ResetTimer_Elapsed;
                        this.timer.Start();
                        // Marks the start of the first countdown, which NextReset measures from.
                        this.lastReset = DateTime.Now;
                        }
                    }
                else
                    {
                    if ( this.timer.Enabled == true )
                        {
                        this.timer.Elapsed -= this.ResetTimer_Elapsed;
                        this.timer.Stop();
                        this.lastReset = null;
                        }
                    }
                }
            }

        public TimeSpan ResetTime
            {
            get
                {
                return this.resetTime;
                }
            set
                {
                if ( this.resetTime == value )
                    {
                    return;
                    }

                this.resetTime = value;
                // Takes effect on the running timer too, which restarts its countdown, so
                // lastReset is moved to now.
                this.timer.Interval = this.resetTime.TotalMilliseconds;
                if ( this.timer.Enabled == true )
                    {
                    this.lastReset = DateTime.Now;
                    }
                }
            }

        public TimeSpan? NextReset
            {
            get
                {
                if ( this.AutoReset == false )
                    {
                    return null;
                    }

                // Copied to a local because the timer thread can overwrite lastReset between the
                // null check and its use.
                DateTime? lastResetLocal = this.lastReset;
                if ( lastResetLocal == null )
                    {
                    return null;
                    }

                // For example, with a 30 s reset time and 12 s since lastReset, this returns 18 s.
                // It can briefly go negative if read after the interval ends but before
                // InternalReset has updated lastReset.
                return this.resetTime - ( DateTime.Now - lastResetLocal.Value );
                }
            }

        private void InternalReset()
            {
            TemplateOptions managedLocal = this.managed;
            if ( managedLocal != null )
                {
                managedLocal.AttachNode();
                }

            // Set after AttachNode returns, so each countdown is measured from the end of the
            // latest reset.
            this.lastReset = DateTime.Now;
            }

        private void ResetTimer_Elapsed( object sender, ElapsedEventArgs e )
            {
            this.InternalReset();
            }

        ~MethodResolver()
            {
            // The false path touches no fields, since other managed objects may already have been
            // finalized at this point.
            this.Dispose( false );
            }

        public void Dispose()
            {
            this.Dispose( true );
            GC.SuppressFinalize( this );
            }

        private void Dispose( bool disposing )
            {
            if ( disposing == true )
                {
                // Make sure we won't attempt to reset after our demise
                this.AutoReset = false;
                // Disposed only after setting AutoReset to false has stopped the timer and removed
                // the handler.
                this.timer.Dispose();
                this.managed = null;
                }
            }
        }
	}
