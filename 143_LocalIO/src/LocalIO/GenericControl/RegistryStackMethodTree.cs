/*
 * Shows whether one card is fitted as an on or off LED. On a console, or when console mode is
 * pretended, the LED shows the card's IsFitted and is republished on each IsFittedChanged.
 * Elsewhere it is shown on once and never changes.
 */
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace LocalIO.GenericControl
{
    internal sealed class RegistryStackMethodTree
        : OutputOnlyAssignerFunction
    {
        private readonly CardDriver previousCancelAndchildWrapper;

        public RegistryStackMethodTree(int outputCollection, CardDriver childWrapper)
            : base("IsFitted", AssignerRegularity.Absolute, outputCollection, 0, DisplayAs.Bool)
        {
            previousCancelAndchildWrapper = childWrapper;
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                childWrapper.IsFittedChanged += DisableDomain;
                PublishAspect(childWrapper.IsFitted);
            }
            else
            {
                // Outside a console no subscription is made, so the LED stays on whatever the card
                // reports.
                PublishAspect(true);
            }
        }

        private void PublishAspect(bool outputCollection)
        {
            SendToDisplays(outputCollection ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void DisableDomain(object outputCollection, System.EventArgs childWrapper)
        {
            PublishAspect(previousCancelAndchildWrapper.IsFitted);
        }
    }
}
