/*
 * Watches one network function through assigner controls and reports its event status as on while
 * any control shows a lit LED. When ignoreRegular is set, it watches every regular of the
 * function's regularity. Both configuration paths, memento and settings arguments, set the
 * function id, display name and ignoreRegular flag and then call Build. Build first calls Destroy,
 * then creates and assigns the controls under syncRoot. OnDisplayChanged tracks which controls are
 * lit, and CreateMemento and CollateEventArgs write the same three fields back out.
 */
namespace EventManagement;

using PRIRORA.Severity;

using ProtoBuf;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;
using System.Collections.Generic;
using PRIRORA.AssignerLib;

#nullable enable
internal class BitmapProviderDirectoryManager : EventSourceHost
{
    /// <summary>
    /// Serves as the trace type name and as the prefix of each control id, so regular 3 yields the
    /// id "FunctionEventSourceHost3".
    /// </summary>
    private const string TypeName = "FunctionEventSourceHost";
    /// <summary>
    /// Stays null until configured; while it is null, Build creates no controls.
    /// </summary>
    protected NetworkFunctionId? networkFunctionId;
    protected string? displayName;
    protected bool ignoreRegular;
    /// <summary>
    /// Holds the controls made by the last Build; Destroy unhooks them and empties the list.
    /// </summary>
    protected List<EventAssignerControl> controls = new();
    /// <summary>
    /// Holds the ids of controls whose last display update was not Off; a non-zero count is what
    /// turns the status on.
    /// </summary>
    protected List<ControlId> activeControlIds = new List<ControlId>();
    /// <summary>
    /// Guards controls and activeControlIds, which Build, Destroy and display callbacks can reach
    /// from different threads.
    /// </summary>
    private object syncRoot = new object();

    public BitmapProviderDirectoryManager( int eventRoutingId
                                           , int parentRoutingId
                                           , SeverityTraceSource traceSource
                                           )
        : base(eventRoutingId, parentRoutingId, traceSource)
    {
    }

    protected override string DebugTracableTypeName
    {
        get
        {
            return TypeName;
        }
    }

    public override void Build()
    {
        // Destroy takes syncRoot itself, so it runs before this method's own lock rather than
        // inside it.
        Destroy();
        base.Build();
        //this can be invoked from multiple threads, so lock around the non-thread safe parts.
        lock (syncRoot)
        {
            // A function whose regularity or location is Undefined cannot be assigned, so no
            // controls are made for it.
            if (networkFunctionId is not null && networkFunctionId.Regularity != AssignerRegularity.Undefined && networkFunctionId.Location != AssignerFunctionLocation.Undefined)
            {
                // If ignore regulars is checked then generate one terminal for each regular,
                // otherwise just use the function's regular.
                int regular = networkFunctionId.Regular;
                // With ignoreRegular false and a regular of 2, this is just [2], giving one
                // control; with it true, one control is made per regular that AllRegulars returns.
                var regulars = ignoreRegular ? AssignerRegularityHelper.AllRegulars(networkFunctionId.Regularity) : new[] { regular };
                foreach (int reg in regulars)
                {
                    // Copies name, regularity, index and location and swaps in the loop's regular,
                    // so each control is bound to its own regular.
                    var functionId = ignoreRegular ? new NetworkFunctionId(networkFunctionId.Name, networkFunctionId.Regularity, reg, networkFunctionId.Index, networkFunctionId.Location) : networkFunctionId;
                    // Every control uses the OnBit regularity and this module's routing ids; only
                    // the id suffix tells controls apart.
                    var control = new EventAssignerControl(new ControlId($"{TypeName}{reg}", AssignerRegularity.OnBit, m_eventRoutingId, m_parentRoutingId));
                    // Subscribed before AssignById so that updates arriving after the assignment
                    // reach OnDisplayChanged.
                    control.DisplayChanged += OnDisplayChanged;
                    Assigner.TheAssigner.AssignById(control, functionId, networkFunctionId.Location);
                    controls.Add(control);
                }
            }
        }
    }

    public override void Destroy()
    {
        lock (syncRoot)
        {
            foreach (EventAssignerControl item in controls)
            {
                // Unsubscribing first stops a control being torn down from changing this module's
                // status.
                item.DisplayChanged -= OnDisplayChanged;
                item.PrepareForDestroy();
            }
            // Both lists are emptied so that a following Build starts with no stale ids or
            // controls.
            activeControlIds.Clear();
            controls.Clear();
        }
        base.Destroy();
    }

