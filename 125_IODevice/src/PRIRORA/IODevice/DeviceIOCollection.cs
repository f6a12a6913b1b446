using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Pairs a sub host's Input and Output slots with the DeviceIO arrays built for them. The
    /// arrays are set only in the constructors.
    /// </summary>
    public class DeviceIOCollection
    {
        /// <summary>
        /// The numeric values are used as the slot's nested address component, and ToString() gives
        /// the slot name that CountIo matches on. Renaming or renumbering a member changes which
        /// existing slots are found.
        /// </summary>
        public enum IoSlotId
        {
            Input = 1,
            Output,
        }

        /// <summary>
        /// Both slots always get this arrangement, including slots that already existed.
        /// </summary>
        private const Arrangement SelfArrangement = Arrangement.Contiguous;

        private readonly Slot[] slots;
        private readonly DeviceIO[] inputs;
        private readonly DeviceIO[] outputs;

        private Slot inputSlot;
        private Slot outputSlot;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIOCollection" /> class.
        /// </summary>
        /// <param name="subHost">The sub host.</param>
        /// <param name="deviceIOBuilder">The device IO builder.</param>
        public DeviceIOCollection(SubHost subHost, DeviceIOBuilder deviceIOBuilder)
        {
            SubHost = subHost;

            // Slots already present at the sub host's nested addresses are reused instead of
            // duplicated. The slots must be assigned before building IO, because the profiles read
            // InputSlot and OutputSlot.
            InputSlot = GetOrCreateSlot(subHost, IoSlotId.Input);
            OutputSlot = GetOrCreateSlot(subHost, IoSlotId.Output);
            slots = new[] { InputSlot, OutputSlot };

            inputs = deviceIOBuilder.BuildDeviceIO(InputProfile);
            outputs = deviceIOBuilder.BuildDeviceIO(OutputProfile);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIOCollection" /> class.
        /// </summary>
        /// <param name="subHost">The sub host.</param>
        /// <param name="inputCount">The input count.</param>
        /// <param name="outputCount">The output count.</param>
        /// <param name="signalType">Type of the signal.</param>
        /// <param name="componentsPerIO">The components per IO.</param>
        /// <param name="labelsComponents">The labels components.</param>
        /// <param name="labelsDeviceIO">The labels device IO.</param>
        public DeviceIOCollection(SubHost subHost, ushort inputCount, ushort outputCount, Signals signalType,
                                  ushort componentsPerIO = 1, ILabelsComponents labelsComponents = null,
                                  ILabelsDeviceIO labelsDeviceIO = null)
        {
            SubHost = subHost;

            // This overload always creates new slots and never looks for existing ones.
            InputSlot = CreateSlot(subHost, IoSlotId.Input);
            OutputSlot = CreateSlot(subHost, IoSlotId.Output);
            slots = new[] { InputSlot, OutputSlot };

            // Each direction gets its own builder because the count is a constructor argument.
            // Each builder is disposed as soon as its array is built.
            using (var devideIoBuilder = new ContiguousDeviceIOBuilder(inputCount, signalType, componentsPerIO,
                                                                       labelsComponents, labelsDeviceIO))
            {
                inputs = devideIoBuilder.BuildDeviceIO(InputProfile);
            }

            using (var devideIoBuilder = new ContiguousDeviceIOBuilder(outputCount, signalType, componentsPerIO,
                                                                       labelsComponents, labelsDeviceIO))
            {
                outputs = devideIoBuilder.BuildDeviceIO(OutputProfile);
            }
        }

        /// <summary>
        /// Creates a new slot for the given IO id in the sub host.
        /// </summary>
        private static Slot CreateSlot(SubHost subHost, IoSlotId ioSlotId)
        {
            return new Slot(subHost, (ushort)ioSlotId, ioSlotId.ToString(), SelfArrangement);
        }

        private static Slot GetOrCreateSlot(SubHost subHost, IoSlotId ioSlotId)
        {
            // The slot address is the sub host address nested with the slot id, e.g. Output gives
            // component 2.
            var slotAddress = subHost.Address.CreateNested((ushort)ioSlotId);
            var inputSlot = subHost.Get(slotAddress) as Slot;
            if (inputSlot == null)
                return CreateSlot(subHost, ioSlotId);

            // An existing slot may carry another arrangement, so it is overwritten to Contiguous.
            inputSlot.ArrangementOfSubDomains = SelfArrangement;
            return inputSlot;
        }


        /// <summary>
        /// Looks the slot up by name, not by address. Returns null when no slot has that name, and
        /// 0 for a slot without sub domains.
        /// </summary>
        public static ushort? CountIo(SubHost subHost, IoSlotId ioSlotId)
        {
            // Try to find a slot in the sub host that matches the provided IO id.
            var slot = subHost.SubDomains.Cast<Slot>().FirstOrDefault(candidate => candidate.Name == ioSlotId.ToString());
            if (slot == null)
                return null;

            return (ushort)(slot.SubDomains.Count());
        }


        /// <summary>
        /// Gets the input profile.
        /// </summary>
        /// <value>The input profile.</value>
        private IoFamilyProfile InputProfile => new IoFamilyProfile(InputSlot, IoStyle.Input);

        /// <summary>
        /// Gets the output profile.
        /// </summary>
        /// <value>The output profile.</value>
        private IoFamilyProfile OutputProfile => new IoFamilyProfile(OutputSlot, IoStyle.Output);


        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name => SubHost.Name;


        /// <summary>
        /// Gets the inputs.
        /// </summary>
        /// <value>The inputs.</value>
        public IEnumerable<DeviceIO> Inputs => inputs;

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        /// <value>The outputs.</value>
        public IEnumerable<DeviceIO> Outputs => outputs;

        /// <summary>
        /// Gets the sub host.
        /// </summary>
        /// <value>The sub host.</value>
        public SubHost SubHost { get; }

        /// <summary>
        /// Gets the input slot.
        /// </summary>
        /// <value>The input slot.</value>
        public Slot InputSlot
        {
            get => inputSlot;
            private set => inputSlot = value;
        }

        /// <summary>
        /// Gets the output slot.
        /// </summary>
        /// <value>The output slot.</value>
        public Slot OutputSlot
        {
            get => outputSlot;
            private set => outputSlot = value;
        }


        /// <summary>
        /// Gets the net domains.
        /// </summary>
        /// <value>The net domains.</value>
        public IEnumerable<Domain> NetDomains
        {
            get
            {
                // Yields the two slots first, then the inputs' domains, then the outputs'.
                // Distinct is applied per direction only, so a domain shared by an input and an
                // output is yielded twice.
                foreach (var slot in slots)
                    yield return slot;

                foreach (var slot in inputs.SelectMany(io => io.NetDomains).Distinct())
                    yield return slot;

                foreach (var slot in outputs.SelectMany(io => io.NetDomains).Distinct())
                    yield return slot;
            }
        }


        /// <summary>
        /// Gets the input.
        /// </summary>
        /// <param name="zeroBasedIndex">Index of the zero based.</param>
        /// <returns>DeviceIO.</returns>
        public DeviceIO GetInput(ushort zeroBasedIndex)
        {
            // An index past the end returns null instead of throwing. The ushort type rules out
            // negative indexes.
            if (inputs.Length <= zeroBasedIndex)
                return null;

            return inputs[zeroBasedIndex];
        }

        /// <summary>
        /// Gets the output.
        /// </summary>
        /// <param name="zeroBasedIndex">Index of the zero based.</param>
        /// <returns>DeviceIO.</returns>
        public DeviceIO GetOutput(ushort zeroBasedIndex)
        {
            if (outputs.Length <= zeroBasedIndex)
                return null;

            return outputs[zeroBasedIndex];
        }


        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // e.g. "Stage" [inputs: 8][outputs: 2].
            return $"\"{Name}\" [inputs: {inputs.Length}][outputs: {outputs.Length}]";
        }
    }
}
