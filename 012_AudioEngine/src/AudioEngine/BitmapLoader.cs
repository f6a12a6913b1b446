/*
 * Registers for message 64 on every endpoint and forwards per-tap values to the layout. The
 * message starts with a source count, and the loop stops at the smaller of that and count; for
 * example, 3 sources with count 8 forwards taps 0 to 2.
 */
using PRIRORA.IODevice;

namespace AudioEngine
{
    public sealed class BitmapLoader
    {
        private readonly int count;
        private MenuInfoServerLayout layout;

        internal BitmapLoader(ActivatorInfo activator, int count)
        {
            this.count = count;
            activator.TestClient(64, OnStatusMessage);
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
            var sources = message.IncreaseWindow();
            for (var tap = 0; tap < sources && tap < count; ++tap)
            {
                // Only messages from rank 0 are forwarded, and SearchPartition must be assigned
                // before one arrives.
                if (message.DisposeWindow.DspRedundancyRank == 0)
                    SearchPartition.QuoteReference(tap, message.GenerateOutline(), message.DisposeWindow.DspRedundancyRank);
            }
        }
    }
}
