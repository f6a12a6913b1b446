/*
 * Base class for tiles that talk to hardware over a coded message protocol. Incoming messages are
 * dispatched by code to handlers that read their payload fields in a fixed order and pass the
 * values to the tile's switch, encoder and fader control lists, holding m_controlLockObj. Outgoing
 * settings such as intensity, contrast and transition time are built as TxMessages and queued
 * under a name. In configuration mode, switch and encoder events skip the controls and instead
 * change the per-LCD contrast settings kept in the manager's tile configuration data, then redraw
 * and resend them. Firmware version strings are turned into numbers in thousandths.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DeviceManagement.IO.Screen;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.ValdaRio;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using USBTiles.Live;
using USBTiles.Live.TileIO.Displays;

namespace PRIRORA.USBTiles.Live
{
    public abstract class LiveTile : Tile
    {
        private static readonly SeverityTraceSource m_logger = new SeverityTraceSource("LiveTile");
        // Colour scaling - Live tiles go too dark too fast...
        private const double LiveRedScalingFactor = 0.8;
        private const double LiveGreenScalingFactor = 1.0;
        private const double LiveBlueScalingFactor = 0.88;

        /// <summary>
        /// Shared meter descriptions whose segment thresholds are listed in ascending order; Comp
        /// and Gate use the same five thresholds.
        /// </summary>
        protected static MeterInfo s_compMeter;
        protected static MeterInfo s_gateMeter;
        protected static MeterInfo s_signalMeter;

        /// <summary>
        /// Index of the LCD whose contrast encoder 0 changes in configuration mode;
        /// SW_SELECT_LCD_FWD advances it and wraps it back to 0.
        /// </summary>
        private int m_selectedLcd = 0;
        /// <summary>
        /// Switch numbers that are acted on only in configuration mode; in normal mode the same
        /// numbers go to m_pushSwitches like any other switch.
        /// </summary>
        private const int SW_SELECT_LCD_FWD = 112;
        private const int SW_RESET_LCD_CONTRAST = 113;

        protected List<LiveLcdBitmapDisplay> m_lcdBitmapDisplays = new List<LiveLcdBitmapDisplay>();

        private readonly List<TileSwitchAssignerControl> m_psuStatusControls = new List<TileSwitchAssignerControl>();

        /// <summary>
        /// This instance initializer can use the static meters because the static constructor has
        /// finished before any instance is built.
        /// </summary>
        protected TestModeMeterCollection m_liveStripSections = new TestModeMeterCollection(
            s_signalMeter, s_gateMeter, s_compMeter);

        static LiveTile()
        {
	        s_compMeter = new MeterInfo
	        {
		        Name           = "Comp",
		        Segments = new double[] { -20, -14, -10, -6, -3 },
	        };
	        s_gateMeter = new MeterInfo
	        {
		        Name           = "Gate",
		        Segments = new double[] { -20, -14, -10, -6, -3 },
	        };
	        s_signalMeter = new MeterInfo
	        {
		        Name           = "Signal",
		        Segments = new double[] { -42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0 },
	        };
        }

        protected LiveTile(int tileId, TileType tileType, TileManager tileManager,
                           double redScalingFactor = LiveRedScalingFactor,
                           double greenScalingFactor = LiveGreenScalingFactor,
                           double blueScalingFactor = LiveBlueScalingFactor)
            : base(tileId, tileType, tileManager, redScalingFactor, greenScalingFactor, blueScalingFactor)
        {
        }

        public override string FirmwareUpdateName
        {
            get
            {
                // Channel tiles are named from the hardware configuration store by their id; every
                // other type uses its enum description.
                if (TileType.IsChannelTileType())
                {
                    return string.Format($"Tile \"{ConsoleHardwareConfigStore.GetTileNameFromTileId(TileId)}\"");
                }
                else
                {
                    return string.Format($"Tile \"{EnumExtensions.ToDescription(TileType)}\"");
                }
            }
        }

        protected LiveTileManager LiveTileManager => DeviceManager as LiveTileManager;

        /// <summary>
        /// The lock covers only fetching the reference: the caller gets the same list instance that
        /// AddPsuStatusControl appends to, not a copy.
        /// </summary>
        public IReadOnlyList<TileSwitchAssignerControl> GetPsuStatusControls()
        {
            lock (m_controlLockObj)
            {
	            return m_psuStatusControls;
            }
        }

        #region Public statics

        /// <summary>
        /// Takes bits 8 to 14 of the id, e.g. 0x0A12 &gt;&gt; 8 = 0x0A, &amp; 0x7F = 10.
        /// </summary>
        public static int TileIdToTileTypeId(int tileId) => ((tileId >> 8) & 0x7F);

        /// <summary>
        /// Any id not listed maps to Unknown rather than throwing.
        /// </summary>
        public static TileType TileTypeIdToTileType(int tileTypeId)
        {
            switch (tileTypeId)
            {
                case ChanTile.TypeId:
                    return TileType.LiveChannel;
                case MasterTile.L500TypeId:
                    return TileType.L500Master;
                case ControlTile.TypeId:
                    return TileType.LiveControl;
                case MasterTile.L300TypeId:
                    return TileType.L300Master;
                case MasterTile.LiveExpanderTypeId:
                    return TileType.LiveExpander;
                case MasterTile.L200TypeId:
                    return TileType.L200Master;
                case MasterTile.L100TypeId:
                    return TileType.L100Master;
                case MasterTile.LiveMiscFuncTypeId:
                    return TileType.LiveMiscFuncTile;
                case MasterTile.L450TypeId:
                    return TileType.L450Master;
                case MasterTile.L650TypeId:
                    return TileType.L650Master;
                case ControlTile.Lx50TypeId:
                    return TileType.Lx50Control;
                default:
                    return TileType.Unknown;
            }
        }
        #endregion

        /// <summary>
        /// Replays the current state of every output to the hardware under the control lock; the
        /// fader motors have no stored state to replay, so each one is simply enabled again.
        /// </summary>
        public override void Resend()
        {
            lock (m_controlLockObj)
            {
                foreach (var monoLed in m_monoLeds)
                {
                    monoLed.Resend();
                }

                foreach (var monoLedWord in m_monoLedWords)
                {
                    monoLedWord.Resend();
                }

                foreach (var rgbLed in m_rgbLeds)
                {
                    rgbLed.Resend();
                }

                foreach (var lcd in m_lcdBitmapDisplays)
                {
                    lcd.Resend();
                }

                foreach (var faderPositionOutput in m_faderPositionOutputs)
                {
                    faderPositionOutput.Resend();
                }

                foreach (var faderMotorEnable in m_faderMotorEnables)
                {
                    faderMotorEnable.Enable = true;
                }

                foreach (var dacOutput in m_dacOutputs)
                {
                    dacOutput.Resend();
                }
            }
        }

        public override void SetSurfaceIntensityPercentages(double surfaceIntensityPercentage)
        {
            // Maps a 0 to 100 percentage onto a 0 to 132 range, e.g. 50% gives Math.Round(66.0) =
            // 66 and 100% gives 132.
            var sendIntensity = (ushort) Math.Round(surfaceIntensityPercentage * (132.0 / 100.0));

            ushort monoLedIntensity = sendIntensity;
            ushort switchIntensity = sendIntensity;
            ushort rgbFlagLedIntensity = sendIntensity;
            ushort bitmapDisplayIntensity = sendIntensity;

            // Zero is sent unchanged for every output kind, so the surface can go fully dark; any
            // non-zero value is raised to that kind's minimum, e.g. 1% rounds to 1 and then
            // becomes the manager's minimum if that is larger.
            if (sendIntensity > 0)
            {
                // A tile that implements ITileSetsScreenIntensity supplies its own screen floor;
                // otherwise, or if that value is null, the manager's bitmap minimum is used.
                var bitmapMinimum = (this as ITileSetsScreenIntensity)?.MinScreenIntensity ?? LiveTileManager.BitmapDisplayMinimumIntensity;
                monoLedIntensity = Math.Max(sendIntensity, LiveTileManager.MonoLedMinimumIntensity);
                switchIntensity = Math.Max(sendIntensity, LiveTileManager.SurfaceButtonMinimumIntensity);
                rgbFlagLedIntensity = Math.Max(sendIntensity, LiveTileManager.RgbFlagMinimumIntensity);
                bitmapDisplayIntensity = Math.Max(sendIntensity, bitmapMinimum);
            }

            // Mono LEDs, buttons and RGBs all scale differently
            SetMonoGlobalIntensity(monoLedIntensity);
            SetButtonGlobalIntensity(switchIntensity);
            SetRgbFlagGlobalIntensity(rgbFlagLedIntensity);
            
            // Tile types without bitmap displays are never sent a display intensity message.
            if (TileType.HasBitmapDisplays())
            {
                SetBitmapDisplayGlobalIntensity(bitmapDisplayIntensity);
            }
        }

        /// <summary>
        /// A message is blocked if the base blocks it, if its code is 36, or if its code is 33 and
        /// the tile is not in fader calibration mode; &amp;&amp; binds tighter than ||, so the
        /// calibration check applies only to code 33.
        /// </summary>
        protected override bool BlockMessageWhenLocked(byte code)
        {
            if (base.BlockMessageWhenLocked(code))
            {
                return true;
            }

            if (code == 36 || code == 33 && InFaderCalibrationMode == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Error code events are never consumed here.
        /// </summary>
        protected override bool HandleErrorCodeEvent(RxMessage tileRxMessage, ushort errorCode) => false;

        private void HandleFirmwareVersionResponse(RxMessage tileRxMessage)
        {
            m_logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                $"Tile: ID 0x{TileId:x4} Firmware Version Current {tileRxMessage.GetString()} Required {RequiredSwVersion}");
        }

        /// <summary>
        /// Returning true marks the message as handled; any code not matched here goes to the base
        /// class.
        /// </summary>
        protected override bool HandleTileSpecificMessage(RxMessage tileRxMessage)
        {
            switch (tileRxMessage.Code)
            {
                case 3:
                    HandleFirmwareVersionResponse(tileRxMessage);
                    return true;
                case 0x22: 
                    HandleSwitchEvent(tileRxMessage);
                    return true;
                case 0x23:
                    HandleEncoderTouchEvent(tileRxMessage);
                    return true;
                case 0x24:
                    HandleEncoderDeltaEvent(tileRxMessage);
                    return true;
                case 0x21:
                    HandleFaderTouchEvent(tileRxMessage);
                    return true;
                case 0x20:
                    HandleFaderPositionEvent(tileRxMessage);
                    return true;
                default:
                    return base.HandleTileSpecificMessage(tileRxMessage);
            }
        }

        /// <summary>
        /// Sends request code 3 and waits up to 3000 for a reply; with no reply the result is null.
        /// </summary>
        protected override SortedDictionary<byte, uint> GetSoftwareVersion(PriroraDeviceProtocol priroraDeviceConnection)
        {
            var response = priroraDeviceConnection.SendMessageWaitForReply(3, 3000);

            if (response == null)
            {
                return null;
            }

            var versionString = response.GetString();
            // The string is read before the message goes back to the pool, since it must not be
            // used after Return.
            RxMessage.Return(response);

            var moduleVersions = new SortedDictionary<byte, uint>();

            try
            {
                // A version string like "1.25" becomes 1250; parsing uses the invariant culture, and
                // any failure is logged and gives null.
                var versionNumber = (uint) (Convert.ToDouble(versionString, CultureInfo.InvariantCulture) * 1000.0);
                // The result has exactly one entry, under module key 0. The cast truncates, so
                // "1.2345" gives 1234.
                moduleVersions.Add(0, versionNumber);
            }
            catch (Exception ex)
            {
                m_logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"GetSoftwareVersion error: {ex.Message}");
                return null;
            }

            return moduleVersions;
        }

        /// <summary>
        /// Always reports hardware version 1.
        /// </summary>
        protected override uint GetHardwareVersion(PriroraDeviceProtocol priroraDeviceConnection) => 1;

        /// <summary>
        /// Each new LED takes its loop index as its number.
        /// </summary>
        protected void AddRgbLeds(int n)
        {
            lock (m_controlLockObj)
            {
                for (var i = 0; i < n; ++i)
                {
                    m_rgbLeds.Add(new LineServiceViewOptions(this, i));
                }
            }
        }

        /// <summary>
        /// The loop index becomes the display's Num, which RefreshLcdContrastDisplay uses to look
        /// up its stored contrast and compares with m_selectedLcd.
        /// </summary>
        protected void AddLcdBitmapDisplays(int n)
        {
            lock(m_controlLockObj)
            {
                for (var i = 0; i < n; ++i)
                {
                    m_lcdBitmapDisplays.Add(new LiveLcdBitmapDisplay(this, i));
                }
            }
        }
        protected void AddPsuStatusControl(TileSwitchAssignerControl psuSwitchControl)
        {
            lock (m_controlLockObj)
            {
	            m_psuStatusControls.Add(psuSwitchControl);
            }
        }

        /// <summary>
        /// The payload is read as a ushort switch number followed by a byte state; the reads must
        /// stay in this order.
        /// </summary>
        private void HandleSwitchEvent(RxMessage tileRxMessage)
        {
            lock (m_controlLockObj)
            {
                var sw = tileRxMessage.GetUShort();
                var state = tileRxMessage.GetByte();

                if (m_logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "USB ReceiverThread: HandleSwitchEvent: sw={0}, state={1}", sw, state);
                }

                // When the tile is locked, only non-zero states are dropped; state 0 still passes
                // through.
                if (IsLocked && state != 0)
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "HandleSwitchEvent ignored state {0} as tile locked", state);
                    return;
                }

                // In configuration mode, state 0 is ignored and only the two configuration
                // switches act; other switch numbers do nothing.
                if (ConfigurationMode)
                {
                    var tileManager = PriroraDeviceManager.Instance as LiveTileManager;

                    if (state == 0 || tileManager is null)
                    {
                        return;
                    }

                    switch (sw)
                    {
                        case SW_SELECT_LCD_FWD:
                            // Example with three LCDs: 2 becomes 3, which reaches Count, so it
                            // wraps to 0.
                            ++m_selectedLcd;
                            if (m_selectedLcd >= m_lcdBitmapDisplays.Count)
                            {
                                m_selectedLcd = 0;
                            }
                            RefreshLcdContrastDisplay();
                            break;
                        case SW_RESET_LCD_CONTRAST:
                            // Every stored contrast for this tile is set to 128, then the refresh
                            // redraws the screens and sends the new values to the hardware.
                            var loaded = LiveTileManager.TileConfigurationData.GetTileFromSerial(Serial);
                            foreach (var lcdContrastSetting in loaded.LcdDisplaySettings)
                            {
                                lcdContrastSetting.Contrast = 128;
                            }
                            RefreshLcdContrastDisplay();
                            break;
                    }
                }
                else
                {
                    // Switch numbers beyond the list are ignored.
                    if (sw < m_pushSwitches.Count)
                    {
                        m_pushSwitches[sw].HandleEvent((int)state);
                    }
                }
            }
        }

        /// <summary>
        /// Encoder touches are dropped in configuration mode before the lock is taken or the
        /// payload is read.
        /// </summary>
        private void HandleEncoderTouchEvent(RxMessage tileRxMessage)
        {
            if (ConfigurationMode)
            {
	            return;
            }

            lock (m_controlLockObj)
            {
                var encoder = tileRxMessage.GetByte();
                var state = tileRxMessage.GetByte();

                if (m_logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "USB ReceiverThread: HandleEncoderTouchEvent: encoder={0}, state={1}", encoder, state);
                }

                if (encoder < m_encoderTouches.Count)
                {
                    m_encoderTouches[encoder].HandleEvent(state);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the global device manager is a LiveTileManager. On entering
        /// configuration mode the contrast screens are drawn; on leaving, each display is sent
        /// null.
        /// </summary>
        protected override void ConfigurationModeUpdated(bool configurationMode)
        {
            if (!(PriroraDeviceManager.Instance is LiveTileManager)) return;

            foreach (var lcdDisplay in m_lcdBitmapDisplays)
            {
                if (configurationMode)
                {
                    RefreshLcdContrastDisplay();
                }
                else
                {
                    lcdDisplay.Send(null);
                }
            }
        }

        /// <summary>
        /// For each display, looks up its stored contrast by Num, draws that value with the
        /// selected display highlighted, and sends it to the hardware in a contrast message.
        /// </summary>
        private void RefreshLcdContrastDisplay()
        {
            var loadedTile = LiveTileManager.TileConfigurationData.GetTileFromSerial(Serial);
            foreach (var lcdDisplay in m_lcdBitmapDisplays)
            {
                var lcdContrastSetting = loadedTile.GetLcdContrastSetting(lcdDisplay.Num);
                lcdDisplay.ShowContrastOnDisplay(lcdContrastSetting.Contrast, lcdDisplay.Num == m_selectedLcd);

                SetBitmapDisplayContrast((byte)lcdDisplay.Num, (byte)lcdContrastSetting.Contrast);
            } 
        }

        private void HandleEncoderDeltaEvent(RxMessage tileRxMessage)
        {
            lock (m_controlLockObj)
            {
                var encoder = tileRxMessage.GetByte();
                var delta = tileRxMessage.GetSByte();

                // The raw value is read as 6-bit two's complement: 32 to 63 become -32 to -1, e.g.
                // 62 gives -2, while 0 to 31 stay as they are.
                if (delta >= 32) // sign-extension
                {
                    delta -= 64;
                }

                if (m_logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "USB ReceiverThread: HandleEncoderDeltaEvent: encoder={0}, delta={1})", encoder, delta);
                }

                if (ConfigurationMode)
                {
                    var loadedTile = LiveTileManager.TileConfigurationData.GetTileFromSerial(Serial);
                    // Encoder 0 changes only the selected LCD's contrast; encoder 1 applies the
                    // same delta to every LCD. Any other encoder does nothing in this mode.
                    switch (encoder)
                    {
                        case 0:
                            var lcdContrastSettings = loadedTile.GetLcdContrastSetting(m_selectedLcd);
                            lcdContrastSettings.Contrast = LiveLcdBitmapDisplay.UpdateContrastOffset(lcdContrastSettings.Contrast, delta);
                            RefreshLcdContrastDisplay();
                            break;
                        case 1:
	                        foreach (var lcdDisplay in m_lcdBitmapDisplays)
	                        {
		                        var lcdContrastSettings2 = loadedTile.GetLcdContrastSetting(lcdDisplay.Num);
		                        lcdContrastSettings2.Contrast = LiveLcdBitmapDisplay.UpdateContrastOffset(lcdContrastSettings2.Contrast, delta);
		                        RefreshLcdContrastDisplay();
	                        }
	                        break;
                    }
                }
                else
                {
                    // In normal mode the delta goes to the matching encoder control, and
                    // out-of-range encoders are ignored.
                    if (encoder < m_encoderDeltas.Count)
                    {
                        m_encoderDeltas[encoder].HandleEvent(delta);
                    }
                }
            }
        }

        private void HandleFaderTouchEvent(RxMessage tileRxMessage)
        {
            lock (m_controlLockObj)
            {
                var fader = tileRxMessage.GetByte();
                var state = tileRxMessage.GetByte();

                if (m_logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "USB ReceiverThread: HandleFaderTouchEvent: fader={0}, state={1}", fader, state);
                }

                // A touch goes to both the fader controller and the fader touch control, and each
                // list is bounds-checked separately.
                if (fader < m_faderControllers.Count)
                {
                    m_faderControllers[fader].HandleTouchEvent(state);
                }

                if (fader < m_faderTouches.Count)
                {
                    m_faderTouches[fader].HandleEvent(state);
                }
            }
        }

        private void HandleFaderPositionEvent(RxMessage tileRxMessage)
        {
            // Fader positions are dropped in configuration mode before the payload is read.
            if (ConfigurationMode)
            {
	            return;
            }
            lock (m_controlLockObj)
            {
                var fader = tileRxMessage.GetByte();
                var position = tileRxMessage.GetUShort();

                if (m_logger.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    m_logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "USB ReceiverThread: HandleFaderPositionEvent: fader={0}, position={1}", fader, position);
                }

                if (fader < m_faderControllers.Count)
                {
                    m_faderControllers[fader].HandlePositionEvent(position);
                }
            }
        }

        /// <summary>
        /// Message 45 carries the display number followed by the contrast. The queue name includes
        /// the display number, so each display is queued under its own name.
        /// </summary>
        public void SetBitmapDisplayContrast(byte display, byte contrast)
        {
            var name = $"TileBitmapContrast{display}";
            var msg = TxMessage.Allocate(45);
            msg.AddByte(display);
            msg.AddByte(contrast);
            msg.End();
            QueueForSend(name, msg);
        }

        /// <summary>
        /// Does nothing here; subclasses can override it.
        /// </summary>
        public virtual void SetStripLightsGlobalIntensity(ushort intensity) { }

        /// <summary>
        /// Message 40 carries a single ushort transition time for the RGB LEDs.
        /// </summary>
        public void SetRgbLedTransitionTime(ushort time)
        {
            var msg = TxMessage.Allocate(40);
            msg.AddUShort(time);
            msg.End();
            QueueForSend("TileTransitionTime", msg);
        }

        /// <summary>
        /// Message 20 sends one unscaled value, unlike the button (23) and flag (37) messages,
        /// which send three colour-scaled values.
        /// </summary>
        private void SetMonoGlobalIntensity(ushort intensity)
        {
            var msg = TxMessage.Allocate(20);
            msg.AddUShort(intensity);
            msg.End();
            QueueForSend("TileMonoGlobalIntensity", msg);
        }

        private void SetButtonGlobalIntensity(ushort intensity)
        {
            var msg = TxMessage.Allocate(23);
            // Each channel is scaled and rounded on its own, e.g. with factors 0.8, 1.0 and 0.88,
            // intensity 100 sends 80, 100 and 88.
            msg.AddUShort((ushort)Math.Round(intensity * RedScalingFactor));
            msg.AddUShort((ushort)Math.Round(intensity * GreenScalingFactor));
            msg.AddUShort((ushort)Math.Round(intensity * BlueScalingFactor));
            msg.End();
            m_logger.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Setting LED intensity for Tile 0x{TileId:x4} to {intensity} (Red {RedScalingFactor} Green {GreenScalingFactor} Blue {BlueScalingFactor})");
            QueueForSend("TileGlobalIntensity", msg);
        }

        private void SetRgbFlagGlobalIntensity(ushort intensity)
        {
            // Uses the same per-channel scaling as the button message, but with message code 37.
            var msg = TxMessage.Allocate(37);
            msg.AddUShort((ushort)Math.Round(intensity * RedScalingFactor));
            msg.AddUShort((ushort)Math.Round(intensity * GreenScalingFactor));
            msg.AddUShort((ushort)Math.Round(intensity * BlueScalingFactor));
            msg.End();
            QueueForSend("TileFlagIntensity", msg);
        }

        /// <summary>
        /// Only module 0 is supported. The path is TileFirmware/FaderTileFirmware.bin under the
        /// executable's directory, and the method always returns true.
        /// </summary>
        protected override bool TryGetTileFirmwareFilename(byte moduleIndex, out string firmwareFilename)
        {
            PriroraAssert.Assert(moduleIndex == 0, "Unsupported firmware module index.");
            firmwareFilename = Path.Combine(ProcessUtil.ExecutableDirectory, FIRMWARE_RELEASE_SUB_DIR, FIRMWARE_RELEASE_FILENAME);
            return true;
        }

        protected static readonly string FIRMWARE_RELEASE_SUB_DIR = "TileFirmware";
        protected static readonly string FIRMWARE_RELEASE_FILENAME = "FaderTileFirmware.bin";

        /// <summary>
        /// Uses the same thousandths conversion as GetSoftwareVersion, but a string that cannot be
        /// parsed gives 0 instead of null.
        /// </summary>
        protected override uint ToVersionNumber(string versionString)
        {
            try
            {
                return (uint) (Convert.ToDouble(versionString, CultureInfo.InvariantCulture) * 1000.0);
            }
            catch (Exception ex)
            {
                m_logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"ToVersionNumber error: {ex.Message}");
            }

            return 0;
        }
    }
}
