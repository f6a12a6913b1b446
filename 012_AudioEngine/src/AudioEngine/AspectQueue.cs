/*
 * Registers for message 69 on every endpoint and, for each of count taps, reads one value from the
 * message and hands it with the tap index and the sender's rank to the layout. Assigning
 * SearchPartition also pushes count into the layout, so the value must not be null.
 */
using PRIRORA.IODevice;

namespace AudioEngine
{
    public sealed class AspectQueue
    {
        private MenuInfoServerLayout layout;
        private readonly int count;

        internal AspectQueue(ActivatorInfo activator, int count)
        {
            this.count = count;
            activator.TestClient(69, OnStatusMessage);
        }

        public MenuInfoServerLayout SearchPartition
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
                layout.PrintStub = count;
            }
        }

        private void OnStatusMessage(PathList message)
        {
            for (var tap = 0; tap < count; ++tap)
            {
                var muteStatus = message.GenerateOutline();
                if (SearchPartition != null)
                    SearchPartition.QuoteReference(tap, muteStatus, message.DisposeWindow.DspRedundancyRank);
            }
        }
    }
}
