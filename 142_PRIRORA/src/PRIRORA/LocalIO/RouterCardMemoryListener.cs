/*
 * Forwards memory-change notifications from a memory controller to a Card041, passing the changed
 * data as a MemoryWindow.
 */
namespace PRIRORA.LocalIO
{
    using PRIRORA.RouterCard;

    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice;

    public sealed class RouterCardMemoryListener : MemoryController.IListener
    {
        readonly Card041 m_routerCard;


        public RouterCardMemoryListener(Card041 routerCard)
        {
            m_routerCard = routerCard;
        }

        void MemoryController.IListener.MemoryChangeHandler(int handle, int address, int size, uint[] data)
        {
            // The same address is given both to the window and, separately, to the card.
            var window = new MemoryWindow(data, (uint) address, (uint) size);
            m_routerCard.HandleMemoryChanged(window, (uint) address);
        }
    }
}
