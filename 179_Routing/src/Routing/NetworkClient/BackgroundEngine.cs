/*
 * Two assigner functions for auto-routing. The trigger switch connects to a remote auto-route
 * query service and a remote auto-routing service on a private action queue. CloneIcon starts a
 * session with each service for the given subjects. Query callbacks then store the subject and its
 * auto-routes and switch the function's validity and legends on or off. Pressing the trigger sends
 * the stored routes to the routing service. The control function takes routing-config input,
 * raises an event with it and forwards it to the displays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
  /// <summary>Trigger-switch input function that executes an auto-route query.</summary>
  internal sealed class AutoRoutingTriggerSwitchAssignerFunction : PRIRORA.AssignerLib.TriggerSwitchAssignerFunction
  {
    /// <summary>
    /// First of the two legends shown while the function is enabled; the second is built in
    /// EnableFunction.
    /// </summary>
    const string TriggerLegend = "AuRt";
    const string ActiveLegendText = "Auto-route";
    /// <summary>
    /// Legend pair shown whenever DisableFunction runs.
    /// </summary>
    private static readonly string[] AutoRouteLegends = { "None", "No auto-route" };

    #region Services

    /// <summary>
    /// Both service handles are assigned by ConnectToServices on the queue and are only used once
    /// _initialised is true.
    /// </summary>
    private IAccessesService<IAutoRouteQueryService> _queryService;
    private IAccessesService<IAutoRoutingService> _routingService;

    #endregion

    /// <summary>
    /// Serialises service connection, session start and legend-building work off the caller's
    /// thread; ConnectToServices is the first task it receives.
    /// </summary>
    private readonly PcActionQueue _queue;

    #region Variables

    /// <summary>
    /// Becomes true only if both connections succeed. TriggerInput and CloneIcon return at once
    /// while it is false, and nothing shown retries the connection.
    /// </summary>
    private bool _initialised;
    private Subject _autoRoutingSubject;
    /// <summary>
    /// Null until query results arrive, and null again after ClearAutoRoutes; TriggerInput does
    /// nothing while it is null.
    /// </summary>
    private AutoRoute[] _autoRoutes;
    private bool _includeRoutingSubjectNameInLegend;

    #endregion

    #region Constructor

    private static readonly SeverityTraceSource Logger = new SeverityTraceSource("AutoRoutingTriggerSwitchAssignerFunction");

    public AutoRoutingTriggerSwitchAssignerFunction(string text)
      : base(text, AssignerRegularity.Switch, 0, 0, LedStatus.Green, LedStatus.Off, null, LedColourType.Simple, null)
    {
      _includeRoutingSubjectNameInLegend = true;

      // The queue name includes the function Id, so each instance's queue can be told apart in
      // traces.
      _queue = new PcActionQueue("AutoRouting(" + Id + ")", Logger, ThreadPriority.Normal);
      _queue.EnqueueTask(ConnectToServices);
    }

    #endregion

    #region Services

    /// <summary>Logic to connect to the auto-route query and auto-routing services.</summary>
    private void ConnectToServices()
    {
      // If either connection throws, the exception is only logged and _initialised stays false. If
      // the first connection succeeded, _queryService stays assigned but is never used.
      try
      {
        _queryService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IAutoRouteQueryServiceCallback, AutoRouteQueryServiceCallback>(
          new AutoRouteQueryServiceCallback(this));

        _routingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, AutoRoutingServiceCallback>(
          new AutoRoutingServiceCallback(this));

        _initialised = true;
      }
      catch (Exception ex)
      {
        Logger.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
      }
    }

    #region Service callbacks

    /// <summary>
    /// Receives query-service notifications and forwards them to the owning function; every handler
    /// logs and swallows its own exceptions so a fault never reaches the service.
    /// </summary>
    private class AutoRouteQueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IAutoRouteQueryServiceCallback
    {
      private readonly AutoRoutingTriggerSwitchAssignerFunction _function;

      public AutoRouteQueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction function)
      {
        _function = function;
      }

      void IAutoRouteQueryServiceCallback.ProcessMessage(MsgEventArgs e)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.ProcessMessage");
          _function.SendMessage(e);
        }
        catch (Exception ex)
        {
          Logger.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", ex));
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }

      void IAutoRouteQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndAutoRoutes[] matchingSubjects)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleQueryResults");
          // Uses only the first subject and the first match's routes. An empty collection or array
          // throws here and is logged, leaving the previous subject and routes in place.
          Subject subject = subjects.ToArray()[0];
          _function.SetAutoRoutingSubject(subject, matchingSubjects[0].AutoRoutes);
        }
        catch (Exception ex)
        {
          Logger.TraceEvent(TraceEventType.Error, 0, string.Format("HandleQueryResults: Encountered exception: {0}", ex));
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }

      void IAutoRouteQueryServiceCallback.HandleRefreshedResults(SubjectAndAutoRoutes[] matchingSubjects)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRefreshedResults");
          // Only the first refreshed entry's routes are used; an empty array changes nothing.
          SubjectAndAutoRoutes firstOrDefault = matchingSubjects.FirstOrDefault();
          if (firstOrDefault != null)
          {
            _function.RebuildAutoRoutes(firstOrDefault.AutoRoutes);
          }
        }
        catch (Exception ex)
        {
          Logger.TraceEvent(TraceEventType.Error, 0, string.Format("HandleRefreshedResults: Encountered exception: {0}", ex));
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }

      void IAutoRouteQueryServiceCallback.HandleRemovedResults(SubjectAndAutoRoutes[] matchingSubjects)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRemovedResults");
          // Any removal notification clears the routes, whatever the array contains.
          _function.ClearAutoRoutes();
        }
        catch (Exception ex)
        {
          Logger.TraceEvent(TraceEventType.Error, 0, string.Format("HandleRemovedResults: Encountered exception: {0}", ex));
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }
    }

    /// <summary>
    /// Receives routing-service notifications; only messages arrive here and they are passed to
    /// SendMessage.
    /// </summary>
    private class AutoRoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
    {
      private readonly AutoRoutingTriggerSwitchAssignerFunction _function;

      public AutoRoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction function)
      {
        _function = function;
      }

      void IRoutingServiceCallback.ProcessMessage(MsgEventArgs e)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("AutoRoutingServiceCallback.ProcessMessage");
          _function.SendMessage(e);
        }
        catch (Exception ex)
        {
          Logger.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", ex));
        }
        finally
        {
          ThreadManager.ClearDebugName();
        }
      }
    }

    #endregion

    #endregion

    #region Properties

    private Subject AutoRoutingSubject
    {
      get { return _autoRoutingSubject; }
      set { _autoRoutingSubject = value; }
    }

    private AutoRoute[] AutoRoutes
    {
      get { return _autoRoutes; }
      set { _autoRoutes = value; }
    }

    /// <summary>Include subject name in the 'active' legend? True/false.</summary>
    public bool IncludeRoutingSubjectNameInLegend
    {
      get { return _includeRoutingSubjectNameInLegend; }
      set { _includeRoutingSubjectNameInLegend = value; }
    }

    #endregion

    protected override void TriggerInput()
    {
      if (!_initialised)
      {
        return;
      }

      // The local copy means the queued task sends the routes held at trigger time, even if
      // AutoRoutes is cleared or replaced before the task runs.
      var autoRoutes = AutoRoutes;
      if (autoRoutes != null)
      {
        // A copy of the routes is passed with int.MinValue, the same value given to the routing
        // service's StartSession.
        _queue.EnqueueTask(() => 
          _routingService.AccessService(
            service => service.MakeAutoRoute(autoRoutes.ToArray(), int.MinValue)));
      }
    }

    #region Internal functions

    /// <summary>
    /// On the queue: null or empty subjects disable the function. Otherwise a query session starts
    /// first, then a routing session. If the query session is refused, the function is disabled and
    /// the routing session is never started. Query results later arrive through HandleQueryResults.
    /// </summary>
    public void CloneIcon(SubjectCollection subjects)
    {
      if (!_initialised)
      {
        return;
      }

      _queue.EnqueueTask(() =>
      {
        if (!HasSubjects(subjects))
        {
          DisableFunction();
          return;
        }

        try
        {
          // AccessService hands back the lambda's bool, so false here skips the routing session.
          if (!_queryService.AccessService(service =>
          {
            if (!service.StartSession(subjects))
            {
              DisableFunction();
              return false;
            }
            return true;
          }))
          {
            return;
          }

          _routingService.AccessService(service =>
          {
            if (!service.StartSession(subjects, int.MinValue))
            {
              DisableFunction();
            }
          });
        }
        catch (Exception ex)
        {
          // Only the exception message is logged here, unlike ConnectToServices, which logs the
          // whole exception.
          Logger.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", ex.Message);
        }
      });
    }

    private static bool HasSubjects(SubjectCollection subjects)
    {
      return subjects != null && subjects.Count > 0;
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Captures the subject now but looks up its name later on the queue. If the name comes back
    /// null, the error is logged and validity and legends are left unchanged.
    /// </summary>
    private void EnableFunction()
    {
      Subject subject = AutoRoutingSubject;
      if (subject == null)
        return;

      _queue.EnqueueTask(() =>
      {
        _queryService.AccessService(service =>
        {
          string subjectName = service.GetSubjectName(subject);
          if (subjectName == null)
          {
            Logger.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
            return false;
          }

          var legendCompactor = new AutoRoutingLegendCompactor(subjectName);

          // With the flag false the legends become {"AuRt", "Auto-route"}; with it true the second
          // legend is "Auto-route" followed by the compactor's text for the subject name.
          string legend = (IncludeRoutingSubjectNameInLegend ? string.Format("{0} {1}", ActiveLegendText, legendCompactor) : ActiveLegendText);

          SetValidity(true);
          ReplaceLegends(new[] { TriggerLegend, legend }, true);
          return true;
        });
      });
    }

    /// <summary>
    /// Runs on the calling thread. It is reached from queued tasks, from ClearAutoRoutes via the
    /// queue, and directly from the callback paths through SetAutoRoutingSubject and
    /// RebuildAutoRoutes.
    /// </summary>
    private void DisableFunction()
    {
      SetValidity(false);
      ReplaceLegends(AutoRouteLegends, true);
    }

    /// <summary>
    /// Called on the callback thread; a null subject disables the function without touching the
    /// stored routes.
    /// </summary>
    private void SetAutoRoutingSubject(Subject subject, IEnumerable<AutoRoute> newAutoRoutes)
    {
      AutoRoutingSubject = subject;
      if (AutoRoutingSubject == null)
      {
        DisableFunction();
        return;
      }

      // Rebuild auto-route collection
      RebuildAutoRoutes(newAutoRoutes);
    }

    private void RebuildAutoRoutes(IEnumerable<AutoRoute> autoRoutes)
    {
      // The sequence is copied into a new array; an empty sequence disables the function, and any
      // non-empty one queues EnableFunction.
      AutoRoutes = autoRoutes.ToArray();

      if ((AutoRoutes == null) || (AutoRoutes.Length == 0))
      {
        DisableFunction();
        return;
      }

      EnableFunction();
    }

    private void ClearAutoRoutes()
    {
      // Cleared at once rather than on the queue, so a trigger pressed before the queued disable
      // runs finds null and sends nothing.
      AutoRoutes = null;
      _queue.EnqueueTask(DisableFunction);
    }

    #endregion
  }

  /// <summary>Output function that produces control values used to implement auto-routing.</summary>
  internal sealed class AutoRoutingControlAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
  {
    /// <summary>
    /// Built with input and output validity NotPresent and switch-value display units; it has no
    /// state of its own.
    /// </summary>
    public AutoRoutingControlAssignerFunction(string text)
      : base(text, AssignerRegularity.Switch, 0, 0, DisplayAs.Decimal, null, InputValidity.NotPresent, OutputValidity.NotPresent, DisplayUnits.SwitchValue, LedColourType.Simple, true)
    {
    }

    /// <summary>Process new input data.</summary>
    protected override void Input(ValueEventArgs e)
    {
      // Only routing-config arguments are accepted; any other ValueEventArgs type throws
      // ArgumentException.
      var args = e as RoutingConfigValueEventArgs;
      if (args == null)
      {
        throw new ArgumentException("Expected RoutingConfigValueEventArgs args", "e");
      }

      // Subscribers are notified before the same arguments are sent to the displays.
      OnRoutingConfigReceived(args);
      this.SendToDisplays(args);
    }

    public event EventHandler<RoutingConfigValueEventArgs> activeVariableAndlastLog;

    private void OnRoutingConfigReceived(RoutingConfigValueEventArgs args)
    {
      // Copying the delegate first keeps a handler that unsubscribes between the null check and
      // the call from causing a null invocation.
      var handler = activeVariableAndlastLog;
      if (handler != null)
      {
        handler(this, args);
      }
    }
  }
}
