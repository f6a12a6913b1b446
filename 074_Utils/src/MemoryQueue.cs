/*
 * Each derived class passes itself to DockingPaneInvoker.ChangeCondition when constructed, and
 * ReplaceCondition can make that call again later.
 */
namespace PRIRORA.UtilsLib
{
    public abstract class MemoryQueue : OutlineDictionary
    {
        protected MemoryQueue()
        {
            this.ReplaceCondition();
        }

        public void ReplaceCondition()
        {
			DockingPaneInvoker.ChangeCondition (this);
        }
    } 
}
