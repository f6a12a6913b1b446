/*
 * Declares one call that takes an id and an activator and returns a ConditionLoader.NackErrorCodes
 * value.
 */
namespace AudioServer
{
    interface ConditionManager
    {
        ConditionLoader.NackErrorCodes OpenFile(ushort id, ConditionLoader.Activator activator);
    }
}
