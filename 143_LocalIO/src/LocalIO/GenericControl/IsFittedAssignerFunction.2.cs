/*
 * Shows whether a card is fitted as an LED on the displays. On a console, real or pretended, it
 * follows the driver's IsFitted and resends on each change. Anywhere else it reports fitted once
 * and never subscribes.
 */
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using System;

namespace LocalIO.GenericControl
{
    internal sealed class IsFittedAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver cardDriver;

        public IsFittedAssignerFunction(int user, CardDriver parent)
            : base("IsFitted", AssignerRegularity.DetailTrace, user, 0, DisplayAs.Led, null)
        {
            this.cardDriver = parent;
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                parent.IsFittedChanged += this.OnIsFittedChanged;
                this.SendIsFitted(parent.IsFitted);
                // Returning here skips the unconditional "fitted" send below.
                return;
            }
            this.SendIsFitted(true);
        }

        private void SendIsFitted(bool isFitted)
        {
            this.SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            this.SendIsFitted(this.cardDriver.IsFitted);
        }
    }
}
