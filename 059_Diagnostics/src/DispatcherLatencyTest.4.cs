using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Use a DispatcherTimer at every priority level to test the latency.
  /// This measures the amount of time for the dispatcher to get around to running us.
  /// (Relies on DispatcherTimer running at the same actual priority as specified.)
  /// </summary>
  internal class DispatcherLatencyTest
  {
    /// <summary>
    /// Util class to keep stats for one DispatcherPriority.
    /// </summary>
    class PriorityStats
    {
      long lastTimestamp;
      long sum; // sum
      int count; // count of sum (used to compute average)

      const int RollingCount = 100;
      /// <summary>
      /// Holds at most RollingCount of the newest intervals.
      /// </summary>
      readonly Queue<long> recentIntervals = new Queue<long>(); // last 100 samples
      long min = long.MaxValue;
      long max = long.MinValue;

      public PriorityStats() { }

      public long Max { get { return max; } }

      public void AddTimestamp(long timestamp)
      {
        // The first tick only sets a baseline, because an interval needs two timestamps.
        if (lastTimestamp != 0)
        {
          // This is the time between consecutive ticks, which is the 10 ms interval plus the
          // dispatcher's delay at this priority.
          var elapsed = timestamp - lastTimestamp;

          if (elapsed < min) min = elapsed;
          if (elapsed > max) max = elapsed;
          sum += elapsed;
          count++;
          recentIntervals.Enqueue(elapsed);
          if (recentIntervals.Count > RollingCount) 
            recentIntervals.Dequeue();
        }

        lastTimestamp = timestamp;
      }

      public void Reset()
      {
        // The rolling queue and lastTimestamp are not cleared, so the rolling average still
        // reflects pre-reset ticks.
        min = long.MaxValue;
        max = long.MinValue;
        sum = 0;
        count = 0;
      }

      /// <summary>
      /// Prints min, max, and lifetime and rolling average latencies converted to milliseconds.
      /// </summary>
      public override string ToString()
      {
        return string.Concat(
          "Min:", StopwatchHelperFunctions.TimestampTicksToMilliseconds(count == 0 ? 0 : min),
          "  Max:", StopwatchHelperFunctions.TimestampTicksToMilliseconds(count == 0 ? 0 : max),
          "  Lifetime average:", StopwatchHelperFunctions.TimestampTicksToMilliseconds(count == 0 ? 0 : sum / count),
          "  Rolling average:", StopwatchHelperFunctions.TimestampTicksToMilliseconds(recentIntervals.Count == 0 ? 0 : recentIntervals.Sum() / recentIntervals.Count));
      }
    }

    readonly Dispatcher dispatcher;

    /// <summary>
    /// keys are all positive DispatcherPriority values
    /// </summary>
    readonly Dictionary<DispatcherPriority, PriorityStats> statsByPriority = 
      new Dictionary<DispatcherPriority, PriorityStats>();

    /// <summary>
    /// Creates a DispatcherTimer at every priority level except Invalid and Inactive and
    /// samples latency.
    /// </summary>
    /// <param name="cmdLevel">Command level to add the "Show" and "Clear" Cmds to</param>
    /// <param name="dispatcher">
    /// Dispatcher to test.
    /// If null, no timers are created.
    /// </param>
    public DispatcherLatencyTest(CmdLevel cmdLevel, Dispatcher dispatcher, int reserved = 0)
    {
      this.dispatcher = dispatcher;

      cmdLevel.AddCmd(new Cmd("Show", "Show useful stats from Dispatcher latency test", ShowStats));
      cmdLevel.AddCmd(new Cmd("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));

      CreateTimers();
    }

    /// <summary>
    /// Creates a timer at every priority level except Invalid and Inactive.
    /// </summary>
    void CreateTimers()
    {
      if (dispatcher != null)
      {
        foreach (DispatcherPriority level in Enum.GetValues(typeof(DispatcherPriority)))
        {
          // Level 0 is Inactive, and timers at Invalid or Inactive priority would never tick, so
          // neither is measured.
          if (level != DispatcherPriority.Invalid && level != 0)
          {
            var stats = new PriorityStats();

            // Enabling the timer in the initializer starts it immediately, and Tag links each tick
            // back to its own stats.
            var timer = new DispatcherTimer(level, dispatcher)
            {
              Interval = System.TimeSpan.FromMilliseconds(10),
              IsEnabled = true,
              Tag = stats
            };
            timer.Tick += Timer_Tick;

            statsByPriority.Add(level, stats);
          }
        }
      }
    }

    void Timer_Tick(object sender, System.EventArgs e)
    {
      try
      {
        ThreadManager.AddAndSetDebugName("DispatcherTest.MyTick");

        var t = sender as DispatcherTimer;

        if (t != null)
        {
          var stats = t.Tag as PriorityStats;

          if (stats != null)
            stats.AddTimestamp(Stopwatch.GetTimestamp());
        }
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    void ShowStats()
    {
      foreach (var item in statsByPriority)
        Console.WriteLine("{0} {1}", item.Key, item.Value);
    }

    void ClearStats()
    {
      foreach (var item in statsByPriority)
        item.Value.Reset();
    }
  }
}
