/*
 * Drives a display LED that shows whether the hosted I/O card is fitted. On a console, or when
 * pretending to be one, it follows the card driver's fitted state and republishes it on each
 * change. Otherwise it reports fitted once and never updates.
 */
#region using

using System;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Outboard control of the IsFitted
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal sealed class IsFittedFunction : OutputOnlyAssignerFunction
    {
        #region Constructors

        public IsFittedFunction(int miniInstanceNumber, CardDriver cardDriver)
            : base("IsFitted", AssignerRegularity.Local, miniInstanceNumber, 0, DisplayAs.Led, null)
        {
            this.cardDriver = cardDriver;

            // If nothing else we can report we are fitted based on other external data
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                // Subscribing before the first send means a change that happens between the two is
                // still reported.
                cardDriver.IsFittedChanged += OnIsFittedChanged;
                UpdatePath(cardDriver.IsFitted);
            }
            else
            {
                // Off a console the driver's IsFitted is never read, so the LED stays on.
                UpdatePath(true);
            }
        }

        #endregion

        #region Methods

        private void UpdatePath(bool isFitted)
        {
            SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            UpdatePath(cardDriver.IsFitted);
        }

        #endregion

        #region Fields

        private readonly CardDriver cardDriver;

        #endregion
    }
}
