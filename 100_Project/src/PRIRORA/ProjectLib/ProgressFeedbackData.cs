/*
 * Pairs a progress event handler with an auto-reset event created unsignalled, so one object
 * carries both progress reporting and a completion wait.
 */
using System;
using System.Threading;


namespace PRIRORA.ProjectLib
{
  public class ProgressFeedbackData
  {
    readonly AutoResetEvent mCompletionResetEvent;
    EventHandler mHandler;

    public ProgressFeedbackData()
    {
      mCompletionResetEvent = new AutoResetEvent (false);
    }

    public EventHandler Handler
    {
      get { return mHandler; }
      set { mHandler = value; }
    }

    public AutoResetEvent CompletionResetEvent => mCompletionResetEvent;
  }
}
