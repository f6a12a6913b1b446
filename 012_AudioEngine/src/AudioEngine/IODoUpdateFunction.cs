using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// This function is the main control for triggering a firmware update.
    /// It simply calls the functionality contained in <see cref="CardFirmwareUpdate"/>.
    /// </summary>
    internal sealed class IODoUpdateFunction : AssignerFunction
    {
        /// <summary>
        /// Shared with whatever else subscribes to it; this function only forwards requests and
        /// never owns the update state.
        /// </summary>
        readonly CardFirmwareUpdate updater;

        public IODoUpdateFunction(CardFirmwareUpdate updater)
            : base("IODoUpdate", AssignerRegularity.Never, 0, 0,
                DisplayAs.FirmwareUpdate, null, InputValidity.Valid,
                OutputValidity.Valid, DisplayUnits.None, LedColourType.Default, true)
        {
            this.updater = updater;
            this.updater.UpdateStarting += OnUpdateStarting;
            this.updater.UpdateEnabledChanged += OnUpdateEnabledChanged;
            // Sets the initial greyed state, because UpdateEnabledChanged only fires on a later
            // change and would otherwise leave the button valid at a non-96 kHz rate.
            UpdateInputValidity();
        }

        private void UpdateInputValidity()
        {
            // Grey out update button if updates are not enabled.
            SetInputValidity(updater.UpdateEnabled ? InputValidity.Valid : InputValidity.Invalid,
                true);
        }

        /// <summary>
        /// Sends a progress popup message to the displays when an update starts.
        /// </summary>
        /// <param name="e">Event args.</param>
        void OnUpdateStarting(object sender, System.EventArgs e)
        {
            // Raised before any firmware bytes are sent, so the displays show the popup for the
            // whole transfer.
            SendStatus(new ProgressPopupValueEventArgs(true, string.Empty, 0, default(bool?)));
        }

        /// <summary>
        /// Refreshes the input validity when updates are enabled or disabled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnUpdateEnabledChanged(object sender, System.EventArgs e)
        {
            UpdateInputValidity();
        }

        /// <summary>
        /// Sends a status message (like update status) to the displays.
        /// </summary>
        /// <param name="arg">Value.</param>
        public void SendStatus(ProgressPopupValueEventArgs arg)
        {
            SendToDisplays(arg);
        }

        /// <summary>
        /// Receive input
        /// </summary>
        /// <param name="e">Event.</param>
        protected override void Input(ValueEventArgs e)
        {
            // The list layout is pid, session, card, local flag; any other value type is ignored.
            if (e is IntListValueEventArgs intList)
            {
                var list = intList.IntListValue;
                // Needs at least four entries, or indexing throws. A nonzero fourth entry selects
                // the local 023 file.
                updater.RequestUpdate(list[0], list[1], (FirmwareCard)list[2], list[3] != 0);
            }
        }
    }
}
