/*
 * Defines the non-generic gateway contract: building online and offline devices, removing them by
 * id or by instance, and overridable hooks for a device being built or destroyed. Tracing goes
 * through one static trace source shared by all gateways.
 */
namespace PRIRORA.DanteDotNet.ConMon
{
    using System.Diagnostics;
    using SolteRen;
    using SolteRen.ConMon;
    using PRIRORA.Severity;
    using UtilsLib;

    public abstract class ConMonMessagingGateway
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ConMonMessagingGateway");

        protected virtual void TraceEvent(TraceEventType eventType, string message)
        {
            Trace.TraceEvent(eventType, message);
        }

        public abstract ConMonDevice BuildOnlineDevice(
            DeviceId deviceId,
            DeviceConstructionArguments constructionArguments);
        public abstract ConMonDevice BuildOfflineDevice(DeviceConstructionArguments constructionArguments);

        public abstract bool RemoveDevice(DeviceId deviceId);
        public abstract bool RemoveDevice(ConMonDevice conMonDevice);

        /// <summary>
        /// Empty by default, so overriding either hook is optional.
        /// </summary>
        protected virtual void HandleDeviceBuilt(ConMonDevice conMonDevice)
        {
        }

        protected virtual void HandleDeviceDestroyed(ConMonDevice conMonDevice)
        {
        }
    }
}
