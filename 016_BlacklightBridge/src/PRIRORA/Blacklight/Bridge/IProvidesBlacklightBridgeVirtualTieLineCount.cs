/*
 * Interfaces that attach a Blacklight port number to a VTL count provider and let a manager return
 * one provider per port and signal flow.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;

namespace PRIRORA.Blacklight.Bridge
{
    public interface IProvidesBlacklightBridgeVirtualTieLineCount : IProvidesVirtualTieLineCount
    {
        int BlacklightPortNumber
        {
            get;
        }
    }

    public interface IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber,
                                                                             SignalFlows signalFlows);
    }
}