    private void OnDisplayChanged(object sender, ValueEventArgs args)
    {
        // Arguments that are not LED values count as off.
        LedValueEventArgs newLedState = args as LedValueEventArgs;
        bool isOn = newLedState != null && newLedState.LedStatus != LedStatus.Off;
        if (sender is AssignableControl control)
        {
            lock (syncRoot)
            {
                // Removing before the conditional add keeps each id at most once. For example, two
                // On updates from one control leave a count of 1, and a later Off from it drops
                // the count to 0, so the status becomes False.
                activeControlIds.Remove(control.Id);
                if (isOn)
                {
                    activeControlIds.Add(control.Id);
                }
                SetCurrentStatus(activeControlIds.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }
        }
        else if (sender is BitmapProviderDirectoryManager)
        {
            // Reached from InvokeTest, where the sender is this module; the status follows the
            // test value directly and the active list is left untouched.
            SetCurrentStatus(isOn ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }
    }

    public override void InvokeTest(bool on)
    {
        OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
    }

    public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento,
                                              Event owner)
    {
        base.ConfigureFromMemento(memento, owner);
        // Mementos of any other type leave the function settings and controls as they were.
        ResourceSetDirectoryManager? eventArgs = memento as ResourceSetDirectoryManager;
        if (eventArgs is not null)
        {
            // CloneToolbox is null when no name was stored; Build then creates nothing.
            networkFunctionId = eventArgs.CloneToolbox;
            displayName = eventArgs.RegisterAssistant;
            ignoreRegular = eventArgs.ExitDirectory;

            Build();
        }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args,
                                                Event owner)
    {
        base.ConfigureFromEventArgs(args, owner);
        // Other argument types leave the function settings and controls unchanged.
        FunctionEventSourceSettingsValueEventArgs? FnArgs = args as FunctionEventSourceSettingsValueEventArgs;
        if (FnArgs is not null)
        {
            networkFunctionId = FnArgs.FunctionId;
            displayName = FnArgs.DisplayName;
            ignoreRegular = FnArgs.IgnoreRegular;
            Build();
        }
    }

    public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento?
        CreateMemento()
    {
        // Unlike CollateEventArgs, this carries no enabled flag or current status.
        return new ResourceSetDirectoryManager(m_eventRoutingId, m_parentRoutingId, networkFunctionId,
                                         displayName, ignoreRegular, SourceStatusIsIgnored,
                                         SourceIsEventTally);
    }

    public override EventModuleSettingsValueEventArgs? CollateEventArgs()
    {
        return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                                                             IsEnabled, CurrentStatusBool,
                                                             networkFunctionId, displayName, ignoreRegular,
                                                             SourceStatusIsIgnored,
                                                             SourceIsEventTally);
    }

    /// <summary>
    /// The protobuf field numbers 1–7 identify the stored values; renumbering them would stop
    /// earlier data from reading back into the same fields.
    /// </summary>
    [ProtoContract]
    public class ResourceSetDirectoryManager : EventSourceHostMemento
    {
        [ProtoMember(1)]
        private readonly string? name;
        [ProtoMember(2)]
        private readonly AssignerRegularity regularity;
        [ProtoMember(3)]
        private readonly int regular;
        [ProtoMember(4)]
        private readonly int index;
        [ProtoMember(5)]
        private readonly AssignerFunctionLocation location;
        [ProtoMember(6)]
        private readonly string? functionDisplayName;
        [ProtoMember(7)]
        private readonly bool functionIgnoreRegular;

        /// <summary>
        /// The parameterless constructor lets protobuf-net create the instance before filling in
        /// its fields.
        /// </summary>
        public ResourceSetDirectoryManager()
        {
        }

        /// <summary>
        /// Flattens the function id into separate fields. A null id is stored as a null name,
        /// Undefined regularity and location, and zeros.
        /// </summary>
        public ResourceSetDirectoryManager(int eventRoutingId, int parentRoutingId, NetworkFunctionId? functionId,
                                           string? displayName, bool ignoreRegular, bool sourceStatusIsIgnored,
                                           bool sourceIsEventTally)
            : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
        {
            name = functionId?.Name;
            regularity = functionId?.Regularity ?? AssignerRegularity.Undefined;
            regular = functionId?.Regular ?? 0;
            index = functionId?.Index ?? 0;
            location = functionId?.Location ?? AssignerFunctionLocation.Undefined;
            functionDisplayName = displayName;
            functionIgnoreRegular = ignoreRegular;
        }

        /// <summary>
        /// Builds a new id on each call; a null name maps back to null, matching a null id passed
        /// to the constructor.
        /// </summary>
        public NetworkFunctionId? CloneToolbox
        {
            get
            {
                if (name == null)
                {
                    return null;
                }

                return new NetworkFunctionId(name,
                                             regularity,
                                             regular,
                                             index,
                                             location);
            }
        }

        public string? RegisterAssistant
        {
            get
            {
                return functionDisplayName;
            }
        }

        public bool ExitDirectory
        {
            get
            {
                return functionIgnoreRegular;
            }
        }
    }
}
#nullable disable
