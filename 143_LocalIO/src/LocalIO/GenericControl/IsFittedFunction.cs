/*
 * Reports to displays, as an LED on or off value, whether a card is fitted.
 */
using System;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LocalIO.GenericControl
{
    internal sealed class IsFittedFunction : OutputOnlyAssignerFunction
    {
        public IsFittedFunction(int cardNumber, CardDriver cardDriver) : base("IsFitted", AssignerRegularity.PerInternalIO, cardNumber, 0, DisplayAs.DisplayAsSwitch, null)
        {
            this.cardDriver = cardDriver;
            // On a console, real or pretended, the LED follows the driver's IsFitted value and its
            // change event. Otherwise the LED is sent once as on and is never updated.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                cardDriver.IsFittedChanged += this.OnIsFittedChanged;
                this.SendIsFitted(cardDriver.IsFitted);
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

        private readonly CardDriver cardDriver;
    }
}
