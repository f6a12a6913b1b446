using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function class used to display the state of "IsFitted" proeprty for HOST I/O unit that was fitted at a spacific location on the card.
    /// </summary>
    internal sealed class InternalIOIsFittedFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver driver;

        public InternalIOIsFittedFunction(int cardNumber, CardDriver driver)
            : base("IsFitted", AssignerRegularity.Gpio, cardNumber, 0, DisplayAs.LedViewer, null)
        {
            this.driver = driver;

            // Off a console there is no hardware to watch, so the LED is always shown as fitted
            // and no change handler is attached.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                driver.IsFittedChanged += OnIsFittedChanged;
                SendIsFitted(driver.IsFitted);
            }
            else
            {
                SendIsFitted(true);
            }
        }

        private void SendIsFitted(bool isFitted)
        {
            SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            SendIsFitted(driver.IsFitted);
        }
    }
}
