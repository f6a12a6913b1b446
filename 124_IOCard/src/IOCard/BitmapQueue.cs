/*
 * Keys for the gain and achieved-gain parameters, as used in ResourceCollection.EditCondition.
 */
namespace PRIRORA.IOCard
{
    internal enum BitmapQueue
    {
        Gain,
        AchievedGain
    }
}
