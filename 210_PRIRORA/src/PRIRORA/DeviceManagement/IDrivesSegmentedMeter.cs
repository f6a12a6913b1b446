/*
 * Exposes how many segments a driven segmented meter has.
 */
namespace PRIRORA.DeviceManagement
{
    public interface IDrivesSegmentedMeter
    {
        int NumSegments { get;  }
    }
}
