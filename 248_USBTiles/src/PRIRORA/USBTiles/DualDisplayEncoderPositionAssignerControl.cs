/*
 * Drives an encoder's LED alongside its bitmap displays by recording the LED prepare and value
 * requests that arrive through IDisplayer. Each request is stored first, then forwarded to
 * PrepareLed or DisplayOnLed unless IgnoreCalls is true. When the control's own Prepare runs, the
 * base preparation happens first and the stored LED requests are replayed afterwards, so the LED
 * shows the latest state again once the displays have been prepared.
 */
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// DisplayControl that uses bidirectional bitmap displays.
    /// Supports the idea of Display without Prepare.
    /// </summary>
    public class DualDisplayEncoderPositionAssignerControl : EncoderPositionAssignerControl, IDisplayer
    {
        #region Variables
        /// <summary>
        /// The most recent prepare and value requests, kept so that Prepare can replay them; each
        /// is null until its first request arrives.
        /// </summary>
        PRIRORA.NetworkTypes.PrepareEventArgs ledPrepareEventArgs;
        PRIRORA.NetworkTypes.ValueEventArgs ledDisplayEventArgs;
        #endregion

        #region Constructors
        public DualDisplayEncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDelta, RgbLed rgbLed, IDisplaysLegendOrValue bitmapDisplay = null)
            : base(name, regularity, regular, index, encoderDelta, rgbLed, bitmapDisplay)
        {
        }

        public DualDisplayEncoderPositionAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            TileInput encoderDelta, RgbLed rgbLed, IEnumerable<IDisplaysLegendOrValue> bitmapDisplays)
            : base(name, regularity, regular, index, encoderDelta, rgbLed, bitmapDisplays)
        {
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// True only when m_ledPrepareEventArgs exists and reports OutputValid; a null
        /// m_ledPrepareEventArgs never suppresses calls.
        /// </summary>
        private bool IgnoreCalls
        {
            get { return m_ledPrepareEventArgs != null  &&  m_ledPrepareEventArgs.OutputValid == OutputValidity.OutputValid; }
        }
        #endregion

        #region IDisplayer Interface Implementation
        // Don't call Prepare if no led has been set, the bitmap displays on this function are prepared, so instead it
        // uses DisplayOnLed instead to update the values to the display.
        void IDisplayer.RequestPrepare(PrepareEventArgs ledPrepareEventArgs)
        {
            // Stored before the IgnoreCalls check, so even a suppressed request is replayed by a
            // later Prepare.
            this.ledPrepareEventArgs = ledPrepareEventArgs;
            if (!IgnoreCalls)
            {
                PrepareLed(ledPrepareEventArgs);
            }
        }

        /// <summary>
        /// Implemented explicitly, so this is reachable only through an IDisplayer reference; only
        /// the value args are used here.
        /// </summary>
        void IDisplayer.RequestDisplayValue(ValueEventArgs ledDisplayEventArgs, bool? ignored, uint? numTimesSent)
        {
            this.ledDisplayEventArgs = ledDisplayEventArgs;

            if (!IgnoreCalls)
            {
                DisplayOnLed(ledDisplayEventArgs);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Prepares the bitmapDisplays AND the base.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            // Base preparation runs first so the replayed LED requests land after the displays are
            // prepared.
            base.Prepare(e);
            if (!IgnoreCalls)
            {
                PrepareLed(this.ledPrepareEventArgs);
                DisplayOnLed(this.ledDisplayEventArgs);
            }
        }
        #endregion
    }
}
