/*
 * Abstract ClassificationsHandler base whose per-index check accepts every classification at any
 * index by returning true.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice.ClientControl;

namespace IODevice.ClientControl
{
    internal abstract class TextFileProviderConditionSet : ClassificationsHandler
    {
        public override bool HandleClassificationAtIndex(Classification classification, int index)
        {
            return true;
        }
    }
}
