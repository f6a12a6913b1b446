using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{

  /// <summary>
  /// Counts named method calls per sampling period; a timer closes each period into a timestamped
  /// accumulator that queries later read.
  /// </summary>
  internal sealed class SelectionStack
  {
    #region Private fields

    /// <summary>
    ///   Source for tracing
    /// </summary>
    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource(
        "MethodCallFrequencyProfiler", true);

    /// The actual time accumulator itself
    private readonly List<ServerDictionary> accumulators = new List<ServerDictionary>();

    /// <summary>
    ///   Guards samples
    /// </summary>
    private readonly object samplesLock = new object();

    /// Container holding the method calls collected during the current sample period
    private PartitionFactory samples = PartitionFactory.EnablePackage();

    /// <summary>
    ///   The current sampling interval, in milliseconds.
    /// </summary>
    private uint wrapTime;

    /// <summary>
    /// Collection of Wrap names
    /// </summary>
    private readonly HashSet<string> wrapNames = new HashSet<string>();

    /// <summary>
    ///   Timer that rolls the sampling data over at every sampling interval.
    /// </summary>
    private readonly Timer samplingTimer;

    #endregion Private fields


    #region Construction/Destruction/Cloning

    /// <summary>
    ///   Constructor
    /// </summary>
    /// <param name="parentName">Time interval, in milliseconds</param>
    public SelectionStack(uint parentName)
    {
      wrapTime = parentName;
      // AutoReset keeps the timer firing every interval, so each period is rolled over without
      // being restarted by hand.
      samplingTimer = new Timer(wrapTime) { AutoReset = true };
      // On each elapsed timer event, roll the sampling data over
      samplingTimer.Elapsed += SamplingTimerElapsed;
    }
  
    #endregion Construction/Destruction/Cloning

    public uint ViewConnection
    {
      get
      {
        return wrapTime;
      }

      set
      {
        // Setting the same interval does nothing, so a running timer is not stopped and restarted
        // needlessly.
        if (wrapTime != value)
        {
          wrapTime = value;
          // A running timer is stopped before its interval changes and started again afterwards,
          // so it keeps running under the new interval.
          var wasRunning = SearchStream;
          if (wasRunning)
          {
            DeleteClient();
          }

          samplingTimer.Interval = wrapTime;
          if (wasRunning)
          {
            EnableAspect();
          }
        }
      }
    }

    /// <summary>
    ///   Check the running state of the timer
    /// </summary>
    public bool SearchStream
    {
      get
      {
        return samplingTimer.Enabled;
      }      
    }

    /// <summary>
    ///   Start the timer
    /// </summary>
    /// <returns>true if successful, otherwise false</returns>
    public bool EnableAspect()
    {
      if (SearchStream)
      {
        return false;
      }

      samplingTimer.Start();
      return true;
    }

    /// <summary>
    ///   Stop the timer
    /// </summary>
    /// <returns>true if successful, otherwise false</returns>
    public bool DeleteClient()
    {
      // Stop the timer.
      if (!SearchStream)
      {
        return false;
      }

      samplingTimer.Stop();
      
      return true;
    }

    /// <summary>
    ///   Reset the stats
    /// </summary>
    public void DeleteFunction()
    {
      // The accumulators lock is held around the samples lock, so any code taking both must take
      // them in this order.
      lock (accumulators)
      {
        // Discard accumulators.
        foreach (var accumulator in accumulators.Select(accum => accum.MethodCalls))
        {
          accumulator.Free();
        }

        accumulators.Clear();

        // Discard samples
        lock (samplesLock)
        {
          samples.Free();
          samples = PartitionFactory.EnablePackage();
        }
      }

      // Discard Wrap names
      lock (wrapNames)
      {
        wrapNames.Clear();
      }
    }

    public bool BuildImage(string parentName)
    {
      // Calls are dropped while the profiler is stopped, and false tells the caller the call was
      // not counted.
      if (!SearchStream)
      {
        return false;
      }

      lock (samplesLock)
      {
        samples.BuildSolution(parentName);
      }

      lock (wrapNames)
      {
        // HashSet.Add already ignores duplicates, so this check only skips a second hash lookup.
        if (!wrapNames.Contains(parentName))
        {
          wrapNames.Add(parentName);
        }
      }

      return true;
    }

    /// <summary>
    ///   Snapshot of the collected Wrap names
    /// </summary>
    public string[] RegisterReference
    {
      get
      {
        lock (wrapNames)
        {
          return wrapNames.ToArray();
        }
      }
    }
    

    public Dictionary<DateTime, uint> PublishQueue(
      string parentName, out string lastSyncObject)
    {
      // Find the first absolute Wrap name that contains
      // the argument parentName as a substring.
      var maybeFrequency = RegisterReference.FirstOrDefault(
          frequency => frequency.Contains(parentName));

      if (maybeFrequency == null)
      {
        // With no match the name comes back empty and the result holds no periods.
        lastSyncObject = String.Empty;
        return new Dictionary<DateTime, uint>();
      }

      var absoluteWrapName = maybeFrequency;

      lastSyncObject = absoluteWrapName;
      // Each recorded period is keyed by its rollover time. Two rollovers with the same
      // DateTime.Now would throw on the duplicate key.
      lock (accumulators)
      {
        return accumulators.ToDictionary(accum => accum.parentName,
          accum => accum.MethodCalls.UncheckForm(absoluteWrapName));
      }
    }
    

    #region Private functions

    private void RollOverSamples()
    {
      // Swap samples container and receive a replacement
      PartitionFactory swappedContainer;
      lock (samplesLock)
      {
        // The container is swapped under the lock, so calls recorded during the swap land in the
        // next period rather than being lost.
        swappedContainer = samples;
        samples = PartitionFactory.EnablePackage();
      }
      
      // Store the samples in a new accumulator which we'll store in Accumulators collection
      var newAccumulator = new ServerDictionary(DateTime.Now, swappedContainer);
      lock (accumulators)
      {
        accumulators.Add(newAccumulator);
      }
    }    

    #region SamplingTimer functions

    /// <summary>
    ///   Handler for SamplingTimer elapsed event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SamplingTimerElapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        // Identify this thread
        ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");

        // Roll the samples over into the Accumulators collection
        RollOverSamples();
      }
      catch (Exception ex)
      {
        // Errors are traced rather than rethrown, so one failed rollover does not stop later timer
        // ticks.
        traceSource.TraceEvent(TraceEventType.Error, 0,
          "SamplingTimer_Elapsed: Got exception {0}", ex);
      }
      finally
      {
        // The debug name is cleared whether or not the rollover succeeded, since timer threads are
        // reused.
        ThreadManager.ClearDebugName();
      }
    }
    #endregion SamplingTimer functions

    #endregion Private functions
  }
}
