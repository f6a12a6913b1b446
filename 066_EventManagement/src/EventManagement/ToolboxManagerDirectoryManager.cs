/*
 * Defines a destination host that does nothing: the constructor passes zero routing ids and a null
 * trace source, and Build, Fire and both configure methods are empty. The memento and settings
 * methods return null, so no state is saved or copied. The nested memento keeps a user key under
 * protobuf field 1, but no method of the host reads or writes it.
 */
namespace EventManagement;

using PRIRORA.ConsoleIO;
using System;

using PRIRORA.UtilsLib;

using PRIRORA.Severity;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;
using ProtoBuf;
using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;

internal class ToolboxManagerDirectoryManager : EventDestinationHost
{
    //NOTE: these aren't getting used at the moment, no UserKeyTally support.  
    [Obsolete("UserKeyTallyEventDestinationHost isn\'t used anymore")]
    public ToolboxManagerDirectoryManager()
        : base(0, 0, null)
    {
    }

    protected override string DebugTracableTypeName
    {
        get
        {
            return "UserKeyTallyEventDestinationHost";
        }
    }

    public override void Build()
    {
    }

    protected override void Fire()
    {
    }

    public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
    {
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
    {
    }

    public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
    {
        // Returns null, so nothing about this module is persisted.
        return null;
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
        return null;
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
    {
        // Returns null, so a duplicate receives no settings from this module.
        return null;
    }

    /// <summary>
    /// Stores a single user key, which is read back through QuoteBitmap.
    /// </summary>
    [ProtoContract]
    public class RegistryDirectoryManager : EventDestinationHostMemento
    {
        [ProtoMember(1)]
        private readonly int userKey;

        public RegistryDirectoryManager()
        {
        }

        public RegistryDirectoryManager(int eventRoutingId, int parentRoutingId, int userKey)
            : base(eventRoutingId, parentRoutingId)
        {
            this.userKey = userKey;
        }

        public int QuoteBitmap
        {
            get
            {
                return userKey;
            }
        }
    }
}
