/*
 * Names a start and an end value for load, save, clear and pre-load clear.
 */
namespace PRIRORA.ProjectLib
{
    public enum CallbackOpType
    {
        LoadStart,
        SaveStart,
        ClearStart,
        PreLoadClearStart,

        LoadEnd,
        SaveEnd,
        ClearEnd,
        PreLoadClearEnd
    }
}
