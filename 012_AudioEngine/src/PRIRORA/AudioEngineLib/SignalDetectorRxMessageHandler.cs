/*
 * Tracks the last reported signal-present flag for each signal detector and raises
 * IsSignalPresentChanged when a reported flag differs from the stored one. The constructor
 * registers OnSignalDetectionStateMessage for code 9508, and that handler updates the flags that
 * IsSignalPresent reads.
 */
namespace PRIRORA.AudioEngineLib
{
    public class SignalDetectorRxMessageHandler
    {
        // Needed to subscribe to messages from the DSP
        private readonly DspConnections dspConnections;
        // Past state.
        private readonly bool[] signalPresent;

        public SignalDetectorRxMessageHandler(DspConnections dspConnections, int maxSignalDetectors)
        {
            this.dspConnections = dspConnections;
            this.dspConnections.ShowBitmap(9508, OnSignalDetectionStateMessage);
            this.signalPresent = new bool[maxSignalDetectors];
            for (int i = 0; i < maxSignalDetectors; ++i)
            {
                this.signalPresent[i] = false;
            }
        }

        /// <summary>
        /// sdt must lie in 0 to maxSignalDetectors - 1; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool IsSignalPresent(int sdt)
        {
            return this.signalPresent[sdt];
        }

        public delegate void MessageReveivedHandler(int processBlockNum, bool signalIsPresent);

        public event MessageReveivedHandler IsSignalPresentChanged;

        private void OnSignalDetectionStateMessage(global::AudioEngine.ConnectionConverter message)
        {
            // Messages from any connection other than the active one are ignored.
            if (this.dspConnections.MessageSourceIsActiveConnection(message.CloseBookmark))
            {
                // The first value read is the entry count; each entry then supplies a block number
                // and a flag.
                for (int i = 0, loopCount = message.BatchBuildGroup(); i < loopCount; i++)
                {
                    int processBlockNum = message.BatchBuildGroup();
                    bool signalIsPresent = message.SearchPath();

                    // Both values of the entry are already read, so skipping an out-of-range entry
                    // keeps the later entries aligned.
                    if (processBlockNum < 0 || processBlockNum >= this.signalPresent.Length)
                    {
                        continue;
                    }

                    // fire events on state change only
                    if (signalIsPresent != this.signalPresent[processBlockNum])
                    {
                        // The event fires before the store, so a handler that calls
                        // IsSignalPresent still sees the old value.
                        this.IsSignalPresentChanged?.Invoke(processBlockNum, signalIsPresent);
                        this.signalPresent[processBlockNum] = signalIsPresent;
                    }
                }
            }
        }
    }
}
