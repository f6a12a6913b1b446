/*
 * Exposes the feve card update as an assigner function: a four-int input calls
 * FeveCardFirmwareUpdater.StartUpdate, input is read-only while updates are disabled, and a start
 * progress popup is sent to displays when an update begins.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;

namespace AudioEngine
{
    internal sealed class IODoUpdateFunction : AssignerFunction
    {
        private readonly FeveCardFirmwareUpdater updater;

        public IODoUpdateFunction(FeveCardFirmwareUpdater updater)
            : base("IODoUpdate", AssignerRegularity.Short, 0, 0, DisplayAs.Text, null, InputValidity.Output, OutputValidity.Output, DisplayUnits.Unclaimed, LedColourType.Default, usesFanBox: true)
        {
            this.updater = updater;
            this.updater.UpdateStarted += OnUpdateStarted;
            this.updater.UpdateEnabledChanged += OnUpdateEnabledChanged;
            // Sets the initial state, since UpdateEnabledChanged fires only on a change.
            UpdateInputValidity();
        }

        private void UpdateInputValidity()
        {
            SetInputValidity((!updater.UpdateEnabled) ? InputValidity.ReadOnly : InputValidity.Output, true);
        }

        private void OnUpdateStarted(object sender, EventArgs e)
        {
            SendProgress(new ProgressPopupValueEventArgs(startProgress: true, string.Empty, 0));
        }

        /// <summary>
        ///     Called when update availability changes.
        /// </summary>
        private void OnUpdateEnabledChanged(object sender, EventArgs e)
        {
            UpdateInputValidity();
        }

        public void SendProgress(ProgressPopupValueEventArgs progress)
        {
            this.SendToDisplays(progress);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is IntListValueEventArgs)
            {
                List<int> intListValue = ((IntListValueEventArgs)e).IntListValue;
                // Needs at least four items: connector, location, card and a local flag where any
                // non-zero means local, so [2, 0, 3, 1] requests a local Card053A update. The
                // result of StartUpdate is discarded.
                updater.StartUpdate(intListValue[0], intListValue[1], (FeveCard)intListValue[2], intListValue[3] != 0);
            }
        }
    }
}
