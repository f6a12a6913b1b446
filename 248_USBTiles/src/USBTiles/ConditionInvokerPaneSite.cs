/*
 * Declares a two-method interface, one method taking PrepareEventArgs and one taking
 * ValueEventArgs, with no implementation or state.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Contains ConditionInvoker methods.
    /// </summary>
    public interface ConditionInvokerPaneSite
    {
        void ClearDrive(PrepareEventArgs childHandler);

        void UnregisterDrive(ValueEventArgs childHandler);
    }
}
