/*
 * Receiver that FunctionTableRegistryTree hands rejected out-of-range values to.
 */
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public abstract class BookmarkTokenRegistryTree
    {
        public abstract void UserInput(ValueEventArgs args);
    }
}
