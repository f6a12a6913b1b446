/*
 * Exposes card firmware updating as an assigner function: its input validity mirrors
 * CardFirmwareUpdater.CanUpdate, the start of an update shows a progress popup, and integer-list
 * inputs become update requests. The constructor subscribes to both updater events and then sets
 * the initial validity, so later sample-rate changes enable or disable the function without
 * polling.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Assigner function allows updates of card FW via 
    /// "File Man" application.
    /// </summary>
    internal sealed class FirmwareUpdateFunction : AssignerFunction
    {
        readonly CardFirmwareUpdater updater;

        public FirmwareUpdateFunction(CardFirmwareUpdater firmwareUpdater)
            : base(
                "IODoUpdate",
                AssignerRegularity.XButtons,
                0,
                0,
                DisplayAs.Unippink,
                null,
                InputValidity.Valid,
                OutputValidity.Valid,
                DisplayUnits.None,
                LedColourType.Off,
                true)
        {
            updater = firmwareUpdater;

            updater.UpdateStarted += 
                OnUpdateStarted;

            updater.CanUpdateChanged += 
                OnCanUpdateChanged;

            UpdateInputValidity();
        }

        void UpdateInputValidity()
        {
            SetInputValidity(
                updater.CanUpdate
                    ? InputValidity.Valid
                    : InputValidity.Invalid,
                true);
        }

        void OnUpdateStarted(object sender, System.EventArgs e)
        {
            ShowProgressPopup(
                new ProgressPopupValueEventArgs(true, string.Empty, 0));
        }

        void OnCanUpdateChanged(object sender, System.EventArgs e)
        {
            UpdateInputValidity();
        }

        public void ShowProgressPopup(ProgressPopupValueEventArgs progress)
        {
            SendToDisplays(progress);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Special inputs are a list of Ints that specify
            // update origin (card slot) 
	        var valueList = 
                e as IntListValueEventArgs;

            // Other input types are ignored; the list needs at least three entries: work surface,
            // unit and card value.
            if (valueList != null)
            {
                // Update the corresponding card
                var values = valueList.IntListValue;
                
                // The cast does not check the value, so an undefined card makes RequestUpdate
                // throw; its boolean result is discarded.
                updater.RequestUpdate(
                    workSurface: values[0],
                    unit: values[1],
                    card: (FirmwareUpdateApplication)values[2]);
            }
        }
    }
}
