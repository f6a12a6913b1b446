/*
 * Hooks one output action, found by cue id and action index, by replacing its DoFire callback with
 * this module's own. Each fire pulses this module's event status on a thread-pool task and then
 * passes the value on to the saved original callback. Build looks the action up through the
 * EventManager's IOActionProvider, and Destroy puts the original callback back. Memento and
 * settings configuration both go through ProcessVector, which rebuilds only when the cue or index
 * changes.
 */
namespace EventManagement;

using PRIRORA.Severity;
using ProtoBuf;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.ConsoleIO;
using OutputActionLib = PRIRORA.TalbeVik.OutputActionLib.OutputAction;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;

internal class DialogEditorDirectoryManager : EventSourceHost
{
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("CueOutputActionEventSourceHost");
    protected int cueId;
    protected int actionIndex;
    protected OutputActionLib outputAction;
    /// <summary>
    /// This is the callback the action had before this module replaced it; Destroy restores it and
    /// clears this field.
    /// </summary>
    private OutputActionLib.DoFireFn originalDoFire;
    /// <summary>
    /// Shared by real fires and InvokeTest, so both take the same path through HandleFire.
    /// </summary>
    private readonly Action<int?> fireHandler;

    public DialogEditorDirectoryManager( int eventRoutingId
                                       , int parentRoutingId
                                       , SeverityTraceSource traceSource
                                       )
        : base(eventRoutingId, parentRoutingId, traceSource)
    {
        cueId = 0;
        actionIndex = 0;
        fireHandler = new Action<int?>(HandleFire);
    }

    protected override string DebugTracableTypeName
    {
        get
        {
            return "CueOutputActionEventSourceHost";
        }
    }

    public int ChangePane
    {
        get
        {
            return cueId;
        }
    }

    public int RemoveProcess
    {
        get
        {
            return actionIndex;
        }
    }

    /// <summary>
    /// Returns null when no provider is set, and Build then hooks nothing.
    /// </summary>
    protected OutputActionLib LookupOutputAction()
    {
        if (Singleton<EventManager>.Instance.IOActionProvider != null)
        {
            return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(cueId, actionIndex);
        }
        return null;
    }

    public override void Build()
    {
        Destroy();
        base.Build();
        outputAction = LookupOutputAction();
        if (outputAction != null)
        {
            // Destroy has put the callback back and cleared it, so rebuilding never captures this
            // module's own wrapper as the original, and a build against a different action keeps
            // that action's own callback.
            if (originalDoFire == null)
            {
                originalDoFire = outputAction.DoFire;
            }
            outputAction.DoFire = new OutputActionLib.DoFireFn(OnOutputActionFired);
        }
    }

    public override void Destroy()
    {
        // Only a hooked action gets its callback restored; when nothing was found, only the base
        // teardown runs.
        if (outputAction != null)
        {
            outputAction.DoFire = originalDoFire;
            outputAction = null;
            originalDoFire = null;
        }
        base.Destroy();
    }

    /// <summary>
    /// A null value makes HandleFire pulse the status but skip the original callback; a test with
    /// on set to false does nothing.
    /// </summary>
    public override void InvokeTest(bool on)
    {
        if (on)
        {
            fireHandler.Invoke(default(int?));
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread. It names the thread for debugging and clears the name in
    /// finally, even when the status update throws.
    /// </summary>
    private void ThreadCallback()
    {
        try
        {
            ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");
            // Sends a pulse rather than a bool, since a fire is a single occurrence with no off
            // state.
            SetCurrentStatus(new EventStatusPulseValueEventArgs());
        }
        catch (Exception e)
        {
            trace.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", e);
            // The exception is logged in every case and rethrown only when the process is set to
            // terminate on unhandled exceptions.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                throw;
            }
        }
        finally
        {
            ThreadManager.ClearDebugName();
        }
    }

    private void OnOutputActionFired(int value)
    {
        fireHandler.Invoke(new int?(value));
    }

    private void HandleFire(int? value)
    {
        // The status pulse is queued and not awaited, so it can run before or after the original
        // callback below.
        Task.Run(new Action(RunThreadCallback));
        // Values from real fires are passed on, so the output action still does its own work while
        // hooked.
        if (originalDoFire != null && value.HasValue)
        {
            originalDoFire.Invoke(value.Value);
        }
    }

    public void ProcessVector(int cueUniqueId, int outputActionIndex)
    {
        // With cue 5 and index 0 already set, a call with (5, 0) changes nothing, while (5, 1)
        // tears down and hooks the new action.
        if (cueId != cueUniqueId || actionIndex != outputActionIndex)
        {
            Destroy();
            cueId = cueUniqueId;
            actionIndex = outputActionIndex;
            Build();
        }
    }

    public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
    {
        base.ConfigureFromMemento(memento, owner);
        XmlFileSiteDirectoryManager cueOutputActionEventSourceHostMemento = memento as XmlFileSiteDirectoryManager;
        if (cueOutputActionEventSourceHostMemento != null)
        {
            ProcessVector(cueOutputActionEventSourceHostMemento.CheckDatabase, cueOutputActionEventSourceHostMemento.UnregisterStore);
        }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
    {
        base.ConfigureFromEventArgs(args, owner);
        CueEventSourceSettingsValueEventArgs cueArgs = args as CueEventSourceSettingsValueEventArgs;
        if (cueArgs != null)
        {
            ProcessVector(cueArgs.CueUniqueId, cueArgs.OutputActionIndex);
        }
    }

    public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
    {
        // Stores the cue and index; the event tally flag is always saved as false.
        return new XmlFileSiteDirectoryManager(m_eventRoutingId, m_parentRoutingId, cueId, actionIndex, SourceStatusIsIgnored);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
        return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, cueId, actionIndex, SourceStatusIsIgnored);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
    {
        // Zeroes the cue and index. A fresh module, whose ids start at 0, then sees no change in
        // ProcessVector and hooks no action.
        return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0, SourceStatusIsIgnored);
    }

    private void RunThreadCallback()
    {
        ThreadCallback();
    }

    /// <summary>
    /// The protobuf fields 1 and 2 hold the cue id and action index read back through CheckDatabase
    /// and UnregisterStore.
    /// </summary>
    [ProtoContract]
    public class XmlFileSiteDirectoryManager : EventSourceHostMemento
    {
        [ProtoMember(1)]
        private readonly int cueUniqueId;
        [ProtoMember(2)]
        private readonly int outputActionIndex;

        public XmlFileSiteDirectoryManager()
        {
        }

        public XmlFileSiteDirectoryManager(int eventRoutingId, int parentRoutingId, int cueUniqueId, int outputActionIndex, bool sourceStatusIsIgnored)
            : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
        {
            this.cueUniqueId = cueUniqueId;
            this.outputActionIndex = outputActionIndex;
        }

        public int CheckDatabase
        {
            get
            {
                return cueUniqueId;
            }
        }

        public int UnregisterStore
        {
            get
            {
                return outputActionIndex;
            }
        }
    }
}
