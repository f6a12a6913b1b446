/*
 * Reports a fixed maximum of 256 accessible TDM channels. The constructor passes the identifier
 * and MADI resources to the base reporter, then calls the refresh override, which sets the value
 * without reading those resources.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    internal sealed class ContextSerializer : MaxAccessibleTdmChannelCountReporter
    {
        internal ContextSerializer(
            int identifier,
            IProvidesBlacklightBridgeMadiResources madiResources)
            : base(
                  identifier,
                  madiResources)
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected
        override
        void
        RefreshMaximumAccessibleTdmChannels()
        {
            this.MaximumAccessibleTdmChannels = 256;
        }
    }
}
