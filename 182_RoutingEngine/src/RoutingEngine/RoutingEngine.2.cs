/*
 * The file holds the routing engine's bookkeeping types. A lock-guarded map links terminal slots
 * to assignments and drops a host's entries when its host ID is deallocated. Value types identify
 * slots and ports, and a chain container only accepts a node that consumes after one that
 * produces. A shared registry keys nodes by host ID and raises an event when one is added. A
 * static helper turns route steps into operations, creating them one at a time and stopping at the
 * first failure; the node base class keeps a usage count that is left out of equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using Result = PRIRORA.RoutingEngine.Result;
using Route = PRIRORA.RoutingEngine.Route;
using ConditionSetServerLayout = PRIRORA.RoutingEngine.Route.ConditionSetServerLayout;
using System.Text;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Maps each terminal slot to one assignment of type T. Every read and write locks the
    /// dictionary, because host deallocation arrives through an event and may run beside other
    /// calls.
    /// </summary>
    public class DirectorySettingsServerLayout<T>
    {
        private readonly Dictionary<DialogLayoutServerLayout, T> assignments = new Dictionary<DialogLayoutServerLayout, T>();

        /// <summary>
        /// Subscribing here means any slot whose terminal belongs to a deallocated host is removed
        /// automatically, with no explicit call from the owner.
        /// </summary>
        public DirectorySettingsServerLayout(NetManager netManager) { netManager.Hosts.HostIDDeallocated += OnHostIdDeallocated; }

        /// <summary>
        /// Registers an assignment and never overwrites one: a second call for the same slot throws
        /// ArgumentException and leaves the first assignment in place.
        /// </summary>
        public void DisconnectAspect(DialogLayoutServerLayout terminalSlot, T assignment)
        {
            lock (assignments)
            {
                if (assignments.ContainsKey(terminalSlot))
                {
                    throw new ArgumentException("An assignment has already been registered against the provided terminal slot", "terminalSlot");
                }
                assignments[terminalSlot] = assignment;
            }
        }

        /// <summary>
        /// The passed dictionary is handed to the helper together with the internal one while the
        /// lock is held, so no other member of this class sees the map part-way through.
        /// </summary>
        public void QuoteReference(Dictionary<DialogLayoutServerLayout, T> assignments)
        {
            lock (this.assignments)
            {
                ActivatorDesignerServerLayout.EnablePane(this.assignments, assignments);
            }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the slot has no assignment,
        /// so callers cannot tell a missing slot from a stored default.
        /// </summary>
        public T UncheckMethod(DialogLayoutServerLayout terminalSlot)
        {
            lock (assignments)
            {
                return assignments.TryGetValue(terminalSlot, out var assignment) ? assignment : default;
            }
        }

        /// <summary>
        /// Builds a new dictionary of the slots whose terminal equals the one given, so the caller
        /// can enumerate it after the lock is released.
        /// </summary>
        public Dictionary<DialogLayoutServerLayout, T> GenerateDockingPane(Terminal terminal)
        {
            lock (assignments)
            {
                return assignments.Where(pair => pair.Key.CopyBuilder.Equals(terminal)).ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }

        private void RemoveHostAssignments(HostID hostId)
        {
            lock (assignments)
            {
                // ToArray copies the matching keys first, because removing entries from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                foreach (var terminalSlot in assignments.Keys.Where(slot => slot.CopyBuilder.HostID == hostId).ToArray())
                {
                    assignments.Remove(terminalSlot);
                }
            }
        }

        private void OnHostIdDeallocated(object sender, HostIdAllocationEventArgs e)
        {
            RemoveHostAssignments(e.HostId);
        }
    }

    /// <summary>
    /// Identifies one slot on a terminal. Two values are equal when both the terminal and the slot
    /// number match, so it can serve as a dictionary key.
    /// </summary>
    public struct DialogLayoutServerLayout : INetDecoratable, IEquatable<DialogLayoutServerLayout>
    {
        private readonly Terminal terminal;
        private readonly short slot;

        public DialogLayoutServerLayout(Terminal terminal, short slot)
        {
            this.terminal = terminal;
            this.slot = slot;
        }

        public Terminal CopyBuilder
        {
            get { return terminal; }
        }

        public short CloneNetwork
        {
            get { return slot; }
        }

        public override string ToString()
        {
            return new StringBuilder().Append(CopyBuilder).Append("[").Append(CloneNetwork).Append("]").ToString();
        }

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return new StringBuilder().Append(CopyBuilder.ToDecoratedString(netManager, flags)).Append("[").Append(CloneNetwork).Append("]").ToString();
        }

        public bool Equals(DialogLayoutServerLayout other)
        {
            return CopyBuilder.Equals(other.CopyBuilder) && CloneNetwork == other.CloneNetwork;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is DialogLayoutServerLayout && Equals((DialogLayoutServerLayout)obj);
        }

        /// <summary>
        /// Multiplying by the prime 397 before the XOR spreads the terminal hash, so slots 1 and 2
        /// on one terminal land on different buckets.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (terminal.GetHashCode() * 397) ^ slot.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Describes one port: a terminal slot plus the protocol and address used on it. Instances
    /// cannot change after construction because every setter is private.
    /// </summary>
    public sealed class DialogSerializerServerLayout : IEquatable<DialogSerializerServerLayout>, INetDecoratable
    {
        private Terminal terminal;
        private short slotNumber;
        private CommunicationsProtocol protocol;
        private Address address;

        public DialogSerializerServerLayout(Terminal terminal, short slotNumber, CommunicationsProtocol protocol, Address address)
        {
            Terminal = terminal;
            SlotNumber = slotNumber;
            Protocol = protocol;
            Address = address;
        }

        public Terminal Terminal
        {
            get { return terminal; }
            private set { terminal = value; }
        }

        public short SlotNumber
        {
            get { return slotNumber; }
            private set { slotNumber = value; }
        }

        public CommunicationsProtocol Protocol
        {
            get { return protocol; }
            private set { protocol = value; }
        }

        public Address Address
        {
            get { return address; }
            private set { address = value; }
        }

        public bool Equals(DialogSerializerServerLayout other)
        {
            // The protocol is compared by reference, so two protocol objects with the same content
            // still make the ports unequal, while terminal, slot and address use value equality.
            return !ReferenceEquals(null, other) && Terminal.Equals(other.Terminal) && SlotNumber == other.SlotNumber && ReferenceEquals(Protocol, other.Protocol) && Address.Equals(other.Address);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DialogSerializerServerLayout);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = Terminal.GetHashCode();
                hash = (hash * 397) ^ SlotNumber.GetHashCode();
                hash = (hash * 397) ^ Protocol.GetHashCode();
                hash = (hash * 397) ^ Address.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            // The address is not part of the text, so two ports that differ only by address print
            // the same.
            return string.Format("{0}[{1}][{2}]", Terminal, SlotNumber, Protocol);
        }

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            return string.Format("{0}[{1}][{2}]", Terminal.ToDecoratedString(netManager, flags), SlotNumber, Protocol);
        }
    }

    /// <summary>
    /// Operation for a step whose CopyBitmap flag is set; it finds or creates a stream on the
    /// source host and appends it to the operation's stream list.
    /// </summary>
    internal sealed class CommandTreeServerLayout : DiskSettingsServerLayout
    {
        public CommandTreeServerLayout(TemplateListServerLayout context, ConditionSetServerLayout step) : base(context, step) { ExitActivator(); }

        /// <summary>
        /// Every return path sets State before returning, so callers can read the result from State
        /// as well as from the bool.
        /// </summary>
        protected override bool DisconnectAspect()
        {
            // The source host must resolve to a node, otherwise the step fails at once with
            // UnknownNode and no stream is looked for.
            var node = DisableWindow(UncheckMethod.Source.HostID);
            if (node == null)
            {
                State = Result.UnknownNode;
                return false;
            }
            // An existing stream for this node is reused first; a new one is only requested when
            // none is found.
            var stream = VectorInfoServerLayout.DisconnectAspect(node, UncheckMethod);
            if (stream == null)
            {
                // Only a PathSiteServerLayout node can create a stream, so any other node type
                // without an existing stream ends with UnknownStream.
                var pathSite = node as PathSiteServerLayout;
                if (pathSite == null)
                {
                    State = Result.UnknownStream;
                    return false;
                }
                // The new stream is requested under the local host ID, and a null reply is
                // reported as InsufficientResources.
                var hostId = QuoteReference.UncheckMethod.LocalID;
                stream = pathSite.CloseFunction.DeployIcon(hostId, UncheckMethod);
                if (stream == null)
                {
                    State = Result.InsufficientResources;
                    return false;
                }
            }
            // Reached with either the reused stream or the new one; the stream is recorded before
            // State becomes Ok.
            GenerateDockingPane.PrintStub(stream);
            State = Result.Ok;
            return true;
        }
    }

    /// <summary>
    /// Ordered chain of nodes, where each later node must be fed by the one before it; the last
    /// node is the chain's current end.
    /// </summary>
    internal sealed class ControlAttributeServerLayout : IEnumerable<DiskSetServerLayout>
    {
        private readonly List<DiskSetServerLayout> nodes = new List<DiskSetServerLayout>();

        public bool SearchPartition
        {
            get { return nodes.Count > 0; }
        }

        /// <summary>
        /// Null when the chain is empty, else the node most recently added.
        /// </summary>
        public DiskSetServerLayout DeployIcon
        {
            get
            {
                return nodes.Count == 0 ? null : nodes[nodes.Count - 1];
            }
        }

        /// <summary>
        /// Any node may start an empty chain. After that a node is added only if it is a consumer
        /// and the current last node is a producer. For example, once a producer is at the end, a
        /// node that is not a consumer returns false and the chain stays the same. The consumer's
        /// feeder link is not set here.
        /// </summary>
        public bool PrintStub(DiskSetServerLayout node)
        {
            if (nodes.Count > 0)
            {
                // A node that fails either check is not added, and false tells the caller the
                // chain is unchanged.
                var consumer = node as RegistryServerLayout;
                if (consumer == null)
                {
                    return false;
                }
                var producer = nodes[nodes.Count - 1] as ContextStackServerLayout;
                if (producer == null)
                {
                    return false;
                }
            }
            nodes.Add(node);
            return true;
        }

        public void DisconnectAspect()
        {
            nodes.Clear();
        }

        public IEnumerator<DiskSetServerLayout> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Exported with the Shared policy, so MEF gives every importer in a container the same
    /// instance and therefore the same node registry.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ReferenceConverterServerLayout
    {
        private readonly DeploymentHelperServerLayout<HostID, DeploymentEditorServerLayout> nodes = new DeploymentHelperServerLayout<HostID, DeploymentEditorServerLayout>();

        /// <summary>
        /// The private importing constructor means instances come only from MEF composition.
        /// </summary>
        [ImportingConstructor]
        private ReferenceConverterServerLayout() { }

        internal DeploymentHelperServerLayout<HostID, DeploymentEditorServerLayout> SearchPartition
        {
            get { return nodes; }
        }

        /// <summary>
        /// The Registered event fires only after the registry accepts the node under its
        /// SortReference key; a rejected node returns false and raises nothing.
        /// </summary>
        public bool DeployIcon(DeploymentEditorServerLayout node)
        {
            if (!SearchPartition.LoadPage(node.SortReference, node))
            {
                return false;
            }
            OnRegistered(new RegistrationEventArgs<HostID>(node.SortReference));
            return true;
        }

        /// <summary>
        /// Builds one operation per route step. On a failure, SortReference is called on each
        /// operation that reached Ok before it; the failing operation is not in the list, so
        /// nothing is called on it.
        /// </summary>
        internal Result PrintStub(Route route, TemplateListServerLayout context)
        {
            var result = DockingPaneInvokerServerLayout.EnablePane(context, route.AddToolbox, out var operations);
            if (result != Result.Ok)
            {
                foreach (var operation in operations)
                {
                    operation.SortReference();
                }
            }
            return result;
        }

        /// <summary>
        /// A fresh operation is created for each step that has DisconnectEmulator entries, and
        /// SortReference is called on it. Steps without entries are skipped, and the result is
        /// always Ok.
        /// </summary>
        internal Result DisconnectAspect(Route route, TemplateListServerLayout context)
        {
            foreach (var step in route.AddToolbox.Where(s => s.DisconnectEmulator.Any()))
            {
                DockingPaneInvokerServerLayout.LoadPage(context, step).SortReference();
            }
            return Result.Ok;
        }

        public event EventHandler<RegistrationEventArgs<HostID>> syncObjectCache;

        private void OnRegistered(RegistrationEventArgs<HostID> e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null dereference.
            var handler = syncObjectCache;
            handler?.Invoke(this, e);
        }
    }

    internal static class DockingPaneInvokerServerLayout
    {
        /// <summary>
        /// The out list is assigned before the loop, so it exists even on failure and then holds
        /// only the operations before the failing step. An empty step sequence returns Ok with an
        /// empty list.
        /// </summary>
        public static Result EnablePane(TemplateListServerLayout context, IEnumerable<ConditionSetServerLayout> steps, out List<DiskSettingsServerLayout> operations)
        {
            operations = new List<DiskSettingsServerLayout>();
            // Select is lazy, so operations are built one at a time and returning at the first
            // failure means later steps are never built.
            foreach (var operation in steps.Select(step => LoadPage(context, step)))
            {
                if (operation.State != Result.Ok)
                {
                    return operation.State;
                }
                operations.Add(operation);
            }
            return Result.Ok;
        }

        public static DiskSettingsServerLayout LoadPage(TemplateListServerLayout context, ConditionSetServerLayout step)
        {
            // CopyBitmap chooses the operation type: true gives a CommandTreeServerLayout, false a
            // TemplateHelperServerLayout.
            return step.CopyBitmap ? new CommandTreeServerLayout(context, step) : (DiskSettingsServerLayout)new TemplateHelperServerLayout(context, step);
        }
    }

    /// <summary>
    /// Base node in a stream: it records which server and node carry which signal between two
    /// addresses, plus a usage count. The count is not part of equality or hashing.
    /// </summary>
    public abstract class DiskSetServerLayout : IEquatable<DiskSetServerLayout>, INetDecoratable, ComponentResolverServerLayout
    {
        private HostID serverId;
        private HostID nodeId;
        private Signals signal;
        private Address source;
        private Address destination;
        private short usageCount;

        public abstract object DeepClone();

        protected DiskSetServerLayout(HostID serverId, HostID nodeId, Signals signal, Address source, Address destination)
        {
            ServerId = serverId;
            NodeID = nodeId;
            Signal = signal;
            Source = source;
            Destination = destination;
        }

        public HostID ServerId
        {
            get { return serverId; }
            private set { serverId = value; }
        }

        public HostID NodeID
        {
            get { return nodeId; }
            private set { nodeId = value; }
        }

        public Signals Signal
        {
            get { return signal; }
            private set { signal = value; }
        }

        public Address Source
        {
            get { return source; }
            private set { source = value; }
        }

        public Address Destination
        {
            get { return destination; }
            private set { destination = value; }
        }

        public short UsageCount
        {
            get { return usageCount; }
            private set { usageCount = value; }
        }

        internal bool QuotePath()
        {
            // unchecked makes the short wrap even when the build checks for overflow, so an
            // increment from 32767 gives -32768 rather than throwing.
            unchecked { ++UsageCount; }    //  Wrap
            return true;
        }

        /// <summary>
        /// Refuses to go below zero: with a count of 1 the first call brings it to 0 and returns
        /// true, and the next call returns false without changing it.
        /// </summary>
        internal bool RegisterBitmap()
        {
            if (UsageCount == 0)
            {
                return false;
            }
            unchecked { --UsageCount; }    //  Wrap
            return true;
        }

        /// <summary>
        /// Compares only server, node, signal, source and destination, so two nodes with different
        /// usage counts are still equal and hash alike.
        /// </summary>
        public bool Equals(DiskSetServerLayout other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            return other.ServerId.Equals(ServerId) && other.NodeID.Equals(NodeID) && other.Signal == Signal && other.Source == Source && other.Destination == Destination;
        }

        public override bool Equals(object other)
        {
            // Requires the exact same runtime type, so instances of two subclasses with equal
            // fields are never equal through object.Equals.
            if (ReferenceEquals(null, other) || other.GetType() != GetType()) return false;
            return Equals((DiskSetServerLayout)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = ServerId.GetHashCode();
                hash = (hash * 397) ^ NodeID.GetHashCode();
                hash = (hash * 397) ^ Signal.GetHashCode();
                hash = (hash * 397) ^ Source.GetHashCode();
                hash = (hash * 397) ^ Destination.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format("Node {0} streams {1}", NodeID, Signal);
        }

        /// <summary>
        /// The node ID is shown as the domain name found for its address, not as the raw ID.
        /// </summary>
        public virtual string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var domainName = netManager.Domains.Lookup(new Address(NodeID));
            return string.Format("Node {0} streams {1}", domainName, Signal);
        }
    }

    /// <summary>
    /// Node that both consumes and produces, so it can take any position in a chain. It carries an
    /// rx and a tx port on the same host.
    /// </summary>
    public class ViewInvokerServerLayout : DiskSetServerLayout, RegistryServerLayout, ContextStackServerLayout, IEquatable<ViewInvokerServerLayout>
    {
        private ContextStackServerLayout feeder;
        private DialogSerializerServerLayout rx;
        private DialogSerializerServerLayout tx;

        /// <summary>
        /// The node ID, source and destination come from the rx port's host and the rx and tx
        /// addresses. The base constructor runs before the check below, so a host mismatch throws
        /// only after the base fields are set.
        /// </summary>
        public ViewInvokerServerLayout(HostID serverId, Signals signal, DialogSerializerServerLayout rxProfile, DialogSerializerServerLayout txProfile) : base(serverId, rxProfile.Terminal.HostID, signal, rxProfile.Address, txProfile.Address)
        {
            var terminal = rxProfile.Terminal;
            if (terminal.HostID != txProfile.Terminal.HostID)
            {
                throw new ArgumentException("Host ID of tx port does not match that of the rx port.", "txProfile");
            }
            Rx = rxProfile;
            Tx = txProfile;
        }

        /// <summary>
        /// The feeder link is reached only through the RegistryServerLayout interface and stays
        /// null until something assigns it.
        /// </summary>
        ContextStackServerLayout RegistryServerLayout.ListFile
        {
            get { return feeder; }
            set { feeder = value; }
        }

        public DialogSerializerServerLayout Rx
        {
            get { return rx; }
            private set { rx = value; }
        }

        public DialogSerializerServerLayout Tx
        {
            get { return tx; }
            private set { tx = value; }
        }

        public bool Equals(ViewInvokerServerLayout other)
        {
            return base.Equals(other) && Rx.Equals(other.Rx) && Tx.Equals(other.Tx);
        }

        public override bool Equals(object other)
        {
            return Equals(other as ViewInvokerServerLayout);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = base.GetHashCode();
                hash = (hash * 397) ^ Rx.GetHashCode();
                hash = (hash * 397) ^ Tx.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format(" {0} from {1} to {2}", base.ToString(), Rx, Tx);
        }

        public override string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            var builder = new StringBuilder(base.ToDecoratedString(netManager, flags)).Append(" from ").Append(Rx.ToDecoratedString(netManager, flags)).Append(" to ")
                .Append(Tx.ToDecoratedString(netManager, flags));
            // With ShowReferences the feeder is shown as well; "none" is printed when there is no
            // feeder or it is not a DiskSetServerLayout.
            if (flags.HasBitFlag(DecoratedStringFlags.ShowReferences))
            {
                var node = ((RegistryServerLayout)this).ListFile as DiskSetServerLayout;
                var origin = node != null ? node.ToDecoratedString(netManager, DecoratedStringFlags.Plain) : "none";
                builder.Append("[fed by: ").Append(origin).Append("]");
            }
            return builder.ToString();
        }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly, so the clone shares the same Rx, Tx and
        /// feeder objects and starts with the same usage count.
        /// </summary>
        public override object DeepClone()
        {
            return MemberwiseClone();
        }
    }
}
