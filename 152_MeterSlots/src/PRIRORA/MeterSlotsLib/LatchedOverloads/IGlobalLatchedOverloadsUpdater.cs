/*
 * Receives a single flag saying whether any overloads are currently latched.
 */
namespace PRIRORA.MeterSlotsLib.LatchedOverloads
{
    public interface IGlobalLatchedOverloadsUpdater
    {
        void UpdateOverloadState(bool isOverloaded);
    }
}
