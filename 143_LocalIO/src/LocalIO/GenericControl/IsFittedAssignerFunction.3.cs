/*
 * Reports to the displays whether the I/O card is fitted, as an LED on or off value.
 */
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Sends whether the I/O card is fitted to the displays
    /// </summary>
    internal sealed class IsFittedAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver card;

        public IsFittedAssignerFunction(int cardNumber, CardDriver card) : base("IsFitted", AssignerRegularity.Project, cardNumber, 0, DisplayAs.YesOrNo, null)
        {
            this.card = card;
            // Only on a console, real or pretended, is the card's state tracked and re-sent on
            // each change. Otherwise the card is reported as fitted once and no handler is
            // attached.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                card.IsFittedChanged += OnIsFittedChanged;
                SendFitted(card.IsFitted);
            }
            else
                SendFitted(true);
        }

        void SendFitted(bool fitted)
        {
            SendToDisplays(fitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            SendFitted(card.IsFitted);
        }
    }
}
