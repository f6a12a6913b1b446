/*
 * This assigner function handles routing query requests arriving as input. It queues them and runs
 * them one at a time on a thread-pool worker, in arrival order. Start validates the subjects
 * against SupportedRegularities, then applies grouping mode and tag filters to a
 * ConditionListServerLayout before starting its session. Update reapplies those settings and
 * restarts the session. End stops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ConsoleRouting;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
  public class RoutingQueryAssignerFunction : AssignerFunction
  {
    static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("RoutingQueryAssignerFunction", true);

    #region Instance accessors.

    public AssignerRegularity[] SupportedRegularities
    {
      get { return f_SupportedRegularities; }
      set
      {
        f_SupportedRegularities = value;
        PrepareAgain();
        // Every assignment re-prepares and restarts the query session, even if the value is
        // unchanged. A null value lets validation accept any regularity.
        m_DataCache.RestartSession();
      }
    }

    #endregion
    
    #region Construction and destruction

    readonly ConditionListServerLayout m_DataCache;

    AssignerRegularity[] f_SupportedRegularities;

    public RoutingQueryAssignerFunction(string name)
      : base(name, AssignerRegularity.Input, 0, 0, DisplayAs.Numeric)
    {
      // Query results flow out through a ViewDictionary handler bound to this instance.
      m_DataCache = new ConditionListServerLayout {QueryOutputHandler = new ViewDictionary(this)};
    }
    #endregion

    protected override void CollatePrepareData()
    {
      if (PrepareData == null)
      {
        var prepareData = new RoutingPrepareEventArgs();

        prepareData.SupportedRegularities = SupportedRegularities;

        // The prepare data is created only once. Later changes to SupportedRegularities do not
        // rebuild it here.
        PrepareData = prepareData;
      }

      base.CollatePrepareData();
    }

    /// <summary>
    /// This single lock guards both the pending queue and m_InputRunning, so the check-and-set
    /// below is atomic.
    /// </summary>
    readonly object m_InputLock = new object();
    readonly Queue<RoutingValueEventArgs> m_PendingInputs = new Queue<RoutingValueEventArgs>();
    bool m_InputRunning;

    protected override void Input(ValueEventArgs valueEventArgs)
    {
      var routingValueEventArgs = valueEventArgs as RoutingValueEventArgs;

      if (routingValueEventArgs == null)
        throw new ArgumentException(string.Format("Unsupported event args {0}", valueEventArgs.GetType()), "valueEventArgs");

      lock (m_InputLock)
      {
        m_PendingInputs.Enqueue(routingValueEventArgs);
        // A running worker will pick this item up later, which keeps requests strictly ordered
        // with at most one worker.
        if (m_InputRunning)
          return;
        m_InputRunning = true;
      }

      // The worker is started outside the lock, only by the call that flipped m_InputRunning from
      // false to true.
      ThreadPool.QueueUserWorkItem(DrainInputs);
    }

    // Processes queued requests one at a time, in the order they arrived.
    void DrainInputs(object unused)
    {
      while (true)
      {
        RoutingValueEventArgs next;
        lock (m_InputLock)
        {
          if (m_PendingInputs.Count == 0)
          {
            // The flag is cleared under the same lock as the empty check, so a concurrent Input
            // either gets its item seen here or starts a fresh worker.
            m_InputRunning = false;
            return;
          }
          next = m_PendingInputs.Dequeue();
        }
        // DoInput runs outside the lock so callers are never blocked by a long query.
        DoInput(next);
      }
    }

    void ProcessInput(RoutingValueEventArgs input)
    {
      // First create the correct object type.
      switch (input.Request)
      {
      default:
        throw new ArgumentOutOfRangeException();
      case RoutingRequest.StartRouting:
        StartRouting(input.Subjects, input.GroupingMode, input.Tags);
        break;
      case RoutingRequest.UpdateRouting:
        // Update does not validate subjects. It reapplies grouping and tags, then restarts the
        // current session so they take effect.
        m_DataCache.SetResultsGroupingMode(input.GroupingMode);
        m_DataCache.SetTagFilters(input.Tags);
        m_DataCache.RestartSession();
        break;
      case RoutingRequest.EndRouting:
        m_DataCache.StopSession();
        break;
      }
    }
    // Starts routing data processing on the specified data.
    void StartRouting(NetworkTypes.Routing.SubjectCollection subjectsEvent, GroupingMode groupingMode, string[] tags)
    {
      // Check if event subjects are valid.
      if (!ValidateSubjectsOfQuery(subjectsEvent))
      {
        s_Logger.TraceEvent(TraceEventType.Information, 0, "StartRouting failed: provided subjects are invalid");

        // Return that all assigners involved in query are currently invalid.
        // We have to return this only because if start routing was successfull previously controls are in corection state.
        m_DataCache.StopSession();
        // On failure, grouping mode and tag filters are left as they were, not set from this
        // request.
        return;
      }

      // Set grouping mode.
      m_DataCache.SetResultsGroupingMode(groupingMode);

      // Set tags.
      m_DataCache.SetTagFilters(tags);

      // The session starts only after grouping and tags are set, so its first results already use
      // them.
      m_DataCache.StartSession(subjectsEvent);
    }
    // Validate incomming subjects.
    bool ValidateSubjectsOfQuery(IEnumerable<Subject> subjects)
    {
      // Controls can't be validated if vector wasn't defined.
      if (subjects == null)
      {
        s_Logger.TraceEvent(TraceEventType.Information, 0, "ValidateSubjectsOfQuery: no subjects provided");

        return false;
      }

      AssignerRegularity[] supportedRegularities = SupportedRegularities;

      if (supportedRegularities != null)
      {
        // Non-RoutingSubject entries are not checked. An empty supported array rejects every
        // RoutingSubject.
        RoutingSubject[] routingSubjects = subjects.OfType<RoutingSubject>().ToArray();
        // Process subject. Return false if any of them are not supported.
        if (routingSubjects.Any(f => !supportedRegularities.Contains(f.Regularity)))
        {
          s_Logger.TraceEvent(TraceEventType.Information, 0, "ValidateSubjectsOfQuery: subjects are of unsupported regularity");

          return false;
        }
      }

      s_Logger.TraceEvent(TraceEventType.Verbose, 0, "ValidateSubjectsOfQuery: subjects are valid");

      return true;
    }

    #region Main thread

    void DoInput(object parameter)
    {
      try
      {
        // Disable this window in case we don't close it in time.
        ToolbarEventArgsServerLayout.DisableWindow("RoutingQueryAssignerFunction.Input");

        // Any exception, including an unknown request, is logged by message and swallowed so the
        // drain loop keeps going. ExitActivator in finally always balances DisableWindow.
        ProcessInput((RoutingValueEventArgs) parameter);
      }
      catch (Exception e)
      {
        s_Logger.TraceEvent(TraceEventType.Error, 0, "Failed to execute requested routing query operation: {0}", e.Message);
      }
      finally
      {
        // We have to exit this window no mater what.
        ToolbarEventArgsServerLayout.ExitActivator();
      }
    }

    #endregion
  }
}
