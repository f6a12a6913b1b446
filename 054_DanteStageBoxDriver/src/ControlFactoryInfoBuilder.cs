/*
 * Turns an IoFamilyProfile into the DeviceIO objects for its slot through three builders, each
 * holding a ResourceImporter passed in at construction, plus ImageTable, a MEF-exported lookup
 * from AnalogueOutputParameterId to parameter factory type. DialogList and DomainSerializer switch
 * on the profile's IoStyle themselves, while ActivatorStream only supplies input and output
 * channel sequences to its generic base. Each builder drops its importer when disposed on the
 * managed path, so building has to happen before disposal.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Input comes from SelectionScope, given the importer, the slot, the base InputCount and the
    /// channel ranges fixed at construction; an Output profile always gets an empty array.
    /// </summary>
    internal sealed class DialogList
        : AudioDeviceIOBuilder
    {
        private ResourceImporter resourceImporter;
        private readonly DanteChannelRanges channelRanges;

        public DialogList(ResourceImporter resourceImporter, DanteChannelRanges channelRanges)
        {
            this.resourceImporter = resourceImporter;
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;

            // Unknown throws ArgumentException and any value outside the three named members
            // throws ArgumentOutOfRangeException, so the style must be resolved before building.
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Unknown:
                    throw new ArgumentException();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // The explicit DeviceIO type argument relies on IEnumerable covariance, so the
                    // result is typed DeviceIO[] rather than as an array of the element type.
                    return SelectionScope.EditToolboxAndJoinDirectory(
                        resourceImporter,
                        slot,
                        this.InputCount,
                        channelRanges).ToArray<DeviceIO>();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    // An empty array rather than null, so callers can iterate the result without a
                    // check.
                    return new DeviceIO[0];

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The finally block makes base.Dispose run even if clearing throws, and the importer is
        /// cleared only on the managed path, as the dispose pattern expects.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Builds inputs as MemoryStream items and outputs as ControlFactory items, each from the
    /// importer, the slot and the base's matching count.
    /// </summary>
    internal sealed class ActivatorStream
        : AudioDeviceIOBuilder<MemoryStream, ControlFactory>
    {
        private ResourceImporter resourceImporter;

        public ActivatorStream(ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        protected override System.Collections.Generic.IEnumerable<MemoryStream> BuildInputChannels(Slot slot)
        {
            return MemoryStream.EditToolboxAndJoinDirectory(
                this.resourceImporter,
                slot,
                this.InputCount);
        }

        protected override System.Collections.Generic.IEnumerable<ControlFactory> BuildOutputChannels(Slot slot)
        {
            return ControlFactory.EditToolboxAndJoinDirectory(
                this.resourceImporter,
                slot,
                this.OutputCount);
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    internal sealed class DomainSerializer
        : DeviceIOBuilder
    {
        private ResourceImporter resourceImporter;
        /// <summary>
        /// Both counts start at 0, so until they are set BuildDeviceIO returns an empty array for
        /// either style.
        /// </summary>
        private ushort inputCount;
        private ushort outputCount;

        public DomainSerializer(ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        public ushort InputCount
        {
            get
            {
                return this.inputCount;
            }

            set
            {
                this.inputCount = value;
            }
        }

        public ushort OutputCount
        {
            get
            {
                return this.outputCount;
            }

            set
            {
                this.outputCount = value;
            }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Unknown:
                    throw new ArgumentException();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // Channels are numbered from 1: InputCount 4 gives 1, 2, 3, 4, and 0 gives an
                    // empty array; the ushort widens to int, so even 65535 cannot overflow the
                    // range.
                    return Enumerable.Range(1, this.InputCount).Select(
                        c => new AssistantInfo(
                            ioFamilyProfile.Slot,
                            c,
                            this.resourceImporter.ParameterRangeBuilder)).ToArray<DeviceIO>();

                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    return Enumerable.Range(1, this.OutputCount).Select(
                        c => new SolutionTable(
                            ioFamilyProfile.Slot,
                            c,
                            this.resourceImporter.ParameterRangeBuilder)).ToArray<DeviceIO>();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // After this, a build for Input or Output with a non-zero count throws
                    // NullReferenceException when the lambda reads ParameterRangeBuilder; with a
                    // zero count the lambda never runs.
                    this.resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Shared creation means one instance per MEF container, and the non-generic
    /// ParameterFactoryLookup contract lets it be imported along with the other lookups.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class ImageTable
        : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Built once on first use of the type; a repeated key would make Dictionary.Add throw and
        /// fail type initialization, while repeated values, such as the two StringParameterFactory
        /// entries, are allowed.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<AnalogueOutputParameterId, Type> parameterFactories =
            new System.Collections.Generic.Dictionary<AnalogueOutputParameterId, Type>
                {
                    { AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
                    { AnalogueOutputParameterId.LineLevelPartNumber, typeof(StringParameterFactory) },
                    { AnalogueOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                    { AnalogueOutputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
                    { AnalogueOutputParameterId.SignalOverloadFlagReset, typeof(SwitchParameterFactory) },
                    { AnalogueOutputParameterId.Mute, typeof(SwitchParameterFactory) }
                };

        protected override System.Collections.Generic.Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
