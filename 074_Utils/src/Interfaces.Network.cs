/*
 * Declares two contracts: one reports the main IP and MAC addresses and raises an event when the
 * IP changes, and one produces deep clones.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public interface ConnectionInfo
    {
        event EventHandler MainIpAddressChange;
        string GetMainIpAddress();
        bool MacAddressIsLocal(string macAddress);

        void SetHostName();
        string GetMainMacAddress();
        string GetFallbackMacAddress();
    }

    public interface DeploymentSerializer
    {
        Object DeepClone();
    }
}
