/*
 * This assigner function takes routing requests as input and puts them on a queue. A single
 * thread-pool worker then runs them one at a time, in arrival order. Start, perform and end
 * requests drive a session held in a FileHelperServerLayout. Start is accepted only if the
 * subjects pass the SupportedRegularities check. That same list is advertised through the prepare
 * data. Setting it prepares the function again and restarts the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ConsoleRouting;
using PRIRORA.RoutingEngine.ClientServices;
using Routing.Remote;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
  public class ManualRoutingAssignerFunction : AssignerFunction
  {
    static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("ManualRoutingAssignerFunction", true);

    #region Instance accessors.

    /// <summary>
    /// A null value, which is the default, makes validation accept subjects of any regularity.
    /// </summary>
    public AssignerRegularity[] SupportedRegularities
    {
      get { return f_SupportedRegularities; }
      set
      {
        f_SupportedRegularities = value;
        // The setter re-prepares and restarts the session on every assignment, even when the new
        // array equals the old one.
        PrepareAgain();
        m_DataCache.RestartSession();
      }
    }

    #endregion
    
    #region Construction and destruction

    /// <summary>
    /// This holds the routing session state. The constructor creates it with a ClientTree
    /// diagnostics handler bound to this instance.
    /// </summary>
    readonly FileHelperServerLayout m_DataCache;

    // Requests waiting to run, in arrival order; guarded by locking the queue itself.
    readonly Queue<RoutingValueEventArgs> m_PendingInputs = new Queue<RoutingValueEventArgs>();
    /// <summary>
    /// This is true while a worker is draining the queue, so a second worker is never started. It
    /// is read and written only under the queue lock.
    /// </summary>
    bool m_Draining;

    AssignerRegularity[] f_SupportedRegularities;
    /// <summary>
    /// This static delegate cache for ParseAddress is created on first use and shared by every
    /// instance.
    /// </summary>
    static Func<string, Address> f_ValuesMap;

    public ManualRoutingAssignerFunction(string name)
      : base(name, AssignerRegularity.Input, 0, 0, DisplayAs.Numeric)
    {
      m_DataCache = new FileHelperServerLayout {DiagnosticsHandler = new ClientTree(this)};
    }

    #endregion

    protected override void CollatePrepareData()
    {
      // Prepare data is built only when none exists. An existing PrepareData keeps the
      // regularities it already has and is not refreshed here.
      if (PrepareData == null)
      {
        var prepareData = new RoutingPrepareEventArgs();

        prepareData.SupportedRegularities = SupportedRegularities;
        
        PrepareData = prepareData;
      }

      base.CollatePrepareData();
    }

    protected override void Input(ValueEventArgs valueEventArgs)
    {
      var routingValueEventArgs = valueEventArgs as RoutingValueEventArgs;

      // A wrong argument type is rejected on the caller's thread, before anything is queued.
      if (routingValueEventArgs == null)
        throw new ArgumentException(string.Format("Unsupported event args {0}", valueEventArgs.GetType()), "valueEventArgs");
      
      // Work is queued rather than done inline; requests run one at a time in arrival
      // order.
      lock (m_PendingInputs)
      {
        m_PendingInputs.Enqueue(routingValueEventArgs);
        // If a worker is already draining, it will dequeue this item later. For example, A starts
        // a worker, then B arrives while A runs and only enqueues, and the worker runs B after A.
        if (m_Draining)
          return;
        m_Draining = true;
      }
      // The work item is queued outside the lock, so the worker never contends with the caller for
      // it.
      ThreadPool.QueueUserWorkItem(DrainInputs);
    }

    void DrainInputs(object state)
    {
      while (true)
      {
        RoutingValueEventArgs next;
        lock (m_PendingInputs)
        {
          // The empty check and clearing m_Draining happen under the same lock. An input that
          // arrives after this sees the flag false and starts a new worker, so no item is
          // stranded.
          if (m_PendingInputs.Count == 0)
          {
            m_Draining = false;
            return;
          }
          next = m_PendingInputs.Dequeue();
        }
        // The request runs outside the lock, so new inputs can still be enqueued while it
        // executes.
        DoInput(next);
      }
    }

    void ProcessInput(RoutingValueEventArgs input)
    {
      // First create the correct object type.
      switch (input.Request)
      {
      default:
        // An unknown request throws, and DoInput catches and logs the exception, so draining
        // continues.
        throw new ArgumentOutOfRangeException();
      case RoutingRequest.StartRouting:
        StartRouting(input.Subjects);
        break;
      case RoutingRequest.PerformRoutingOperation:
        PerformRoutingOperation(input);
        break;
      case RoutingRequest.EndRouting:
        m_DataCache.StopSession();
        break;
      }
    }
    // Starts routing data processing on the specified data.
    void StartRouting(NetworkTypes.Routing.SubjectCollection subjectsEvent)
    {
      // Check if event subjects are valid.
      if (!ValidateSubjectsForRouting(subjectsEvent))
      {
        s_Logger.TraceEvent(TraceEventType.Information, 0, "SetSessionSubjects failed: provided subjects are invalid");

        // Return that all assigners involved in query are currently invalid.
        // We have to return this only because if start routing was successfull previously controls are in corection state.
        m_DataCache.StopSession();
        return;
      }

      m_DataCache.StartSession(subjectsEvent);
    }
    // Acctomplish incoming command.
    internal void PerformRoutingOperation(RoutingValueEventArgs input)
    {
      Operations operation = input.Operations;

      // A null address list becomes empty. Otherwise each string is parsed into an Address through
      // ParseAddress.
      var addresses = input.Addresses == null ? new Address[0] : input.Addresses.Select(f_ValuesMap ?? (f_ValuesMap = ParseAddress)).ToArray();

      // MakeRoutes wins if both flags are set. TriggerOutputs is read only for making routes.
      if (operation.HasFlag(Operations.MakeRoutes))
      {
        bool triggerOutputs = operation.HasFlag(Operations.TriggerOutputs);

        // RoutingSuccess is stored on the same args before SendToDisplays, so displays receive the
        // result together with the request.
        input.RoutingSuccess = m_DataCache.MakeRoutes(addresses, triggerOutputs, input.OperationId);
        
        SendToDisplays(input);
      }
      else if (operation.HasFlag(Operations.UnmakeRoutes))
      {
        NetworkTypes.Routing.SubjectCollection subjects = input.Subjects;

        // With a non-empty subject list, the UnmakeAllSubjects flag chooses between all subject
        // routes and only the given addresses. A null or empty list falls back to UnmakeRoutes on
        // the addresses.
        if ((subjects != null) && (subjects.Subjects.Length > 0))
        {
          if (operation.HasFlag(Operations.UnmakeAllSubjects))
          {
            m_DataCache.UnmakeAllSubjectRoutes();
          }
          else
          {
            m_DataCache.UnmakeSubjectRoutes(addresses);
          }
        }
        else
        {
          m_DataCache.UnmakeRoutes(addresses);
        }
      }
      else
        s_Logger.TraceEvent(TraceEventType.Error, 0, "Routing operation {0} contains neither {1} nor {2}", operation, Operations.MakeRoutes, Operations.UnmakeRoutes);
    }
    // Validate incomming subjects.
    bool ValidateSubjectsForRouting(IEnumerable<Subject> subjects)
    {
      // Controls can't be validated if vector wasn't defined.
      if (subjects == null)
      {
        s_Logger.TraceEvent(TraceEventType.Information, 0, "ValidateSubjectsForRouting: no subjects provided");

        return false;
      }

      AssignerRegularity[] supportedRegularities = SupportedRegularities;

      if (supportedRegularities != null)
      {
        // Only RoutingSubject items are checked, so other Subject types always pass. An empty
        // supported array rejects any RoutingSubject, while an empty subject collection passes.
        RoutingSubject[] routingSubjects = subjects.OfType<RoutingSubject>().ToArray();
        // Process subject. Return false if any of them are not supported.
        if (routingSubjects.Any(f => !supportedRegularities.Contains(f.Regularity)))
        {
          s_Logger.TraceEvent(TraceEventType.Information, 0, "ValidateSubjectsForRouting: subjects are of unsupported regularity");

          return false;
        }
      }

      s_Logger.TraceEvent(TraceEventType.Verbose, 0, "ValidateSubjectsForRouting: subjects are valid");

      return true;
    }

    #region Main thread

    void DoInput(object parameter)
    {
      try
      {
        // Disable this window in case we don't close it in time.
        ToolbarEventArgsServerLayout.DisableWindow("ManualRoutingAssignerFunction.Input");

        // Exceptions are logged by message only and then swallowed, so one failing request does
        // not stop the queue. ExitActivator in finally always pairs with DisableWindow.
        ProcessInput((RoutingValueEventArgs) parameter);
      }
      catch (Exception e)
      {
        s_Logger.TraceEvent(TraceEventType.Error, 0, "Failed to execute requested routing operation: {0}", e.Message);
      }
      finally
      {
        // We have to exit this window no mater what.
        ToolbarEventArgsServerLayout.ExitActivator();
      }
    }

    #endregion

    /// <summary>
    /// Parsing is delegated to BitmapTreeServerLayout.LoadPage.
    /// </summary>
    static Address ParseAddress(string arg)
    {
      return BitmapTreeServerLayout.LoadPage(arg);
    }
  }
}
