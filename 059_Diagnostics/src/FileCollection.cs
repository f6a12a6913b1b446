/*
 * Runs a repeating System.Timers.Timer that, while AutoReset is on, calls AddProcess on the held
 * DriveStack at each interval and records when that happened, so TimeUntilNextAutoReset can report
 * the time left. Turning AutoReset on subscribes and starts the timer; turning it off unsubscribes
 * and stops it. AutoResetDuration changes the interval. Dispose turns auto-reset off, disposes the
 * timer and drops the profiler reference, after which a late elapsed callback skips AddProcess.
 */
using System;
using System.Timers;


namespace PRIRORA.Diagnostics
{
    sealed class FileCollection : IDisposable
    {
        public static readonly TimeSpan DefaultAutoResetDuration = TimeSpan.FromSeconds( 30 );


        DriveStack        m_profiler;
        readonly Timer    m_autoResetTimer;
        TimeSpan          m_autoResetDuration = DefaultAutoResetDuration;
        bool              m_autoReset;
        /// <summary>
        /// Null while the timer is stopped; it is set at start, after each reset and when the
        /// interval changes on a running timer.
        /// </summary>
        DateTime?         m_lastAutoResetTime;


        public FileCollection( DriveStack profiler )
        {
            m_profiler       = profiler;
            // The timer starts disabled; its AutoReset is the timer's own repeat setting, separate
            // from this class's AutoReset property.
            m_autoResetTimer = new Timer( m_autoResetDuration.TotalMilliseconds )  { AutoReset = true };
        }
        public bool AutoReset
        {
            get { return m_autoReset; }
            set
            {
                if( m_autoReset == value )
                    return;

                m_autoReset = value;
                if( m_autoReset )
                {
                    // Checking Enabled keeps Elapsed from being subscribed a second time.
                    if( !m_autoResetTimer.Enabled )
                    {
                        m_autoResetTimer.Elapsed += AutoResetTimer_Elapsed;
                        m_autoResetTimer.Start();
                        m_lastAutoResetTime       = DateTime.Now;
                    }
                }
                else if( m_autoResetTimer.Enabled )
                {
                    m_autoResetTimer.Elapsed -= AutoResetTimer_Elapsed;
                    m_autoResetTimer.Stop();
                    m_lastAutoResetTime       = null;
                }
            }
        }
        public TimeSpan AutoResetDuration
        {
            get { return m_autoResetDuration; }
            set
            {
                if( m_autoResetDuration == value )
                    return;

                m_autoResetDuration      = value;
                // Changing Interval on a running timer restarts its countdown, so
                // m_lastAutoResetTime is moved to now.
                m_autoResetTimer.Interval = m_autoResetDuration.TotalMilliseconds;
                if( m_autoResetTimer.Enabled )
                    m_lastAutoResetTime = DateTime.Now;
            }
        }
        public TimeSpan? TimeUntilNextAutoReset
        {
            get
            {
                if( !m_autoReset )
                    return null;

                var lastAutoResetTime = m_lastAutoResetTime;
                if( lastAutoResetTime == null )
                    return null;

                // With a 30 s duration and the last reset 12 s ago, this gives 18 s; the result
                // goes negative if an elapsed callback runs late.
                return AutoResetDuration - ( DateTime.Now - lastAutoResetTime.Value );
            }
        }
        void AutoResetTimer_Elapsed( object sender, ElapsedEventArgs e )
        {
            ExecuteReset();
        }
        void ExecuteReset()
        {
            // Copied to a local so that Dispose nulling the field between the check and the call
            // cannot cause a null dereference on the timer thread.
            var profiler = m_profiler;
            if( profiler != null )
            {
                profiler.AddProcess();
            }

            m_lastAutoResetTime = DateTime.Now;
        }
        ~FileCollection()
        {
            Dispose( false );
        }
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
        void Dispose( bool disposing )
        {
            // The finalizer path touches nothing, because the timer may already have been
            // finalized.
            if( disposing )
            {
                AutoReset = false;
                m_autoResetTimer.Dispose();
                m_profiler = null;
            }
        }
    }
}
