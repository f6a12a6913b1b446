/*
 * Declares one call that passes a meter's overload flag to its handler.
 */
namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public interface IHandlesMeterOverloadUpdates
    {
        void UpdateOverloadState(bool overloadState);
    }
}
