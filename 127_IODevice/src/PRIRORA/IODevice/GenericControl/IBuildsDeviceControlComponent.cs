/*
 * Declares a factory contract that builds a device control component from an assigner regularity
 * and an integer.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public interface IBuildsDeviceControlComponent
    {
        IDeviceControlComponent Build(AssignerRegularity regularity, int regular);
    }
}
