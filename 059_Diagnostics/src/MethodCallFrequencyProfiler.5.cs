using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.Linq;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Periodically samples the call counts of the methods reported to it.
  /// </summary>
  internal sealed class MethodCallFrequencyProfiler
  {
    static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MethodCallFrequencyProfiler");

    uint samplingInterval;

    public uint SamplingInterval
    {
      get { return samplingInterval; }
      set
      {
        if (samplingInterval == value)
          return;

        samplingInterval = value;

        // The timer is stopped and restarted around the change so that sampling resumes with the
        // new period.
        var wasSampling = IsSampling;

        if (wasSampling)
          Stop();

        samplingTimer.Interval = samplingInterval;

        if (wasSampling)
          Start();
      }
    }

    readonly Timer samplingTimer;

    readonly List<MethodCallSample> samples = new List<MethodCallSample>();
    readonly object currentSampleLock = new object();

    /// <summary>
    /// May be accessed by mutliple threads, but of all accesses only one thread will ever write to this,
    /// and then it will only do so while holding the lock.
    /// </summary>
    MethodCallCounts currentSample = MethodCallCounts.Get();

    readonly HashSet<string> methodNames = new HashSet<string>();

    public bool IsSampling
    {
      get
      {
        return samplingTimer.Enabled;
      }
    }

    /// <summary>
    /// Creates a new profiler that will sample with the given interval in milliseconds.
    /// Be careful not to set the interval too low since TakeSample is not thread-safe and
    /// multiple invocations of it can overlap if they don't have time to finish.
    /// </summary>
    public MethodCallFrequencyProfiler(uint samplingInterval)
    {
      this.samplingInterval = samplingInterval;

      // Interval is in milliseconds; a value of 0 is rejected by System.Timers.Timer.
      samplingTimer = new Timer(this.samplingInterval) { AutoReset = true };
      samplingTimer.Elapsed += SamplingTimer_Elapsed;
    }

    public bool Start()
    {
      if (IsSampling)
        return false;

      samplingTimer.Start();

      return true;
    }

    public bool Stop()
    {
      if (!IsSampling)
        return false;

      samplingTimer.Stop();

      return true;
    }

    /// <summary>
    /// Clears all sampling data.
    /// </summary>
    public void Clear()
    {
      lock (samples)
      {
        // Every stored sample owns a pooled count set, which is returned here before the list is
        // emptied.
        foreach (var callCounts in samples.Select(sample => sample.MethodCalls))
          callCounts.Free();

        samples.Clear();

        // Clear the current sample
        lock (currentSampleLock)
        {
          // The live sample goes back to the pool and a fresh one takes its place.
          currentSample.Free();
          currentSample = MethodCallCounts.Get();
        }
      }

      // Clear all recorded method names
      lock (methodNames)
      {
        methodNames.Clear();
      }
    }

    /// <summary> Counts a call to the given method while sampling is running. </summary>
    public bool RecordMethodCall(string methodName)
    {
      // Calls made while stopped are neither counted nor added to the method name list.
      if (!IsSampling)
        return false;

      lock (currentSampleLock)
        currentSample.Increment(methodName);

      lock (methodNames)
      {
        // HashSet.Add already ignores duplicates, so this check does not change the outcome.
        if (!methodNames.Contains(methodName))
          methodNames.Add(methodName);
      }

      return true;
    }

    /// <summary> Method names recorded so far. </summary>
    public string[] MethodNames
    {
      get
      {
        lock (methodNames)
          return methodNames.ToArray();
      }
    }

    public Dictionary<System.DateTime, uint> GetCallCounts(string partialMethodName, out string methodName)
    {
      // Matching is by substring and returns the first hit in set order, so "Load" can match
      // "OnLoaded" or "LoadData".
      var foundMethodName = MethodNames.FirstOrDefault(name => name.Contains(partialMethodName));

      if (foundMethodName == null)
      {
        methodName = string.Empty;
        return new Dictionary<System.DateTime, uint>();
      }

      methodName = foundMethodName;

      // Keys are sample times; samples taken at the same DateTime.Now value are merged, with
      // their counts added together.
      lock (samples)
        return samples.GroupBy(sample => sample.Time).ToDictionary(group => group.Key,
          group => group.Aggregate(0u, (total, sample) => total + sample.MethodCalls.GetCount(foundMethodName)));
    }

    void TakeSample()
    {
      // Swap out the current sample
      MethodCallCounts lastSample;

      lock (currentSampleLock)
      {
        // Swapping under the lock means each recorded call lands in exactly one sample, either the
        // old one or the new one.
        lastSample = currentSample;
        currentSample = MethodCallCounts.Get();
      }

      var sample = new MethodCallSample(System.DateTime.Now, lastSample);

      // Add the sample to the list of samples
      lock (samples)
        samples.Add(sample);
    }

    void SamplingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
        TakeSample();
      }
      catch (Exception exception)
      {
        // Exceptions are swallowed after tracing so the sampling timer keeps firing.
        Tracer.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", exception);
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }
  }
}
