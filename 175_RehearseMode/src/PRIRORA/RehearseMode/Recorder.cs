using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using RehearseMode;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// One recorder taking part in rehearse mode: its name, its user-facing number (0 means unnumbered),
    /// whether rehearse mode is engaged on it, the channel block it records and the inputs and outputs its
    /// host provides. Every recorder built and not yet disposed is registered in the recorder registry
    /// (<see cref="global::RehearseMode.RecorderRegistry"/>), which the rehearse-mode functions
    /// watch, and listed in <see cref="Recorders"/>. No file of the first commit holds this class; it is
    /// written from its callers, with the members they use.
    /// </summary>
    public sealed class Recorder : IDisposable
    {
        private static readonly global::RehearseMode.RecorderRegistry registry = new global::RehearseMode.RecorderRegistry();

        private readonly IProvidesRecorderIO recorderIO;
        private readonly object syncRoot = new object();
        private string name = string.Empty;
        private int recorderNumber;
        private bool rehearseModeEngaged;
        private int channelBlockId;
        private bool disposed;

        /// <summary>
        /// Builds recorders for the hosts that provide recorder I/O; the rehearse-mode engine exports it
        /// to the device drivers of the recorders.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class Factory
        {
            public Recorder BuildRecorder(IProvidesRecorderIO recorderIO)
            {
                return new Recorder(recorderIO, RecorderHostId.None);
            }
        }

        /// <summary>
        /// A recorder reached under the given host id (<see cref="PRIRORA.NetworkTypes.IODevice.RecorderHostId.None"/>
        /// for one that the factory builds).
        /// </summary>
        public Recorder(IProvidesRecorderIO recorderIO, RecorderHostId recorderHostId)
        {
            if (recorderIO == null)
                throw new ArgumentNullException("recorderIO");
            if (recorderHostId == null)
                throw new ArgumentNullException("recorderHostId");
            this.recorderIO = recorderIO;
            RecorderHostId = recorderHostId;
            registry.Add(this);
            var handler = RecorderCreated;
            if (handler != null)
                handler(null, new RecorderEventArgs(this));
        }

        /// <summary>
        /// A copy of the recorders built and not yet disposed, in the order they were built.
        /// </summary>
        public static Recorder[] Recorders
        {
            get { return global::RehearseMode.RecorderRegistry.AllRecorders; }
        }

        public static event EventHandler<RecorderEventArgs> RecorderCreated;
        public static event EventHandler<RecorderEventArgs> RecorderRemoved;

        public string Name
        {
            get { return name; }
            set
            {
                var newName = value ?? string.Empty;
                lock (syncRoot)
                {
                    if (name == newName)
                        return;
                    name = newName;
                }
                var handler = NameChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler NameChanged;

        public RecorderHostId RecorderHostId { get; }

        public int RecorderNumber
        {
            get { return recorderNumber; }
            set
            {
                lock (syncRoot)
                {
                    if (recorderNumber == value)
                        return;
                    recorderNumber = value;
                }
                var handler = RecorderNumberChanged;
                if (handler != null)
                    handler(this, new IntValueEventArgs(value));
            }
        }

        public event EventHandler<IntValueEventArgs> RecorderNumberChanged;

        public bool RehearseModeEngaged
        {
            get { return rehearseModeEngaged; }
            set
            {
                lock (syncRoot)
                {
                    if (rehearseModeEngaged == value)
                        return;
                    rehearseModeEngaged = value;
                }
                var handler = RehearseModeEngagedChanged;
                if (handler != null)
                    handler(this, BoolValueEventArgs.GetBoolValueEventArgs(value));
            }
        }

        public event EventHandler<BoolValueEventArgs> RehearseModeEngagedChanged;

        /// <summary>
        /// The channel block the recorder records; 0 means none.
        /// </summary>
        public int ChannelBlockId
        {
            get { return channelBlockId; }
            set
            {
                lock (syncRoot)
                {
                    if (channelBlockId == value)
                        return;
                    channelBlockId = value;
                }
                var handler = ChannelBlockIdChanged;
                if (handler != null)
                    handler(this, new IntValueEventArgs(value));
            }
        }

        public event EventHandler<IntValueEventArgs> ChannelBlockIdChanged;

        public IEnumerable<Domain> Inputs
        {
            get { return recorderIO.Inputs; }
        }

        public IEnumerable<Domain> Outputs
        {
            get { return recorderIO.Outputs; }
        }

        public Domain GetInput(ushort zeroBasedIndex)
        {
            return recorderIO.GetInput(zeroBasedIndex);
        }

        public Domain GetOutput(ushort zeroBasedIndex)
        {
            return recorderIO.GetOutput(zeroBasedIndex);
        }

        /// <summary>
        /// The paths' record send and return pairs that the slots of the recorder's channel block hold.
        /// </summary>
        public IEnumerable<PairedIO> ChannelPairs
        {
            get { return SlotAssignment.Slots.Select(slot => slot.PathSendReturnComponentPair).Where(pair => pair != null); }
        }

        /// <summary>
        /// The components of a recorder input or output: the registered domain at the address when it is a
        /// component, else the registered components nested under it.
        /// </summary>
        public static IEnumerable<Domain> ResolveComponents(Address address)
        {
            var domains = RehearsalEnvironment.DomainsManager;
            var domain = domains.GetDomain(address);
            if (domain == null)
                return Enumerable.Empty<Domain>();
            return new[] { domain }.Concat(domains.GetNestedDomains(address)).Where(nested => nested.Address.IsComponent);
        }

        /// <summary>
        /// The rehearsal slots of the recorder's channel block, in order (the slot allocator sets them).
        /// </summary>
        internal RecorderSlotAssignment SlotAssignment { get; } = new RecorderSlotAssignment();

        internal sealed class RecorderSlotAssignment
        {
            public RehearsalSlot[] Slots { get; set; } = new RehearsalSlot[0];
        }

        /// <summary>
        /// Routes each of its slots that holds a path's record send and return with the recorder's I/O at the
        /// slot's position: the send to the recorder's output, the recorder's input to the return (as the recorder
        /// routers pair them), through the program's router.
        /// </summary>
        public void MakeRoutes()
        {
            var pairs = SlotPairs(true).ToArray();
            if (pairs.Length == 0)
                return;
            var sources = pairs.SelectMany(pair => new[] { pair.Item2.Output, pair.Item1.Input });
            var destinations = pairs.SelectMany(pair => new[] { pair.Item1.Output, pair.Item2.Input });
            var results = Router.Instance.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(sources, destinations)
            {
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, ReplaceMode.All, true)
            });
            if (results.Any(result => result != Result.Ok))
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Recorder \"{0}\": errors making send and return routes: {1}.", this, string.Join(", ", results));
        }

        /// <summary>
        /// Unmakes the routes to its slots' destinations: the recorder's outputs and the paths' returns.
        /// </summary>
        public void ClearDestinations()
        {
            Unmake(SlotPairs(false).SelectMany(pair => pair.Item2 == null ? new[] { pair.Item1.Output } : new[] { pair.Item1.Output, pair.Item2.Input }));
        }

        /// <summary>
        /// Unmakes the routes to its slots' destinations, then those from their sources.
        /// </summary>
        public void ClearAll()
        {
            ClearDestinations();
            Unmake(SlotPairs(false).SelectMany(pair => pair.Item2 == null ? new[] { pair.Item1.Input } : new[] { pair.Item2.Output, pair.Item1.Input }));
        }

        private static void Unmake(IEnumerable<Address> addresses)
        {
            foreach (var address in addresses)
                Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(address, caller: "Recorder");
        }

        public Tuple<PairedIO, PairedIO>[] GetRecorderAndChannelBlockPairedIoCollection()
        {
            return SlotPairs(false).ToArray();
        }

        /// <summary>
        /// The recorder's I/O pair at each slot's position with the slot's send and return pair (null when the
        /// slot holds none; left out when pairedOnly), where the recorder has I/O at that position.
        /// </summary>
        private IEnumerable<Tuple<PairedIO, PairedIO>> SlotPairs(bool pairedOnly)
        {
            var slots = SlotAssignment.Slots;
            for (ushort index = 0; index < slots.Length; index++)
            {
                var recorderPair = recorderIO.AddCommand(index);
                var slotPair = slots[index].PathSendReturnComponentPair;
                if (recorderPair != null && (slotPair != null || !pairedOnly))
                    yield return Tuple.Create(recorderPair, slotPair);
            }
        }

        /// <summary>
        /// Takes the recorder out of the registry; the recorder I/O stays with its owner.
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                if (disposed)
                    return;
                disposed = true;
            }
            registry.Remove(this);
            var handler = RecorderRemoved;
            if (handler != null)
                handler(null, new RecorderEventArgs(this));
        }

        public override string ToString()
        {
            return RecorderNumber == 0 ? Name : string.Format("{0} ({1})", Name, RecorderNumber);
        }
    }
}
