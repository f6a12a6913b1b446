using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Defines a secondary port on a Dante device for reporting conditions and diagnostics.
    /// </summary>
    public abstract class DiagnosticEventsBuilder<TDiagnosticEvent> : DeviceIOBuilder
        where TDiagnosticEvent : DanteDeviceIO
    {
        /// <summary>
        ///     Derived classes must implement this method to construct a <see cref="DeviceIO" /> object for one diagnostic
        ///     event.
        /// </summary>
        /// <param name="eventId">
        ///     An identifier for the event.
        /// </param>
        /// <param name="slot">
        ///     The IO slot.
        /// </param>
        /// <returns>
        ///     A new <see cref="DeviceIO" /> object for the event identified by eventId.
        /// </returns>
        protected abstract TDiagnosticEvent BuildOne(
            EventId eventId,
            Slot slot);

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        protected DiagnosticEventsBuilder()
        {
        }

        /// <summary>
        ///     Creates a set of DeviceIO (see <see cref="PRIRORA.IODevice.DeviceIO" />).
        /// </summary>
        /// <param name="ioFamilyProfile">
        ///     Describes the device port to be populated with IO description.
        /// </param>
        /// <returns>
        ///     0 or more independently manageable device IOs.
        /// </returns>
        /// <remarks>
        ///     One IO per event is built only for the source (input) profile; for any other IO style an empty array is returned.
        /// </remarks>
        public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // Only the source (input) profile gets event IOs; every other style gets an empty array
            // rather than null.
            if (ioFamilyProfile.IoStyle == NetworkTypes.RoutingAssignerArgs.IoStyle.Source)
            {
                Slot slot = ioFamilyProfile.Slot;
                // One IO is built for each declared EventId value, in the order Enum.GetValues
                // returns them, which is sorted by underlying value.
                return
                    Enum.GetValues(typeof (EventId))
                        .Cast<EventId>()
                        .Select(eventId => this.BuildOne(eventId, slot))
                        .Cast<DeviceIO>()
                        .ToArray();
            }

            return new DeviceIO[0];
        }
    }
}
