/*
 * Builds a sub-host's I/O layout, made of an input slot and an output slot in bidirectional
 * arrangement plus PaneContextRegistryTree arrays built for each slot's input or output profile.
 * One constructor reuses slots already registered on the sub-host and takes its device I/O from a
 * supplied builder. The other creates fresh slots and builds inputs and outputs from counts,
 * disposing each temporary builder afterwards. DisposeTemplate lists the slots first, then each
 * input's domains, then each output's domains.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Collections.Generic;
using System.Linq;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.IODevice
{
    public class TemplateSerializerRegistryTree
    {
        /// <summary>
        /// GetOrCreateSlot applies this both to new slots and to reused ones.
        /// </summary>
        private const Arrangement SlotArrangement = Arrangement.Bidirectional;

        private readonly SubHost subHost;

        private readonly Slot[] slots;

        private readonly PaneContextRegistryTree[] inputs;

        private readonly PaneContextRegistryTree[] outputs;

        private Slot inputSlot;

        private Slot outputSlot;

        public TemplateSerializerRegistryTree(SubHost subHost, MenuCollectionRegistryTree ioBuilder)
        {
            this.subHost = subHost;
            // The slots must be assigned before BuildDeviceIO runs, because InputProfile and
            // OutputProfile read InputSlot and OutputSlot.
            slots = new[]
                {InputSlot = GetOrCreateSlot(subHost, IoSlotId.Input), OutputSlot = GetOrCreateSlot(subHost, IoSlotId.Output)};

            inputs = ioBuilder.BuildDeviceIO(InputProfile);
            outputs = ioBuilder.BuildDeviceIO(OutputProfile);
        }

        public TemplateSerializerRegistryTree(SubHost subHost, ushort inputCount, ushort outputCount,
            Signals signals, ushort step = 1, ActivatorLayoutRegistryTree nameProvider = null,
            OptionsInfoRegistryTree options = null)
        {
            this.subHost = subHost;
            slots = new[]
                {InputSlot = CreateSlot(subHost, IoSlotId.Input), OutputSlot = CreateSlot(subHost, IoSlotId.Output)};

            // Both builders share signals, step, nameProvider and options, so only the count
            // differs, and each is disposed once its BuildDeviceIO call returns.
            using (var inputBuilder = new BookmarkLayoutRegistryTree(inputCount, signals, step, nameProvider, options))
            {
                inputs = inputBuilder.BuildDeviceIO(InputProfile);
            }

            using (var outputBuilder = new BookmarkLayoutRegistryTree(outputCount, signals, step, nameProvider, options))
            {
                outputs = outputBuilder.BuildDeviceIO(OutputProfile);
            }
        }

        private static Slot CreateSlot(SubHost subHost, IoSlotId slotId)
        {
            // The enum value serves as the slot number and its name as the slot label, so Input is
            // slot 1 and Output is slot 2.
            return new Slot(subHost, (ushort) slotId, slotId.ToString(), SlotArrangement);
        }

        private static Slot GetOrCreateSlot(SubHost subHost, IoSlotId slotId)
        {
            // Builds the nested address the slot would have under the sub-host from the slot
            // number and IoStyle.Value.
            var address = subHost.Address.CreateNested((ushort) slotId, IoStyle.Value);
            var slot = subHost.Get(address) as Slot;
            // A missing entry and an entry of another type both lead to a newly created slot.
            if (slot == null)
            {
                return CreateSlot(subHost, slotId);
            }

            slot.ArrangementOfSubDomains = SlotArrangement;
            return slot;
        }

        /// <summary>
        /// Each read makes a new profile that pairs the current InputSlot with IoStyle.Input.
        /// </summary>
        private IoFamilyProfile InputProfile => new IoFamilyProfile(InputSlot, IoStyle.Input);

        private IoFamilyProfile OutputProfile => new IoFamilyProfile(OutputSlot, IoStyle.Output);

        internal enum IoSlotId
        {
            Input = 1,

            /// <summary>
            /// Implicitly 2, following Input.
            /// </summary>
            Output
        }

        public string DisposeDirectory => SelectMenu.Name;

        public IEnumerable<PaneContextRegistryTree> ProcessNetwork => inputs;

        public IEnumerable<PaneContextRegistryTree> QuoteDisk => outputs;

        public SubHost SelectMenu => subHost;

        public Slot InputSlot
        {
            get { return inputSlot; }
            private set { inputSlot = value; }
        }

        public Slot OutputSlot
        {
            get { return outputSlot; }
            private set { outputSlot = value; }
        }

        public IEnumerable<Domain> DisposeTemplate
        {
            get
            {
                foreach (var slot in slots) yield return slot;
                foreach (var domain in ProcessNetwork.SelectMany(GetInputDomains)) yield return domain;
                foreach (var domain in QuoteDisk.SelectMany(GetOutputDomains)) yield return domain;
            }
        }

        public override string ToString()
        {
            // For example, a sub-host named X with 8 inputs and 4 outputs prints "X" [inputs:
            // 8][outputs: 4].
            return $"\"{DisposeDirectory}\" [inputs: {inputs.Length}][outputs: {outputs.Length}]";
        }

        /// <summary>
        /// Both helpers return the Io followed by its components for one device I/O.
        /// </summary>
        private static IEnumerable<Domain> GetInputDomains(PaneContextRegistryTree deviceIo)
        {
            return deviceIo.EnableDiskAndTestStream;
        }

        private static IEnumerable<Domain> GetOutputDomains(PaneContextRegistryTree deviceIo)
        {
            return deviceIo.EnableDiskAndTestStream;
        }
    }
}
