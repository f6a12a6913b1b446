/*
 * Sends a configured MIDI message when this destination fires while its status is a true bool.
 * Build creates the selrifen from the parent routing id and registers it in the local trigger IO
 * registry under this module's routing id. Destroy deregisters it with a matching range. The
 * message and the sendToAllChannels flag come from a memento or settings arguments and are written
 * back by CreateMemento and CollateEventArgs.
 */
namespace EventManagement;

using PRIRORA.NetworkTypes.EventManagement.Display;
using ProtoBuf;
using PRIRORA.UtilsLib;


using PRIRORA.Severity;
using PRIRORA.MidiIO;
using PRIRORA.ConsoleIO;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.EventManagement;
using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine.IO;

/// <summary>
/// Destination module that sends a MIDI message through its own selrifen when its event status
/// turns on. The selrifen exists only between Build and Destroy.
/// </summary>
internal class TeltanexLayoutDirectoryManager : EventDestinationHost
{
    private MidiSelriFen selriFen;
    private MidiMessage message;
    /// <summary>
    /// Defaults to true from the constructor until a configuration sets it.
    /// </summary>
    private bool sendToAllChannels;

    /// <summary>
    /// Fixed at true, so IsRoutable reports this module as routable even before Build has created
    /// the selrifen.
    /// </summary>
    private readonly bool isRoutable = true;

    public TeltanexLayoutDirectoryManager( int eventRoutingId
                                        , int parentRoutingId
                                        , SeverityTraceSource traceSource
                                        )
        : base(eventRoutingId, parentRoutingId, traceSource)
    {
        sendToAllChannels = true;
    }

    protected override string DebugTracableTypeName
    {
        get
        {
            return "MidiOutputEventDestinationHost";
        }
    }

    public override bool IsRoutable
    {
        get
        {
            return isRoutable;
        }
    }

    /// <summary>
    /// Returns null before the first Build and after Destroy, because the selrifen exists only between them.
    /// </summary>
    public override IRoutable GetRoutable()
    {
        return selriFen;
    }

    public override void Build()
    {
        Destroy();
        base.Build();
        selriFen = new MidiSelriFen(m_parentRoutingId);
        // Registered under the same sub-host id and routing id that Destroy uses to deregister.
        LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.PictureLayoutDirectoryManager, m_eventRoutingId) { Sources = new MidiSelriFen[] { selriFen } });
    }

    public override void Destroy()
    {
        // The range is keyed by routing id and the source, so deregistering needs the current
        // source; skipped when no source is currently registered.
        if (selriFen != null)
        {
            LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.PictureLayoutDirectoryManager, m_eventRoutingId) { Sources = new MidiSelriFen[] { selriFen } });
            selriFen = null;
        }
        base.Destroy();
    }

    protected override void Fire()
    {
        // Pulse or other non-bool statuses send nothing, and neither does a false bool.
        if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
        {
            MidiOutputActionEventArgs outargs = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
            // Fire before Build or after Destroy sends nothing, because the selrifen is null then.
            selriFen?.GenerateOutput(outargs);
        }

    }

    /// <summary>
    /// Sets the message and flag, marks the module as Loaded and does not rebuild; other memento
    /// types change nothing.
    /// </summary>
    public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
    {
        DriveEventArgsDirectoryManager driverMemento = memento as DriveEventArgsDirectoryManager;
        if (driverMemento != null)
        {
            message = driverMemento.ClearActivity;
            sendToAllChannels = driverMemento.DisableControl;
            CreationType = ModuleCreationType.Loaded;
        }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args,
                                                Event owner)
    {
        base.ConfigureFromEventArgs(args, owner);
        MidiEventDestinationSettingsValueEventArgs midiArgs = args as MidiEventDestinationSettingsValueEventArgs;
        if (midiArgs != null)
        {
            message = midiArgs.Message;
            sendToAllChannels = midiArgs.SendToAllChannels;
        }
    }

    public void SplitSolution(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType creationType)
    {
        // Undefined keeps the current creation type; any other value replaces it before the
        // settings are applied.
        if (creationType != ModuleCreationType.Undefined)
        {
            CreationType = creationType;
        }
        ConfigureFromEventArgs(args, owner);
    }

    public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
    {
        // The creation type is not stored, and a module configured from this memento is marked
        // Loaded instead.
        return new DriveEventArgsDirectoryManager(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
        // Unlike the memento, this carries the creation type along with the enabled flag and
        // current status.
        return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, message, sendToAllChannels, CreationType);
    }

    /// <summary>
    /// The protobuf fields 1 and 2 hold the message and the flag, read back through ClearActivity
    /// and DisableControl.
    /// </summary>
    [ProtoContract]
    public class DriveEventArgsDirectoryManager : EventDestinationHostMemento
    {
        [ProtoMember(1)]
        private readonly MidiMessage message;
        [ProtoMember(2)]
        private readonly bool sendToAllChannels;

        public DriveEventArgsDirectoryManager()
        {
        }

        public DriveEventArgsDirectoryManager(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
            : base(eventRoutingId, parentRoutingId)
        {
            this.message = message;
            this.sendToAllChannels = sendToAllChannels;
        }

        public MidiMessage ClearActivity
        {
            get
            {
                return message;
            }
        }

        public bool DisableControl
        {
            get
            {
                return sendToAllChannels;
            }
        }
    }
}
