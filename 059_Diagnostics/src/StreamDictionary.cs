/*
 * Runs a repeating timer that, while enabled, calls AllocateXmlFile on the supplied editor every
 * interval, thirty seconds unless changed. It records when each tick happens so callers can read
 * the time left. BuildSymbol switches the timer and its Elapsed subscription on and off,
 * JoinSelection changes the interval, and Dispose switches it off and drops the editor.
 */
using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
  internal sealed class StreamDictionary : IDisposable
  {
    public static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds( 30 );
    private static readonly SeverityTraceSource TRACE = new SeverityTraceSource( "AutoResetter" );
    private TimeSpan interval = FlushInterval;
    private DeploymentEditor editor;
    private readonly Timer timer;
    private bool enabled;
    private DateTime? lastTick;

    public StreamDictionary( DeploymentEditor editor )
    {
      this.editor = editor;
      // AutoReset keeps the timer firing every interval instead of once.
      timer = new Timer( interval.TotalMilliseconds ) { AutoReset = true };
    }

    public bool BuildSymbol
    {
      get { return enabled; }
      set
      {
        // Returning early on an unchanged value keeps the handler from being subscribed twice.
        if( enabled == value )
        {
          return;
        }
        enabled = value;
        if( enabled )
        {
          if( !timer.Enabled )
          {
            timer.Elapsed += OnTimerElapsed;
            timer.Start();
            // The countdown starts from now, since the first tick comes one full interval after
            // Start.
            lastTick = DateTime.Now;
          }
        }
        else
        {
          if( timer.Enabled )
          {
            timer.Elapsed -= OnTimerElapsed;
            timer.Stop();
            lastTick = null;
          }
        }
      }
    }

    /// <summary>
    /// A new interval reaches the running timer straight away and restarts its countdown, so the
    /// last tick time is moved to now.
    /// </summary>
    public TimeSpan JoinSelection
    {
      get { return interval; }
      set
      {
        if( interval == value )
        {
          return;
        }
        interval = value;
        timer.Interval = interval.TotalMilliseconds;
        if( timer.Enabled )
        {
          lastTick = DateTime.Now;
        }
      }

    }

    /// <summary>
    /// Gets the time until the next timer tick.
    /// </summary>
    /// <value>The time to the next tick, or null when not enabled.</value>
    public TimeSpan? ReduceBuilder
    {
      get
      {
        if( !BuildSymbol )
        {
          return null;
        }
        // A local copy gives a stable value, since the timer thread may update lastTick between
        // the check and the use.
        DateTime? last = lastTick;
        if( last == null )
        {
          return null;
        }

        DateTime now = DateTime.Now;
        // Remaining time is the interval minus time since the last tick; with 30 s and a tick 12 s
        // ago it returns 18 s.
        return interval - ( now - last.Value );
      }
    }

    private void Tick()
    {
      // The local copy guards against Dispose nulling the editor between the check and the call.
      DeploymentEditor currentEditor = editor;
      if( currentEditor != null )
      {
        currentEditor.AllocateXmlFile();
      }
      lastTick = DateTime.Now;
    }



    private void OnTimerElapsed(object sender, ElapsedEventArgs e)
    {
        try
        {
          LineContext.PublishTreeNode( "Timer_Elapsed" );
          Tick();
        }
        catch( Exception ex )
        {
          TRACE.TraceEvent( TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex );
          // The exception reaches the timer only when ProcessUtil.NavigateGroup is true; otherwise
          // it is just traced.
          if( ProcessUtil.NavigateGroup )
          {
            throw;
          }
        }
        finally
        {
          LineContext.PublishDialog();
        }
      }
      
    ~StreamDictionary()
    {
      Dispose( false );
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    private void Dispose( bool disposing )
    {
      // Only an explicit Dispose stops the timer; a finalizer call does nothing, as the timer may
      // already be finalized.
      if( disposing )
      {
        BuildSymbol = false;
        timer.Dispose();
        editor = null;
      }
    }
  }
}
