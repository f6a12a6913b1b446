/*
 * Holds an on/off flag and a numeric threshold that together decide whether a value is blocked;
 * PluginEditor asks PrintStub before passing a value on.
 */
namespace PRIRORA.GenericFunctionLib
{
    public class ClientList  // Lock class
    {
        private bool nextPropStore;
        private double syncObjectCache;

        public ClientList()
        {
            syncObjectCache = 0.0;
            nextPropStore = false;
        }

        public void SearchPartition(bool nextPropStore)
        {
            this.nextPropStore = nextPropStore;
        }

        public void DeployIcon(double nextPropStore)
        {
            this.syncObjectCache = nextPropStore;
        }

        public bool PrintStub(double nextPropStore)
        {
            // True only when enabled and the value is strictly below the threshold: with threshold
            // 5.0, 3.0 is blocked and 5.0 is not.
            return (this.nextPropStore && nextPropStore < this.syncObjectCache);
        }
    }
}
