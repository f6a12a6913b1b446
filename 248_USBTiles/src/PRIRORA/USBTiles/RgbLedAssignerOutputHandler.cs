using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Drives one RGB LED from assigner display events and falls back to the tile backlight colour
    /// when no output is shown.
    /// </summary>
    public class RgbLedAssignerOutputHandler : IDisplayer
    {
        private readonly RgbLed rgbLed;
        private ValueEventArgs lastValueEventArgs;

        private LedColourType lastBaseColour;

        private readonly bool disableBacklight;
        private readonly bool ignoreDisplayUpdates;

        private bool localLedDisableOutput;
        private bool localLedUseOutput;
        private bool inLockMode;
        private bool testModeEnabled;

        private OutputValidity lastOutputValidity = OutputValidity.Invalid;
        private InputValidity lastInputValidity = InputValidity.Invalid;

        [System.Flags]
        public enum Flags
        {
            None                 = 0,
            DisableBacklight     = 1,
            IgnoreDisplayUpdates = 2,
        }

        #region Public Methods
        public RgbLedAssignerOutputHandler( RgbLed rgbLed, Flags flags = Flags.None )
        {
            localLedDisableOutput = disableBacklight = ( flags & Flags.DisableBacklight ) != 0;
            // Both local flags start from the constructor options; lock mode and test mode change
            // them later, and clearing those modes brings back the option values.
            localLedUseOutput = ignoreDisplayUpdates = ( flags & Flags.IgnoreDisplayUpdates ) != 0;

            this.rgbLed = rgbLed;
            rgbLed.AssignerOutputHandler = this;
            TileManager.BacklightColourChanged += OnBacklightColourChanged;
        }

        // Used by lock mode to force the LEDs to the state they would be in if they didn't have
        // assigned controls, which stops us from seeing what the external controller does to related
        // LEDs e.g. mute and solo on an i/o strip assigned to a fader, in which case the only LED we
        // would see by default, would be the mute.
        //
        // All the normal code necessary for sending LED updates
        // is still in effect. Set to false to return to normal operation.
        public bool InLockMode
        {
            get
            {
                return inLockMode;
            }
            set
            {
                inLockMode = value;
                // Only the backlight fallback is turned off here; assigned output is still shown,
                // because localLedUseOutput is left unchanged.
                localLedDisableOutput = value || disableBacklight;
                if ( lastValueEventArgs != null )
                {
                    // Redraws straight away with the last value so that the change shows without
                    // waiting for another update.
                    HandleDisplay( lastValueEventArgs );
                }
            }
        }

        // Used by test-mode to enable backlight off state
        public bool InTestMode
        {
            get
            {
                return testModeEnabled;
            }
            set
            {
                testModeEnabled = value;
                // Test mode forces the backlight off and the output on. Changing lock mode while
                // in test mode writes localLedDisableOutput again.
                if ( value )
                {
                    localLedDisableOutput = true;
                    localLedUseOutput = false;
                }
                else
                {
                    localLedDisableOutput = disableBacklight;
                    localLedUseOutput = ignoreDisplayUpdates;
                }
            }
        }
        #endregion

        #region Private Methods
        private void OnBacklightColourChanged( object sender, System.EventArgs e )
        {
            if ( lastValueEventArgs != null )
            {
                // Should handle the case LEDs resend on tile reconnect and need the new colour
                HandleDisplay( lastValueEventArgs );
            }
        }
        #endregion

        #region IDisplayer.cs (assigner context function handling)
        void IDisplayer.RequestPrepare(PrepareEventArgs e)
        {
            HandlePrepare(e);
        }

        public void HandlePrepare(PrepareEventArgs e)
        {
            if ( e == null )
            {
                return;
            }

            var ledHardware = this.rgbLed;
            lastOutputValidity = e.OutputValid;
            lastInputValidity = e.InputValid;
            lastBaseColour = e.BaseColour;

            // We use the LED here to display the backlight colour because we need
            // the LED colour in other handlers called subsequently to update the
            // colour while in a display update. Failing to do this would cause
            // inconsistent colouring including LEDs that don't have a control
            // assigned.
            //
            // Don't display backlight if FDA or disable backlight options set
            if ( lastInputValidity == InputValidity.Valid && !localLedDisableOutput )
            {
                ledHardware.MainColour = TileManager.BacklightColourRgb;
                ledHardware.LedValue = 1;
            }
            else
            {
                ledHardware.LedValue = 0;
                ledHardware.MainColour = RgbLedColours.ToTileRgb(LedColourType.Black);
            }

            // Cleared so that a backlight change after a prepare does not show a value from before
            // it; the next HandleDisplay sets it again.
            lastValueEventArgs = null;
        }

        void IDisplayer.RequestDisplayValue(ValueEventArgs e)
        {
            HandleDisplay(e);
        }

        public void HandleDisplay(ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;

            if ( ledValueEventArgs == null )
            {
                return;
            }

            // Keep track of last display so we can update
            // LED colour on backlight colour change.
            lastValueEventArgs = e;

            var led = this.rgbLed;

            // Output is shown only if the last prepare marked it valid; before any prepare the
            // default Invalid falls through to the backlight branches.
            if ( lastOutputValidity == OutputValidity.Valid && ledValueEventArgs.LedStatus != LedStatus.Off )
            {
                // With IgnoreDisplayUpdates the LED is left exactly as it is, with no change at
                // all.
                if ( !localLedUseOutput )
                {
                    LedColourType newColour;

                    if ( ( ledValueEventArgs.MainColour == LedColourType.Black ) &&
                         ( lastBaseColour == LedColourType.Black ) )
                    {
                        // Force display through of an off LED when we are set to
                        // black against black. Needed for the fader.
                        newColour = LedColourType.Black100;
                    }
                    else
                    {
                        newColour = LedColour.GetDisplayColour(ledValueEventArgs.MainColour, lastBaseColour);
                    }

                    led.MainColour = RgbLedColours.ToTileRgb(newColour);

                    if ( ( ledValueEventArgs.AltColour == LedColourType.Black ) && !localLedDisableOutput )
                    {
                        // A black alternate colour is replaced by the backlight colour, unless
                        // backlight output is disabled.
                        led.AltColour = TileManager.BacklightColourRgb;
                    }
                    else
                    {
                        led.AltColour = RgbLedColours.ToTileRgb(ledValueEventArgs.AltColour);
                    }

                    led.SetLedValueFromLedStatus( ledValueEventArgs.LedStatus );
                }
            }
            else if ( lastInputValidity == InputValidity.Valid && !localLedDisableOutput )
            {
                led.MainColour = TileManager.BacklightColourRgb;
                led.LedValue = 1;
            }
            else
            {
                led.LedValue = 0;
                led.MainColour = RgbLedColours.ToTileRgb(LedColourType.Black);
            }
        }
        #endregion
    }
}
