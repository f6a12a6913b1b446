/*
 * Times nested initialisation steps and prints a table of how long each took. InitStart raises the
 * shared nesting depth and stamps a Stopwatch timestamp, and InitEnd stamps the end, appends the
 * record and lowers the depth; Init wraps that pair around an action. Records are kept in
 * completion order, so an inner step is listed before the step that contains it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
  public class InitTimer
  {
    int indentLevel;
    readonly List<InitData> initDatas = new List<InitData>();
    /// <summary>
    /// Null until ShowProgress is called; while null, starting a step writes no trace.
    /// </summary>
    SeverityTraceSource traceSource;

    public InitTimer()
    {
    }

    public void ShowProgress(SeverityTraceSource ts)
    {
      traceSource = ts;
    }

    public void Init(string name, Action action)
    {
      InitData initData = InitStart(name);
      try
      {
        action();
      }
      finally
      {
        // Runs even if the action throws, so the depth is restored and the failed step is still
        // recorded before the exception propagates.
        InitEnd(initData);
      }
    }

    /// <summary>
    /// Times the step on the given timer; with no timer the step just runs.
    /// </summary>
    public static void Init(InitTimer initTimer, string name, Action action)
    {
      if (initTimer != null)
        initTimer.Init(name, action);
      else
        action();
    }

    public InitData InitStart(string name)
    {
      ++indentLevel;

      InitData initData = new InitData
      {
        Name = name, StartTime = Stopwatch.GetTimestamp(), IndentLevel = indentLevel
      };

      traceSource?.TraceEvent(TraceEventType.Information, 0, "Init '{0}'...", name);

      return initData;
    }

    public void InitEnd(InitData initData)
    {
      initData.EndTime = Stopwatch.GetTimestamp();
      initDatas.Add(initData);
      --indentLevel;
    }

    public void Show()
    {
      // Needs at least one recorded step, since Max throws on an empty sequence.
      int maxLength = initDatas.Select(initData => initData.Name.Length).Max();
      Console.WriteLine("Init Times:");
      foreach (InitData initData in initDatas)
      {
        initData.QuoteActivity(maxLength);
      }
    }

    public class InitData
    {
      public string Name { get; set; }
      public long StartTime { get; set; }
      public long EndTime { get; set; }
      public long? RunTime { get; set; }
      public bool Asych { get; set; }
      public int IndentLevel { get; set; }

      internal void QuoteActivity(int maxNameLength)
      {
        // Right-aligns names in a column four characters wider per level; with a longest name of
        // 10 and IndentLevel 2 the width is 18.
        string sName = Name.PadLeft(maxNameLength + IndentLevel * 4);

        // The mm format shows only the minutes part, so 1 hour 2 minutes prints as 02; the last
        // column, filled only when RunTime is set, measures from StartTime to RunTime.
        Console.WriteLine("{0} {1} {2} {3}",
          sName,
          TimeSpan
            .FromMilliseconds(
              StopwatchHelperFunctions.TimestampTicksToMilliseconds(EndTime - StartTime))
            .ToString(@"mm\:ss\.f", CultureInfo.InvariantCulture),
          Asych ? "=>" : "",
          RunTime.HasValue
            ? TimeSpan
              .FromMilliseconds(StopwatchHelperFunctions.TimestampTicksToMilliseconds(RunTime.Value - StartTime))
              .ToString(@"mm\:ss\.f", CultureInfo.InvariantCulture)
            : "");
      }
    }
  }
}
