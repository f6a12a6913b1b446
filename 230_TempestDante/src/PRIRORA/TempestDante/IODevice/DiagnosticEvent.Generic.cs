/*
 * Abstract base for diagnostic events exposed as device IO. Each event becomes one input data
 * domain on a slot, numbered by its event ID. It names itself by that ID's description and traces
 * through the diagnostic event trace source.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.WelveZo;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    public abstract class DiagnosticEvent<TEventParameterId> : DanteDeviceIO<TEventParameterId> where TEventParameterId : struct
    {
        protected DiagnosticEvent(EventId eventId, Slot slot)
            : base(new DeviceIODomainsBuilder(slot, (int) eventId, 1, IoStyle.Input, Signals.Data, 1U, null, null))
        {
        }

        public override string ToString()
        {
            // Number holds the event ID cast to int in the constructor, so casting it back
            // recovers the ID.
            return ((EventId)this.Number).ToDescription();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return DiagnosticEventResources.TraceSource;
            }
        }
    }
}
