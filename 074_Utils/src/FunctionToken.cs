/*
 * Registers one weighted action with a StoreDesigner on construction and forwards each reported
 * PaneProvider percentage to that action's slot.
 */
namespace PRIRORA.UtilsLib
{
    public class FunctionToken
    {
        private readonly StoreDesigner tracker;
        private readonly int handle;
        public FunctionToken(StoreDesigner tracker, int weight = 1)
        {
            this.tracker = tracker;
            handle = this.tracker.JoinMemory(weight);
        }

        public void PublishProject(object sender, PaneProvider e)
        {
            tracker.UpdateDirectory(handle, e.PercentProgress);
        }
    }
}
