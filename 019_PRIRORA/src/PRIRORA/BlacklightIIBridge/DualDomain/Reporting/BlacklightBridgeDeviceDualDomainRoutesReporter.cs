/*
 * Binds a device routes reporter to one port's host-id provider; the internal constructor keeps
 * creation inside this assembly.
 */
using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.BlacklightIIBridge.DualDomain.Reporting
{
    public sealed class BlacklightBridgeDeviceDualDomainRoutesReporter : DeviceDualDomainRoutesReporter
    {
        internal BlacklightBridgeDeviceDualDomainRoutesReporter(BlacklightBridgeHostIdProvider blacklightBridgeHostIdProvider)
            : base(blacklightBridgeHostIdProvider)
        {
        }
    }
}
