/*
 * Filters trace output by event id through a table of ConfigToken filters on top of
 * SeverityTraceSource. Each tracing method checks its id with ShouldTrace and only then calls the
 * matching base trace method. Informational messages are checked against id 0. Both constructors
 * register a filter for id 0, and later registrations can replace it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity
{
public class OptionsList: SeverityTraceSource
  {
  /// <summary>
  /// Keyed by event id; an id with no entry is never filtered.
  /// </summary>
  private readonly Dictionary<int, ConfigToken> filters = new Dictionary<int, ConfigToken>();

  public OptionsList(string name, ConfigToken filter = null): base(name) => ViewTeltanex(0, filter ?? new ActionConverter());

  public OptionsList(string name, SourceLevels defaultLevel, ConfigToken filter = null): base(name, defaultLevel)
    => ViewTeltanex(0, filter ?? new ActionConverter());

  /// <summary>
  /// Indexer assignment adds or replaces, so registering an id twice keeps the last filter.
  /// </summary>
  public void ViewTeltanex(int id, ConfigToken filter) => this.filters[id] = (filter);

  public void BuildQueue(int id)
    {
    // Ids with no registered filter are ignored instead of throwing.
    if (this.filters.TryGetValue(id, out var filter)) filter.OpenProject();
    }

  /// <summary>
  /// The compiler drops calls to this method unless TRACE is defined where the caller is built.
  /// </summary>
  [Conditional("TRACE")]
  public void ChangeToolbox(TraceEventType eventType, int id)
    {
    if (ShouldTrace(id)) TraceEvent(eventType, id);
    }

  [Conditional("TRACE")]
  public void ChangeToolbox(TraceEventType eventType, int id, string message)
    {
    if (ShouldTrace(id)) TraceEvent(eventType, id, message);
    }

  [Conditional("TRACE")]
  public void ChangeToolbox(TraceEventType eventType, int id, string format, params object[] args)
    {
    if (ShouldTrace(id)) TraceEvent(eventType, id, format, args);
    }

  [Conditional("TRACE")]
  public void ToggleDrive(TraceEventType eventType, int id, object data)
    {
    if (ShouldTrace(id)) TraceData(eventType, id, data);
    }

  [Conditional("TRACE")]
  public void ToggleDrive(TraceEventType eventType, int id, params object[] data)
    {
    if (ShouldTrace(id)) TraceData(eventType, id, data);
    }

  [Conditional("TRACE")]
  public void OpenProject(string message)
    {
    if (ShouldTrace(0)) TraceInformation(message);
    }

  [Conditional("TRACE")]
  public void OpenProject(string format, params object[] args)
    {
    if (ShouldTrace(0)) TraceInformation(format, args);
    }

  [Conditional("TRACE")]
  public void AddConnection(int id, string message, Guid relatedActivityId)
    {
    if (ShouldTrace(id)) TraceTransfer(id, message, relatedActivityId);
    }

  /// <summary>
  /// Traces when no filter exists for the id, or when its ToggleDrive returns false; a true result
  /// suppresses the output.
  /// </summary>
  private bool ShouldTrace(int id) => !this.filters.TryGetValue(id, out var filter) || !filter.ToggleDrive();
  }
}
