/*
 * Abstract base handler that returns true for every classification and index unless a subclass
 * overrides it.
 */
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;

namespace IODevice.ClientControl
{
    internal abstract class XmlFileServiceConditionInfo : ClassificationsHandler
    {
        protected XmlFileServiceConditionInfo()
        {
        }

        public override bool HandleClassificationAtIndex(Classification classification, int index)
        {
            return true;
        }
    }
}
