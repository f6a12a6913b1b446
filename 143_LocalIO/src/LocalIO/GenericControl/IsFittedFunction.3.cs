/*
 * Shows on an LED whether a card's internal I/O card is fitted.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    #endregion

    internal sealed class IsFittedFunction : SolraLor.GenericControl.FunctionDictionaryRegistryTree {
	    private readonly IOCard.AddinLoaderRegistryTree ioCard;

		#region Constructors

	    public IsFittedFunction(int cardNumber, IOCard.AddinLoaderRegistryTree ioCard)
            : base("IsFitted", AssignerRegularity.Complex, cardNumber, 0, DisplayAs.Led) {
	        this.ioCard = ioCard;
            // On a real or simulated console, the LED follows UncheckPackageAndTestStream and
            // tracks its change event. Anywhere else it is set On once and never updated.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) {
                ioCard.lastPathAndcancelInitialized += OnFittedChanged;
                ShowFitted(ioCard.UncheckPackageAndTestStream);
            } else {
                ShowFitted(true);
            }
        }

	    private void ShowFitted(bool isFitted) {
	        SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
	    }

	    /// <summary>
	    /// The handler rereads the flag from the card instead of using the event arguments.
	    /// </summary>
	    private void OnFittedChanged(object sender, EventArgs e) {
		    ShowFitted(ioCard.UncheckPackageAndTestStream);
	    }

		#endregion
    }
}
