using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Provides an I/O domain for a device port and its components.
    /// </summary>
    public class DeviceIODomainsBuilder : IProvidesChannelDomains
    {
        private static readonly SeverityTraceSource ms_traceSource =
            new SeverityTraceSource("DeviceIODomainsBuilder", SourceLevels.Information);

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="slot">
        ///     Value that should identify the device.
        /// </param>
        /// <param name="channelNumber">
        ///     Unique identifier of the I/O domain used to represent the device.
        /// </param>
        /// <param name="componentCount">
        ///     The number of components that the I/O domain holds.
        /// </param>
        /// <param name="ioStyle">
        ///     A style of I/O that determines the protocol, topology, and other aspects of a Dante
        ///     device's primary signal processing network.
        /// </param>
        /// <param name="signals">
        ///     The signal collection typical of the device.
        /// </param>
        /// <param name="summingCount">
        ///     Optional value specifying how the device treats multiple signals routed to the same
        ///     channel. The default value is 1.
        /// </param>
        /// <param name="namePrefix">
        ///     Optional text placed before the channel number in the I/O name.
        /// </param>
        /// <param name="nameSuffix">
        ///     Optional text placed after the channel number in the I/O name.
        /// </param>
        public DeviceIODomainsBuilder(
            Slot slot,
            int channelNumber,
            int componentCount,
            NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle,
            Signals signals,
            uint summingCount = 1,
            string namePrefix = null,
            string nameSuffix = null)
        {
            // Build the IO
            Address ioAddress = slot.Address.CreateNested((ushort) channelNumber, ioStyle);
            // Builds the name as prefix + number + suffix, e.g. prefix "In " with channel 7 gives
            // "In 7"; a null prefix or suffix is left out.
            var sb = new StringBuilder();
            if (namePrefix != null)
            {
                sb.Append(namePrefix);
            }
            // Invariant culture keeps the digits the same in every locale.
            sb.Append(channelNumber.ToString(CultureInfo.InvariantCulture));
            if (nameSuffix != null)
            {
                sb.Append(nameSuffix);
            }
            string name = sb.ToString();
            // An existing IO at this address is reused rather than replaced, so its components and
            // any state attached to them are kept.
            var io = slot.Get(ioAddress) as Io;

            if (io != null)
            {
                Io = io;
                // The name is rewritten on a reused IO, so a changed prefix or suffix takes
                // effect.
                Io.Name = name;
                // Components are ordered by component address so index 0 is the lowest component,
                // matching the 1-based order used by BuildComponents.
                Components = Io.SubDomains.Cast<Component>().OrderBy(component => component.Address.Component).ToArray();

                // A count mismatch only logs a warning; the existing components are kept as found,
                // so callers must not assume Components.Length equals componentCount.
                if (Components.Length != componentCount)
                {
                    ms_traceSource.TraceEvent(TraceEventType.Warning,
                        0,
                        $@"Invalid Component count for IO {Io.ToDecoratedString()}. Expected {componentCount} components, but found {Components.Length}.");
                }
            }
            else
            {
                // The casts to ushort mean a channel number above 65535 would wrap around.
                Io = new Io(slot, (ushort) channelNumber, ioStyle, name, signals, summingCount);
                Components = BuildComponents(componentCount, summingCount);
            }
        }

        #region Properties

        /// <summary>
        ///     The I/O.
        /// </summary>
        public Io Io { get; }

        /// <summary>
        ///     The components of the I/O.
        /// </summary>
        public Component[] Components { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates components numbered 1 to count; each is named after its number and carries the
        /// IO's signals. A count of zero gives an empty array.
        /// </summary>
        private Component[] BuildComponents(
            int count,
            uint summingCount)
        {
            // Io must already be assigned before this runs, because each component is created
            // under this.Io and uses its CarriedSignals.
            return
                Enumerable.Range(1, count)
                    .Select(i => new Component(this.Io, (ushort) i, i.ToString(CultureInfo.InvariantCulture), Io.CarriedSignals, summingCount))
                    .ToArray();
        }

        #endregion
    }

    /// <summary>
    ///     Provides an I/O domain for a paired device port and its components.
    /// </summary>
    public class PairedDeviceIODomainsBuilder : DeviceIODomainsBuilder
    {
        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="slot">
        ///     The slot representing the device.
        /// </param>
        /// <param name="channelNumber">
        ///     Unique identifier of the I/O domain used to represent the device.
        /// </param>
        /// <param name="summingCount">
        ///     Optional value specifying how the device treats multiple signals routed to the same
        ///     channel. The default value is 1.
        /// </param>
        /// <param name="ioStyle">
        ///     A style of I/O that determines the protocol, topology, and other aspects of a Dante
        ///     device's primary signal processing network.
        /// </param>
        /// <param name="signals">
        ///     The signal collection typical of the device.
        /// </param>
        public PairedDeviceIODomainsBuilder(
            Slot slot,
            int channelNumber,
            NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle,
            Signals signals,
            uint summingCount = 1) : base(slot, channelNumber, 2, ioStyle, signals, summingCount)
        {
        }
    }
}
