/*
 * Handles the DSP status push under code 65, ignoring messages from any connection other than the
 * active one, and splits the four counters into one GroupConverter for each of ports 0 and 1.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Processes the DSP status push
    /// </summary>
    internal class BitmapDictionary : BitmapManager
    {
        internal BitmapDictionary(DspConnections dspConnections)
            : base(dspConnections)
        {
            DspConnections.ReduceIcon(65, CheckSelection);
        }

        internal override void CheckSelection(TemplateScope message)
        {
            if (!DspConnections.MessageSourceIsActiveConnection(message.ReduceIcon))
            {
                return;
            }

            // The four values arrive interleaved as average A, average B, maximum A, maximum B, so
            // this read order must stay as it is; averages go to LowerVer and maxima to UpperVer.
            uint avgPortA = message.NavigateClient();
            uint avgPortB = message.NavigateClient();
            uint maxPortA = message.NavigateClient();
            uint maxPortB = message.NavigateClient();

            var dspRedundancyRank = message.ReduceIcon.DspRedundancyRank;
            
            ListPane(new GroupConverter()
            {
                BlacklightPortIndex = 0,
                LowerVer = avgPortA,
                UpperVer = maxPortA,
                DspCoreRedundancyRank = dspRedundancyRank,
            });

            ListPane(new GroupConverter()
            {
                BlacklightPortIndex = 1,
                LowerVer = avgPortB,
                UpperVer = maxPortB,
                DspCoreRedundancyRank = dspRedundancyRank,
            });
        }
    }
}
