/*
 * Defines element locations with explicit values, from None = 0 to StereoReturn = 4.
 */
namespace PRIRORA.NetworkTypes
{
    public enum ProcessingElementLocation
    {
        None = 0,
        LargeFader = 1,
        SmallFader = 2,
        DynamicsSidechain = 3,
        StereoReturn = 4
    };
}
