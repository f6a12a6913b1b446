using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    ///     Implements the ether-VW 023 firmware updater function
    /// </summary>
    internal sealed class PathTable : AssignerFunction
    {
        private readonly MenuItemConverter updater;


        /// <summary>
        ///     Initializes a new instance of the PathTable class.
        /// </summary>
        /// <param name="updater">Firmware updater</param>
        public PathTable(MenuItemConverter updater)
            : base("IODoUpdate", AssignerRegularity.MessageInBool, 0, 0, DisplayAs.FirmwareUpdateButton)
        {
            this.updater = updater;
            // Both subscriptions are made before the first validity update, so no availability
            // change goes unreported.
            this.updater.queryCache += this.OnUpdateStarted;
            this.updater.containerCollection += this.OnUpdateAvailabilityChanged;

            this.UpdateInputValidity();
        }

        /// <summary>
        /// Fire the Input Availability value event from attribute GUID
        /// </summary>
        private void UpdateInputValidity()
        {
            // The button is shown as blank, not hidden, while updates are unavailable.
            this.SetInputValidity(this.updater.DisconnectDialog ? InputValidity.Available : InputValidity.Blank, true);
        }

        /// <summary>
        ///     Notify displays that the update status has changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">not used</param>
        private void OnUpdateStarted(object sender, System.EventArgs e)
        {
            // Opens the popup with no text at 0%; later status messages fill it in.
            this.PublishFormAndTestStream(new ProgressPopupValueEventArgs(true, string.Empty, 0));
        }

        /// <summary>
        ///     Notify displays that the update availability has changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">not used</param>
        private void OnUpdateAvailabilityChanged(object sender, System.EventArgs e)
        {
            this.UpdateInputValidity();
        }

        /// <summary>
        ///     Send the firmware update progress to the displays
        /// </summary>
        /// <param name="progress">Update progress</param>
        public void PublishFormAndTestStream(ProgressPopupValueEventArgs progress)
        {
            this.SendToDisplays(progress);
        }

        /// <summary>
        ///     Process instructions to update a card
        /// </summary>
        /// <param name="e">
        ///     EventArgs to process
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Only int lists are handled: item 0 is the offset, 1 the byte count, 2 the card.
            // Fewer than three items throw, and the bool result is ignored.
            var args = e as IntListValueEventArgs;
            if (args != null)
            {
                var intList = args.IntListValue;
                this.updater.RebuildImage(intList[0], intList[1], (MemoryOptions)intList[2]);
            }
        }
    }
}
