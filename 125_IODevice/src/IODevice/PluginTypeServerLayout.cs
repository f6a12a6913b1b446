using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;

using System.Collections.Generic;
using System.Linq;

using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Sub-assembly I/O wrapper for io devices
    /// </summary>
    public class PluginTypeServerLayout {
        #region Fields
        /// <summary>
        /// Owner the slots are created under; a slot address is nested in it using the IoSlotId
        /// value.
        /// </summary>
        private readonly SubHost host;
        private readonly Slot[] slots;
        private readonly MenuContextServerLayout[] inputs;
        private readonly MenuContextServerLayout[] outputs;
        private Slot inputSlot;
        private Slot outputSlot;
        #endregion Fields

        #region Initializer
        /// <summary>
        /// Create sub-assembly wrapper using existing slots
        /// </summary>
        /// <param name="host">Device owner</param>
        /// <param name="resolver">Builds the device I/O's of the slots</param>
        public PluginTypeServerLayout(SubHost host, ClientResolverServerLayout resolver) {
            this.host = host;

            // The property setters run inside the initializer, so both slots are set before
            // InputProfile and OutputProfile read them below.
            slots = new[] {
                InputSlot = FindOrCreateSlot(host, IoSlotId.Input),
                OutputSlot = FindOrCreateSlot(host, IoSlotId.Output),
            };

            // Inputs must be built after the slots are assigned; the profiles read InputSlot and
            // OutputSlot.
            inputs = resolver.BuildAddin(InputProfile);
            outputs = resolver.BuildAddin(OutputProfile);
        }

        /// <summary>
        /// Create sub-assembly wrapper using pre-exist refindex
        /// </summary>
        /// <param name="host">Device owner</param>
        /// <param name="inputRefIndex">RefId linkage of the inputs</param>
        /// <param name="outputRefIndex">RefId linkage of the outputs</param>
        /// <param name="signals">Wrapped assembly company component</param>
        /// <param name="firstSlot">First slot order</param>
        public PluginTypeServerLayout(SubHost host,
                                   ushort inputRefIndex,
                                   ushort outputRefIndex,
                                   Signals signals,
                                   ushort firstSlot = 1) {
            this.host = host;

            // This constructor always creates new slots and never looks for existing ones under
            // the host.
            slots = new[] {
                InputSlot = CreateSlot(host, IoSlotId.Input),
                OutputSlot = CreateSlot(host, IoSlotId.Output),
            };

            // Each layout is disposed right after its one build; inputs and outputs each use their
            // own ref index with the same signals and first slot.
            using (var layout = new MenuTreeServerLayout(inputRefIndex, signals, firstSlot))
                inputs = layout.BuildAddin(InputProfile);

            using (var layout = new MenuTreeServerLayout(outputRefIndex, signals, firstSlot))
                outputs = layout.BuildAddin(OutputProfile);
        }

        /// <summary>
        /// The slot number and the name both come from IoSlotId, so Input becomes slot 1 named
        /// "Input".
        /// </summary>
        private static Slot CreateSlot(SubHost host, IoSlotId slotId) => new Slot(host, (ushort)slotId, slotId.ToString()) {
            Arrangement = Arrangement.Output
        };

        private static Slot FindOrCreateSlot(SubHost host, IoSlotId slotId) {
            // Address search only; the nested address uses IoStyle.None, whatever the style of the
            // I/O under the slot.
            var address = host.Address.CreateNested((ushort)slotId, IoStyle.None);
            // Reuses a slot only when the address resolves to a Slot; any other domain type found
            // there is replaced by a new slot.
            return (host.Get(address) as Slot)
                      ?? CreateSlot(host, slotId);
        }
        #endregion Initializer

        #region Private properties
        /// <summary>
        /// A new profile is made on every read, so its slot is whatever InputSlot holds at that
        /// moment.
        /// </summary>
        private IoFamilyProfile InputProfile => new IoFamilyProfile(InputSlot, IoStyle.In);
        private IoFamilyProfile OutputProfile => new IoFamilyProfile(OutputSlot, IoStyle.Out);
        #endregion Private properties

        #region Public properties
        /// <summary>
        /// Returns sub-assembly's name
        /// </summary>
        public string CheckMenuItem => UpdateDisk.Name;

        /// <summary>
        /// Returns device I/O's with IoStyle.In type
        /// </summary>
        public IEnumerable<MenuContextServerLayout> NavigateDialog => inputs;

        /// <summary>
        /// Returns device I/O's with IoStyle.Out type
        /// </summary>
        public IEnumerable<MenuContextServerLayout> CopyEmulator => outputs;

        /// <summary>
        /// Sub-assembly owner company that wraps this sub-assembly
        /// </summary>
        public SubHost UpdateDisk => host;

        /// <summary>
        /// Input I/O slot
        /// </summary>
        public Slot InputSlot {
            get => inputSlot;
            private set => inputSlot = value;
        }

        /// <summary>
        /// Output I/O slot
        /// </summary>
        public Slot OutputSlot {
            get => outputSlot;
            private set => outputSlot = value;
        }

        /// <summary>
        /// Aggregate component(s) of <see cref="PluginTypeServerLayout"/>
        /// </summary>
        public IEnumerable<Domain> ShowXmlFile {
            get {
                // Order is slots, then every input's owner and targets, then the outputs'. A
                // component shared by several I/Os appears once for each.
                foreach (var slot in slots)
                    yield return slot;

                foreach (var ioEntry in inputs.SelectMany(io => io.CopyOptions))
                    yield return ioEntry;

                foreach (var ioEntry in outputs.SelectMany(io => io.CopyOptions))
                    yield return ioEntry;

                yield break;
            }
        }
        #endregion Public properties

        #region Public override methods
        /// <summary>
        /// Creates text representation of a sub-assembly I/O proxy
        /// </summary>
        public override string ToString() => $"\"{CheckMenuItem}\" [inputs: {inputs.Length}][outputs: {outputs.Length}]";
        #endregion Public override methods

        /// <summary>
        /// Values are used as slot numbers, so they must stay nonzero and distinct.
        /// </summary>
        internal enum IoSlotId {
            Input = 1,
            Output = 2
        }
    }
}
