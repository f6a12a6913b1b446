/*
 * Base for tile LEDs that show colours. It turns inherited status, colour and backlight state into
 * three tile messages through abstract send methods that subclasses implement. Every hook, and
 * SetMainCustomRgb, calls SendLedState. Under the shared lock, SendLedState picks a main colour,
 * an alternate colour and a status byte, then sends only those that changed unless forced. Colour
 * changes are detected by object reference, so an equal but distinct Rgb instance is sent again.
 */
namespace PRIRORA.DeviceManagement.IO.Leds
{
    using NetworkTypes;

    public abstract class RgbLed : TileLed
    {
        /// <summary>
        /// Optional override for the main colour, set by SetMainCustomRgb. When not null it
        /// replaces the palette-derived main colour outside backlight mode, including when Dim.
        /// </summary>
        private Rgb customColour;
        /// <summary>
        /// Last colour instances passed to the tile. Both start null, so the first SendLedState
        /// sends both colours.
        /// </summary>
        private Rgb mainRgbToSend;
        private Rgb altRgbToSend;
        /// <summary>
        /// Last status byte sent; null until the first send.
        /// </summary>
        private byte? sentLedStatus;

        protected abstract void SendMainRgbToTile(Rgb rgbColour);
        protected abstract void SendAltRgbToTile(Rgb rgbColour);
        protected abstract void SendLedValueToTile(byte ledValue);

        protected RgbLed(PriroraDevice tile, int num) : base(tile, num)
        {
        }

        public override void Resend()
        {
            // C# locks are re-entrant on the same thread, so the nested lock in SendLedState does
            // not block here.
            lock (m_lockObject)
            {
                SendMainBrightness(true);
                SendAltBrightness(true);
                SendLedState(true);
            }
        }

        /// <summary>
        /// Sealed so that subclasses cannot change the rule that status, colour and backlight
        /// changes all recompute the full state.
        /// </summary>
        protected override sealed void SendBacklightState(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        protected override sealed void SendLedStatus(bool forceSend = false)
        {
            SendLedState(forceSend);    
        }

        protected override sealed void SendMainColour(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        protected override sealed void SendAltColour(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        public override sealed bool SupportsVariableBrightness => false;

        protected override void SendMainBrightness(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        /// <summary>
        /// Passing null restores the main colour derived from MainColour. Passing the same instance
        /// again does nothing.
        /// </summary>
        public void SetMainCustomRgb(Rgb customRgb)
        {
            lock (m_lockObject)
            {
                if ((object)customRgb != (object)customColour)
                {
                    customColour = customRgb;
                    SendLedState(false);
                }
            }
        }

        private void SendLedState(bool forceSend)
        {
            lock (m_lockObject)
            {
                Rgb mainRgb, altRgb;
                byte ledStatusByte;
                LedStatus predictedLedStatus;

                // Backlit uses the manager's shared backlight colour for both channels and a fixed
                // status byte of 1.
                if (DisplayAsBacklit)
                {
                    mainRgb = PriroraDeviceManager.BacklightColourRgb;
                    altRgb = PriroraDeviceManager.BacklightColourRgb;
                    ledStatusByte = 1;
                }
                else
                {
                    var ledStatus = LedStatus;
                    predictedLedStatus = ledStatus;
                    // Zero main brightness forces Off before any flash check, so a flashing LED at
                    // 0% goes dark. Dim becomes On and is shown through the dimmed colour
                    // conversions instead.
                    if (MainBrightnessPercentage == 0)
                    {
                        predictedLedStatus = LedStatus.Off;
                    }
                    else if (ledStatus == LedStatus.Flash)
                    {
                        predictedLedStatus = LedStatus.Flash;
                    }
                    else if (ledStatus == LedStatus.FastFlash)
                    {
                        predictedLedStatus = LedStatus.FastFlash;
                    }
                    else if(ledStatus == LedStatus.Dim)
                    {
                        predictedLedStatus = LedStatus.On;
                    }

                    mainRgb = customColour ??
                              (ledStatus == LedStatus.Dim ? RgbLedColours.ToTileDimRgb(MainColour) : RgbLedColours.ToTileRgb(MainColour));
                    altRgb = ledStatus == LedStatus.Dim ? RgbLedColours.ToTileDimRgb(AltColour) : RgbLedColours.ToTileRgb(AltColour);
                    ledStatusByte = TileLed.GetTileLedValueFromLedStatus(predictedLedStatus);
                }

                // The cached instance is replaced and sent whenever the computed Rgb is a
                // different object, even if its values are equal.
                if ((object)mainRgb != (object)mainRgbToSend || forceSend)
                {
                    mainRgbToSend = mainRgb;
                    SendMainRgbToTile(mainRgb);
                }
                if ((object)altRgb != (object)altRgbToSend || forceSend)
                {
                    altRgbToSend = altRgb;
                    SendAltRgbToTile(altRgb);
                }
                if (!ledStatusByte.Equals(sentLedStatus) || forceSend)
                {
                    sentLedStatus = ledStatusByte;
                    SendLedValueToTile(ledStatusByte);
                }
            }
        }
    }
}
