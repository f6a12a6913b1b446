/*
 * Represents a diagnostic event as a one-component data input whose channel number is the event
 * id, so the id round-trips through Number. The constructor stores the id with an unchecked int
 * cast, and ToString casts Number back to EventId to produce the event's description. Every
 * instance logs through the one static trace source held in DiagnosticEventResources.
 */
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for all TempestDante diagnostic devices.
    /// </summary>
    public abstract class DiagnosticEvent : DanteDeviceIO
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DiagnosticEvent"/> class.
        /// </summary>
        protected DiagnosticEvent(
            EventId eventId,
            [NotNull] Slot slot)
            : base(new DeviceIODomainsBuilder(
                       slot: slot, channelNumber: unchecked((int)eventId), componentCount: 1, ioStyle: IoStyle.Input, signals: SolraLor.Signals.Data,
                       summingCount: 1, namePrefix: null, nameSuffix: null))
        { }

        #region Overrides of object
        public override string ToString()
        {
            return ((EventId)Number).ToDescription();
        }

        #endregion
        /// <summary>
        /// Returns a shared static source, so a change to its level affects all diagnostic events
        /// together.
        /// </summary>
        [NotNull, CollectionAccess(CollectionAccessType.Read)]
        public override SeverityTraceSource Trace => DiagnosticEventResources.TraceSource;
    }
}
