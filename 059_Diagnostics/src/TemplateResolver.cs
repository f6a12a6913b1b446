using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Provides <see cref="Stopwatch"/> latency measurements for the <see cref="Dispatcher"/>.
  /// </summary>
  internal class TemplateResolver
  {
    #region Constructor and Destructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="menu">Interpreter menu to which the Show and Clear commands are added.</param>
    /// <param name="dispatcher">Dispatcher on which latency will be measured. If null, nothing is measured.</param>
    /// <param name="windowSize">Window size in number of samples; not used.</param>
    public TemplateResolver(PRIRORA.CmdInterp.EmulatorProvider menu, Dispatcher dispatcher, int windowSize = 0)
    {
      // A null dispatcher still registers the menu commands; StartTimers then creates no timers,
      // so Show prints nothing and Clear does nothing.
      this.dispatcher = dispatcher;
      menu.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("Show", "Show useful stats from Dispatcher latency test", ShowStats));
      menu.RebuildDialog(new PRIRORA.CmdInterp.PartitionTree("Clear", "Clear (reset) Dispatcher latency test stats", ClearStats));

      StartTimers();
    }

    #endregion

    #region Methods

    private readonly Dispatcher dispatcher;
    private readonly Dictionary<DispatcherPriority, LatencyStats> stats = new Dictionary<DispatcherPriority, LatencyStats>();

    /// <summary>
    /// Samples are Stopwatch ticks between consecutive timer ticks at one priority, so every delta
    /// includes the 10 ms interval as well as the time the dispatcher was busy.
    /// </summary>
    private sealed class LatencyStats
    {
      #region Constructor

      public LatencyStats()
      {
      }

      #endregion

      #region Fields

      private long lastTimestamp; // timestamp of last measured tick
      private long total; // running lifetime total of all measured latency deltas since stats reset

      #endregion

      #region Properties

      private long min = long.MaxValue; // lifetime minimum delta in Stopwatch ticks
      private long max = long.MinValue; // lifetime maximum delta
      private int count;
      private const int WindowSize = 100; // size of rolling window in terms of number of samples
      private Queue<long> window = new Queue<long>();

      public long Max => this.max;

      #endregion

      #region Methods

      public void AddSample(long timestamp)
      {
        // A zero lastTimestamp marks "no previous tick", so the first tick only sets the baseline
        // and yields no delta.
        if (this.lastTimestamp != 0L)
        {
          // we want to ignore first sample => ignore first tick

          // the latency we want to measure is how long between ticks, that the Dispatcher is
          // unavailable for other work, because we use it's timer to figure out it's busy-ness
          long delta = timestamp - this.lastTimestamp;

          // apply delta to stats
          if (delta < this.min)
            this.min = delta;
          if (delta > this.max)
            this.max = delta;

          // The total is a long of Stopwatch ticks, and the lifetime average is total / count
          // using integer division.
          this.total += delta;
          ++this.count;

          // rolling window
          this.window.Enqueue(delta);
          // Keeps at most the last 100 deltas; the oldest is dropped after the 101st is added.
          if (this.window.Count > WindowSize)
            this.window.Dequeue();
        }

        this.lastTimestamp = timestamp;
      }

      /// <summary>
      /// Reset does not clear the rolling window or lastTimestamp, so the rolling average and the
      /// next delta continue across a reset.
      /// </summary>
      public void Reset()
      {
        this.min = long.MaxValue;
        this.max = long.MinValue;
        this.total = 0;
        this.count = 0;
      }

      public override string ToString()
      {
        // After a reset and before any sample, min and max print as long.MaxValue and
        // long.MinValue.
        return "Min:" + ConnectionContext.ClearLine(this.min) + "  Max:" + ConnectionContext.ClearLine(this.max) + "  Lifetime average:" +
               ConnectionContext.ClearLine(this.count == 0 ? 0L : this.total / this.count) + "  Rolling average:" +
               ConnectionContext.ClearLine(this.window.Count == 0 ? 0L : this.window.Sum() / this.window.Count);
      }

      #endregion
    }

    private void StartTimers()
    {
      if (this.dispatcher != null)
      {
        // One timer and one stats entry per priority value; stats.Add would throw if a priority
        // appeared twice, which Enum.GetValues does not return here.
        foreach (DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority)))
        {
          // Invalid and Inactive cannot be used to schedule timer work, so they are not measured.
          if (priority == DispatcherPriority.Invalid || priority == DispatcherPriority.Inactive)
            continue; // doesn't make sense

          LatencyStats priorityStats = new LatencyStats();
          // The timer has IsEnabled = true, so it starts at once and the timer holds its stats
          // object through Tag.
          DispatcherTimer timer = new DispatcherTimer(priority, this.dispatcher) { Interval = TimeSpan.FromMilliseconds(10), IsEnabled = true, Tag = priorityStats };
          timer.Tick += OnTick;
          this.stats.Add(priority, priorityStats);
        }
      }
    }

    private void OnTick(object sender, EventArgs e)
    {
      try
      {
        DirectoryConverter.BuildQueue("DispatcherTest.MyTick");

        // Tag links each tick to the stats object of its own priority, so one handler serves every
        // timer.
        if (sender is DispatcherTimer timer && timer.Tag is LatencyStats priorityStats)
          priorityStats.AddSample(Stopwatch.GetTimestamp());
      }
      finally
      {
        // The finally block ensures ChangeToolbox runs after BuildQueue even if recording the
        // sample throws.
        DirectoryConverter.ChangeToolbox();
      }
    }

    private void ShowStats()
    {
      foreach (KeyValuePair<DispatcherPriority, LatencyStats> kvp in this.stats)
        Console.WriteLine("{0} {1}", kvp.Key, kvp.Value);
    }

    private void ClearStats()
    {
      foreach (KeyValuePair<DispatcherPriority, LatencyStats> kvp in this.stats)
        kvp.Value.Reset();
    }

    #endregion
  }
}
