/*
 * Runs the server's safe-shutdown sequence synchronously and forwards its progress to one slot of
 * a ProgressAggregator. RunCommands blocks on the completion event of the ProgressFeedbackData it
 * hands the server and passes on only increasing progress values. It reports 100 at the end even
 * if the shutdown throws.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ProjectLib
{
  public class SafeShutdown
  {
    private readonly ProgressAggregator mProgressCombiner;
    private readonly int mCombinerId;
    
    public SafeShutdown(ProgressAggregator progressCombiner, int combinerId)
    {
      mProgressCombiner = progressCombiner;
      mCombinerId = combinerId;
    }

    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("SafeShutdown", SourceLevels.Information);
    
    public void RunCommands()
    {
      try
      {
        ExecuteSafeShutdown();
      }
      catch ( Exception e)
      {
        Trace.TraceEvent( TraceEventType.Error, 0, "Exception during SafeShutdown.RunCommands: {0}", e);
      }
      finally
      {
        mProgressCombiner.ReportProgress( mCombinerId, 100);
      }
    }

    private int mLastProgress;

    private void ExecuteSafeShutdown()
    {
      mLastProgress = 0;
      var commandData = new ProgressFeedbackData { Handler = OnProgress };
      Singleton<Project>.Instance.Server.StartSafeShutdown( commandData);
      // Blocks the calling thread with no timeout until the completion event is set.
      commandData.CompletionResetEvent.WaitOne();
    }

    private void OnProgress(object sender, EventArgs e)
    {
      if ( e is IntValueEventArgs ev)
      {
        // Values at or below the last reported one are dropped; for example 10, 30, 20 reports
        // only 10 and 30.
        if (ev.IntValue > mLastProgress)
        {
          mProgressCombiner.ReportProgress( mCombinerId, ev.IntValue);
          mLastProgress = ev.IntValue;
        }
      }
    }
  }
}
