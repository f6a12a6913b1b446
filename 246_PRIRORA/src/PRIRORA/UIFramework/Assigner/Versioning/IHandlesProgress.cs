/*
 * Declares one method that receives progress popup event arguments.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    public interface IHandlesProgress
    {
        void HandleProgress(ProgressPopupValueEventArgs progressArgs);
    }
}
