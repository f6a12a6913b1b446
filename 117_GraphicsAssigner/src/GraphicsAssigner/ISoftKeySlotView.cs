using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // A view that shows the functions and names of a group's soft key slots
    public interface ISoftKeySlotView
    {
        void ClearSlots();
        /// <summary>
        /// Implementations get a null functionId when a slot is cleared.
        /// </summary>
        bool SetSlotFunction(int index, NetworkFunctionId functionId, bool reapply = true);
        bool SetSlotName(int index, string name, bool reapply = true);
    }
}
