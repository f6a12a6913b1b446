/*
 * Drives one tile LED from an assigner's prepare and value events, choosing between showing the
 * value's own colour and status, showing the LED as backlit, or switching it off. Prepare records
 * output and input validity and a side-channel colour, and forgets the last value. Display stores
 * each LED value and applies it. Lock mode and test mode override the backlight and
 * update-suppression flags that come from the constructor flags. A change of lock mode and the
 * device manager's backlight colour event both replay the stored value so the LED is re-evaluated.
 */
using System;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.TelviLor;

namespace PRIRORA.DeviceManagement
{
    public class LedAssignerOutputHandler: IDisplayer
    {
        /// <summary>
        /// Flags can be combined; the constructor copies them into base values that lock mode and
        /// test mode fall back to.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            DisableBacklight = 1,
            IgnoreDisplayUpdates = 2,
        }

        private readonly TileLed TileLed;
        /// <summary>
        /// Constructor-given backlight setting, restored when test mode ends and OR'd with lock
        /// mode when lock mode changes.
        /// </summary>
        private readonly bool BaseDisableBacklight;
        private readonly bool BaseIgnoreDisplayUpdates;

        private OutputValidity mOutputValidity = OutputValidity.OutputValidUnknown;
        private InputValidity mInputValidity = InputValidity.InputValidUnknown;
        private bool mInLockMode;
        private bool mInTestMode;
        private bool mDisableBacklight;
        private bool mIgnoreDisplayUpdates;
        /// <summary>
        /// Last LED value shown since the most recent prepare; prepare sets it to null, so until a
        /// new value arrives there is nothing to replay.
        /// </summary>
        private ValueEventArgs mLastValue;
        private LedColourType mSideChannelColour;

        public LedAssignerOutputHandler(TileLed tileLed, Flags flags = Flags.None)
        {
            BaseDisableBacklight = mDisableBacklight = flags.HasFlag(Flags.DisableBacklight);
            BaseIgnoreDisplayUpdates = mIgnoreDisplayUpdates = flags.HasFlag(Flags.IgnoreDisplayUpdates);
            TileLed = tileLed;
            tileLed.SetAssignerOutputHandler(this);

            // Backlight colour changes replay the last value so the backlit or off state is worked
            // out again.
            PriroraDeviceManager.BacklightColourChanged += PriroraDeviceManager_BacklightColourChanged;
        }

        public bool InLockMode
        {
            get => mInLockMode;
            set
            {
                mInLockMode = value;
                // Lock mode forces the backlight off, and leaving it restores the constructor
                // setting; the stored value is replayed so the change shows at once.
                mDisableBacklight = value || BaseDisableBacklight;

                if (mLastValue != null)
                {
                    HandleDisplay(mLastValue);
                }
            }
        }

        public bool InTestMode
        {
            get => mInTestMode;
            set
            {
                mInTestMode = value;
                // Test mode turns the backlight off and lets display updates through even if
                // IgnoreDisplayUpdates was given. Leaving test mode restores both base flags
                // whatever the lock mode is, and no value is replayed, so the change appears with
                // the next prepare or value.
                if (value)
                {
                    mDisableBacklight = true;
                    mIgnoreDisplayUpdates = false;
                }
                else
                {
                    mDisableBacklight = BaseDisableBacklight;
                    mIgnoreDisplayUpdates = BaseIgnoreDisplayUpdates;
                }
            }
        }

        private void PriroraDeviceManager_BacklightColourChanged(object sender, EventArgs e)
        {
            if (mLastValue != null)
            {
                HandleDisplay(mLastValue);
            }
        }

        void IDisplayer.RequestPrepare(PrepareEventArgs e)
        {
            HandlePrepare(e);
        }

        public void HandlePrepare(PrepareEventArgs e)
        {
            // A null prepare leaves validity, colour and the stored value untouched.
            if (e == null)
            {
                return;
            }

            var tileLed = TileLed;
            mOutputValidity = e.OutputValid;
            mInputValidity = e.InputValid;
            mSideChannelColour = e.BaseColour;

            // Output validity is not looked at here: the LED is switched off with its colour
            // cleared unless input is valid and the backlight is allowed, in which case it is
            // shown backlit.
            if (mInputValidity != InputValidity.InputValid || mDisableBacklight)
            {
                tileLed.LedStatus = LedStatus.Off;
                tileLed.MainColour = LedColourType.NotSet;
                tileLed.DisplayAsBacklit = false;
            }
            else
            {
                tileLed.DisplayAsBacklit = true;
            }
            // Dropping the stored value stops a value from the previous assignment being replayed
            // by lock or colour changes.
            mLastValue = null;
        }

        void IDisplayer.RequestDisplayValue(ValueEventArgs e, bool? useColour2, uint? maxPercentage)
        {
            HandleDisplay(e);
        }

        public void HandleDisplay(ValueEventArgs e)
        {
            // Only LED values are stored and shown; any other type returns without touching the
            // LED or the stored value.
            if (e is LedValueEventArgs ledValues)
            {
                mLastValue = e;
            }
            else
            {
                return;
            }
            var tileLed = TileLed;

            // A valid output with a status other than off shows the value itself. With updates
            // ignored, the LED is left exactly as it was and does not fall through to the backlit
            // rule.
            if (mOutputValidity == OutputValidity.OutputValid && ledValues.LedStatus != LedStatus.Off)
            {
                if (!mIgnoreDisplayUpdates)
                {
                    // White is used when neither the value nor the side channel gives a colour;
                    // otherwise GetDisplayColour combines the value's colour with the side-channel
                    // colour.
                    var computedColour = (ledValues.MainColour == LedColourType.NotSet && mSideChannelColour == LedColourType.NotSet)
                        ? LedColourType.White : ledValues.MainColour.GetDisplayColour(mSideChannelColour);
                    tileLed.MainColour = computedColour;
                    tileLed.DisplayAsBacklit = false;
                    tileLed.AltColour = ledValues.AltColour;
                    tileLed.LedStatus = ledValues.LedStatus;
                }
            }
            else if (mInputValidity != InputValidity.InputValid || mDisableBacklight)
            {
                tileLed.LedStatus = LedStatus.Off;
                tileLed.DisplayAsBacklit = false;
            }
            else
            {
                tileLed.DisplayAsBacklit = true;
            }
        }
    }
}
