/*
 * Holds an integer and a double behind two read-write properties. SearchPartition, which the
 * constructor also runs, resets the integer to ResourceQueue.syncObjectCache and the double to
 * zero.
 */
namespace AudioEngine
{
    internal class DockingPaneList
    {
        private int number;
        private double amount;

        public DockingPaneList() => SearchPartition();

        public void SearchPartition()
        {
            number = ResourceQueue.syncObjectCache;
            amount = 0;
        }

        public int DeployIcon
        {
            get => number;
            set => number = value;
        }

        public double PrintStub
        {
            get => amount;
            set => amount = value;
        }
    }
}
