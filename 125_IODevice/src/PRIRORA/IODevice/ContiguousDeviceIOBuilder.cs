using System.Globalization;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
    /// <summary>Utility class for <see cref="DeviceIO"/> instances summing from a contiguous blocks of components.</summary>
    public sealed class ContiguousDeviceIOBuilder : DeviceIOBuilder
    {
        /// <summary>Default value for the number of hardware channels being summed into a single <see cref="IO"/>.</summary>
        public const uint DefaultSummingCount = 1;

        /// <summary>Constructs a new instance of the <see cref="ContiguousDeviceIOBuilder"/> class.</summary>
        /// <param name="ioCount">The number of I/O data-item to build.</param>
        /// <param name="ioSignalType">The type of signals from the I/O data-items.</param>
        /// <param name="componentsPerIO">The number of components per I/O data-item.</param>
        /// <param name="labelsComponents"><see cref="ILabelsComponents"/> instance for labeling the <see cref="Component"/>s.</param>
        /// <param name="labelsDeviceIO"><see cref="ILabelsDeviceIO"/> instance for labeling the <see cref="IO"/>s.</param>
        public ContiguousDeviceIOBuilder(
            ushort ioCount,
            Signals ioSignalType,
            ushort componentsPerIO,
            ILabelsComponents labelsComponents = null,
            ILabelsDeviceIO labelsDeviceIO = null)
        {
            // No argument is checked here. Null label providers are allowed and make the builder
            // fall back to numeric labels.
            m_ioCount = ioCount;
            m_ioSignalType = ioSignalType;
            m_componentsPerIO = componentsPerIO;
            m_labelsComponents = labelsComponents;
            m_labelsDeviceIO = labelsDeviceIO;
        }

        /// <summary>Number of hardware channels being summed into a single <see cref="IO"/>.</summary>
        public uint SummingCount
        {
            // The value is read only while BuildDeviceIO runs, so a change applies to later builds
            // and not to those already returned.
            get => m_summingCount;
            set => m_summingCount = value;
        }

        /// <summary>Builds the components of an <see cref="IO"/>.</summary>
        /// <param name="io">The <see cref="IO"/> whose components are built.</param>
        /// <returns>The components built.</returns>
        private PRIRORA.SolraLor.Domains.Component[] BuildComponents(PRIRORA.SolraLor.Domains.Io io)
        {
            // Component indices run from 1 to m_componentsPerIO, so the first component is 1, not
            // 0. With zero components per I/O the range is empty and the I/O gets an empty
            // component array. Without labels the short label is the index as invariant text, e.g.
            // "3".
            return Enumerable.Range(start: 1, count: m_componentsPerIO)
                .Select(index => new PRIRORA.SolraLor.Domains.Component(
                    io,
                    (ushort)index,
                    m_labelsComponents != null ? m_labelsComponents.GetShortLabel(index) : index.ToString(CultureInfo.InvariantCulture),
                    m_ioSignalType,
                    SummingCount))
                .ToArray();
        }

        /// <summary>Builds a number of <see cref="DeviceIO"/> instances in accordance with family profile.</summary>
        /// <param name="ioFamilyProfile"><see cref="IoFamilyProfile"/> specifying the builder configuration.</param>
        /// <returns>An array of <see cref="DeviceIO"/> instances built.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // I/O indices are 1-based and run up to m_ioCount; a count of 0 yields an empty array.
            // The cast to ushort cannot overflow because the count is itself a ushort. Every I/O
            // and every component receives the same signal type and SummingCount value.
            return Enumerable.Range(start: 1, count: m_ioCount)
                .Select(index => new PRIRORA.SolraLor.Domains.Io(
                    ioFamilyProfile.Slot,
                    (ushort)index,
                    ioFamilyProfile.IoStyle,
                    m_labelsDeviceIO != null ? m_labelsDeviceIO.GetTitle(index) : index.ToString(CultureInfo.InvariantCulture),
                    m_ioSignalType,
                    SummingCount))
                .Select(io => new DeviceIO(io, BuildComponents(io)))
                .ToArray();
        }

        /// <summary>Number of I/O data-items to build.</summary>
        private readonly ushort m_ioCount; 

        /// <summary>Signal type associated with the <see cref="IO"/> being built.</summary>
        private readonly PRIRORA.SolraLor.Signals m_ioSignalType;

        /// <summary>The number of components an <see cref="IO"/> is composed of, the
        /// component indices range form 1 to <see cref="m_componentsPerIO"/>.</summary>
        private readonly ushort m_componentsPerIO;

        /// <summary>Labels for the components being built.</summary>
        private readonly ILabelsComponents m_labelsComponents;

        /// <summary>Labels for the I/O data-items being built.</summary>
        private readonly ILabelsDeviceIO m_labelsDeviceIO;

        /// <summary>Number of hardware channels being summed into a single <see cref="IO"/>.</summary>
        private uint m_summingCount = DefaultSummingCount;
    }
}
