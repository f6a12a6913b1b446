/*
 * Turns tile IDs reported by the base TileManager into LiveTile objects, choosing channel, master
 * or control tiles by type ID and refusing duplicates checked against the hardware configuration.
 * It also works out a physical console model from the detected tile IDs so that a default hardware
 * configuration file can be created. A brightness assigner control calls SetLightsBrightness,
 * which caches a scaled intensity and pushes it to the live tiles; each newly initialised tile
 * also gets the cached value. Once the base reports that all tiles were detected, one tile is
 * chosen to report PSU status, and the choice is checked again each time a tile is created after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles.Live
{
    public class LiveTileManager : TileManager
    {
        /// <summary>
        /// Sent to every live tile through SetRgbLedTransitionTime during SetInitialTileParameters.
        /// </summary>
        const int rgbLedTransitionTime = 60;

        const int maxLightsIntensity = 4095;

        /// <summary>
        /// Maps a 0–100 brightness onto the 0–4095 range the tiles take. For example, 50 gives
        /// 2047.5, which Math.Round's default to-even rounding makes 2048.
        /// </summary>
        const double lightsIntensityScale = maxLightsIntensity / 100d;

        /// <summary>
        /// A value of -1 means no brightness has arrived yet, and ApplyLightsIntensity then leaves
        /// the tiles alone.
        /// </summary>
        private int lightsIntensity;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveTileManager", SourceLevels.Warning);

        /// <summary>
        /// The tile whose switches currently carry the PsuPowerStatus assignments. It is compared
        /// by reference to decide whether anything must be reassigned.
        /// </summary>
        private LiveTile psuStatusTile;

        /// <summary>
        /// Stays false until WaitedForAllTilesToBeDetected runs. Before that, tile creation does
        /// not recompute the PSU status tile.
        /// </summary>
        private bool allTilesDetected;

        /// <summary>
        /// Registers this manager as the shared device manager instance. The intensity starts at -1
        /// so lights are untouched until the assigner control delivers a brightness to
        /// SetLightsBrightness.
        /// </summary>
        public LiveTileManager(bool applicationWasRestarted) : base(30d, applicationWasRestarted)
        {
            PriroraDeviceManager.Instance = this;
            LightsIntensity = -1;
            new BrightnessAssignerControl(SetLightsBrightness, "LightsBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0);
        }

        private int LightsIntensity
        {
            get { return lightsIntensity; }
            set { lightsIntensity = value; }
        }

        public static readonly ushort BitmapDisplayMinimumIntensity = 17;
        public static readonly ushort RgbFlagMinimumIntensity = 2;
        public static readonly ushort SurfaceButtonMinimumIntensity = 3;
        public static readonly ushort MonoLedMinimumIntensity = 5;

        /// <summary>
        /// Filters Devices() to live tiles again on every access, so callers always see the current
        /// set.
        /// </summary>
        protected IEnumerable<LiveTile> LiveTiles => Devices().OfType<LiveTile>();

        /// <summary>
        /// Stores tile configuration when calibration display is switched off.
        /// </summary>
        protected override void DisplayCalibrationStateChanged(bool isOn)
        {
            if (!isOn)
            {
                SaveTileConfiguration();
            }
        }

        /// <summary>
        /// Converts each tile ID to its type ID and returns the first master-tile match. L500 and
        /// L300 masters are split by whether an Lx50 control tile is present; for example, an L300
        /// master plus an Lx50 control gives L350. The result is Unknown when no known master type
        /// is present.
        /// </summary>
        private PhysicalModel GetPhysicalModel(IEnumerable<int> tileIds)
        {
            var result = tileIds.Select(LiveTile.TileIdToTileTypeId).ToList();
            // The first match wins, so the order of these checks matters. A set containing both
            // expander and L500 master tiles gives LiveExpander.
            if (result.Contains(MasterTile.LiveExpanderTypeId))
            {
                return PhysicalModel.LiveExpander;
            }
            if (result.Contains(MasterTile.L500TypeId))
            {
                return result.Contains(ControlTile.Lx50TypeId) ? PhysicalModel.L550 : PhysicalModel.L500L500Plus;

            }
            if (result.Contains(MasterTile.L200TypeId))
            {
                return PhysicalModel.L200;
            }
            if (result.Contains(MasterTile.L300TypeId))
            {
                return result.Contains(ControlTile.Lx50TypeId) ? PhysicalModel.L350 : PhysicalModel.L300;
                
            }

            if (result.Contains(MasterTile.L100TypeId))
            {
                return PhysicalModel.L100;
            }

            if (result.Contains(MasterTile.L450TypeId))
            {
                return PhysicalModel.L450;
            }

            if (result.Contains(MasterTile.L650TypeId))
            {
                return PhysicalModel.L650;
            }

            return PhysicalModel.Unknown;
        }

        /// <summary>
        /// On a console, or when pretending to be one, the model comes from the detected tiles and
        /// an Unknown model only logs a warning. Otherwise the model reported by the capabilities
        /// viewer is used.
        /// </summary>
        protected override void GenerateHardwareConfigFile(IEnumerable<int> tileIds)
        {
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                var physicalModel = GetPhysicalModel(tileIds);

                if (physicalModel != PhysicalModel.Unknown)
                {
                    ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(physicalModel, true);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "GenerateHardwareConfigFile can't build HardwareConfig file as PhysicalModel is Unknown");
                }
            }
            else
            {
                ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(),
                    true);
            }
        }


        /// <summary>
        /// Returns null whenever the tile must not be created. That covers an unknown type, a
        /// configured control or master that is already present, an unconfigured channel tile, an
        /// unconfigured duplicate control or master, a channel tile without a bay regular, and any
        /// type ID the switch below does not handle.
        /// </summary>
        protected override Tile CreateTileFromTileId(int tileId)
        {
            var matcher = new TileTypeMatcher();
            var tileTypeId = LiveTile.TileIdToTileTypeId(tileId);
            matcher.tileType = LiveTile.TileTypeIdToTileType(tileTypeId);
            if (matcher.tileType == TileType.Unknown)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile of unknown type with ID 0x{0:x4}.", tileId);
                return null;
            }
            // Unknown here means the hardware configuration gives no type for this ID, and the
            // tile is handled as misconfigured.
            var configuredTileType = ConsoleHardwareConfigStore.GetTileTypeFromTileId(tileId);

            if (configuredTileType != TileType.Unknown)
            {
                // For configured tiles, at most one control tile and one master tile are allowed.
                // Existing channel tiles never count as duplicates.
                if (LiveTiles.Any(matcher.MatchesConfiguredType))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile with type {0} and ID 0x{1:x4}. It is in the hardware configuration but we have already created one of this type.", matcher.tileType, tileId);
                    return null;
                }
            }
            else
            {
                // Channel tiles need a bay regular from the configuration, so an unconfigured one
                // is rejected outright.
                if (matcher.tileType.IsChannelTileType())
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "NOT CREATING misconfigured channel tile with ID 0x{0:x4}.", tileId);
                    return null;
                }
                //This checks if we already have a control or master tile and does not create a new one            
                if (LiveTiles.Any(matcher.MatchesMisconfiguredType))
                {
                   trace.TraceEvent(TraceEventType.Error, 0, "NOT CREATING misconfigured tile with type {0} and ID 0x{1:x4} as we have already created one.", matcher.tileType, tileId);
                    return null;
                }
                
                trace.TraceEvent(TraceEventType.Warning, 0, "Creating misconfigured tile with type {0} and ID 0x{1:x4} as we haven't already created one.", matcher.tileType, tileId);
            }

            LiveTile tileToReturn = null;
            // Type ID 1 builds a channel tile, IDs 2 and 4–10 build master tiles, and IDs 3 and 15
            // build control tiles.
            switch (tileTypeId)
            {
                case 1:
                    var bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
                    if (bayRegular != null)
                    {
                        tileToReturn = new ChanTile(tileId, this, bayRegular.Value);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "NOT CREATING channel tile with tile ID 0x{0:x4} as cannot find bay regular. Check your hardware configuration file.",
                            tileId);
                    }
                    break;
                case 2:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    tileToReturn = new MasterTile(tileId, LiveTile.TileTypeIdToTileType(tileTypeId), this);
                    break;
                case 3:
                case 15:
                    tileToReturn = new ControlTile(tileId, LiveTile.TileTypeIdToTileType(tileTypeId), this);
                    break;
            }
            return tileToReturn;
        }

        /// <summary>
        /// After the base setup, a live tile gets the cached strip-light intensity, the RGB LED
        /// transition time, and the LCD contrast values stored for its serial. A configuration is
        /// created for that serial if none exists.
        /// </summary>
        protected override void SetInitialTileParameters(Tile tile)
        {
            base.SetInitialTileParameters(tile);
            trace.TraceEvent(TraceEventType.Information, 0, "SetInitialTileParameters for live tile " + tile.Serial);
            var lTile = tile as LiveTile;
            if (lTile != null)
            {
                ApplyLightsIntensity(lTile);
                lTile.SetRgbLedTransitionTime(rgbLedTransitionTime);
                var config = TileConfigurationData.GetOrCreateTileConfigFromSerial(tile.Serial);
                // Index and Contrast are cast to byte, so only their low eight bits reach the
                // tile.
                foreach (var setting in config.LcdDisplaySettings)
                {
                    lTile.SetBitmapDisplayContrast((byte) setting.Index, (byte) setting.Contrast);
                }
                
            }
            else
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "SetInitialTileParameters tile " + tile.Serial + " was not a live tile");
            }   
        }

        /// <summary>
        /// Update the chache when we get a new lights intensity value
        /// </summary>
        /// <param name="newIntensity"></param>
        private void SetLightsBrightness(double newIntensity)
        {
            // The value is cached first so that tiles created later pick it up in
            // SetInitialTileParameters.
            LightsIntensity = (int)Math.Round( newIntensity*lightsIntensityScale);
            
            foreach (var t in LiveTiles)
            {
                ApplyLightsIntensity(t);
            }
        }

        /// <summary>
        /// Save LED brightness 
        /// </summary>
        /// <param name="tile"></param>
        private void ApplyLightsIntensity(LiveTile tile)
        {
            // Skips the update until a brightness has been received, because -1 cast to ushort
            // would become 65535.
            if (LightsIntensity < 0)
            {
                return;
            }

            // Only tile types with strip lights take a global intensity.
            if (tile.TileType.HasStripLights())
            {
                tile.SetStripLightsGlobalIntensity((ushort)LightsIntensity);
            }
        }

        /// <summary>
        /// Marks detection as finished and makes the first choice of PSU status tile.
        /// </summary>
        protected override void WaitedForAllTilesToBeDetected()
        {
            allTilesDetected = true;
            trace.TraceEvent(TraceEventType.Verbose, "Finished waiting for all tiles to be detected");
            UpdatePsuStatusTile();
        }

        /// <summary>
        /// Once initial detection is over, a late tile may be a better PSU status reporter, so the
        /// choice is made again.
        /// </summary>
        protected override void OnTileCreated(PriroraDevice tile)
        {
            base.OnTileCreated(tile);
            trace.TraceEvent(TraceEventType.Verbose, "A new tile " + tile.Serial + " has been created.");
            if (allTilesDetected)
            {
                UpdatePsuStatusTile();
            }
        }

        /// <summary>
        /// Does nothing if the preferred tile has not changed. Otherwise the old tile's PSU
        /// controls are assigned No Function and the new tile's controls are assigned
        /// PsuPowerStatus.
        /// </summary>
        private void UpdatePsuStatusTile()
        {          
            var nextPsuStatusTile = FindPsuStatusTile(LiveTiles);
            if (psuStatusTile == nextPsuStatusTile)
                return;

            if (psuStatusTile != null)
            {
                var psus = psuStatusTile.GetPsuStatusControls();
                for (var i = 0; i < psus.Count(); i++)
                {
                    // This assigns all of unused power switches from the tile to 'No Function'
                    Assigner.TheAssigner.AssignById(psus[i], CommonFunctionIds.NoFunctionId);
                }
            }

            if (nextPsuStatusTile != null)
            {
                var psus = nextPsuStatusTile.GetPsuStatusControls();
                PriroraAssert.Assert(psus.Count() > 0, $"Tile ID: {nextPsuStatusTile.TileId} serial : {nextPsuStatusTile.Serial} does not have any Psu Status controls");
                for (var i = 0; i < psus.Count(); i++)
                {
                    // The loop index is passed as the assignment index, so the controls take
                    // successive PsuPowerStatus positions 0, 1, 2 and so on.
                    Assigner.TheAssigner.AssignByName(psus[i], "PsuPowerStatus", AssignerRegularity.PerConsole, 0, i, AssignerFunctionLocation.ControlSurface);
                }

                // Asks the tile for its switch states so the newly assigned functions receive
                // their starting values.
                nextPsuStatusTile?.GetControlStates(LiveTile.RequestControlStates.Switches); // queue up all the initial values
            }

            // Stored even when null, so a later tile can take over and nothing is unassigned
            // twice.
            psuStatusTile = nextPsuStatusTile;
        }

        /// <summary>
        /// Only tiles with power-status switches qualify. Control tiles come first, then master
        /// tiles, then the rest. Because LINQ ordering is stable, ties keep the enumeration order.
        /// When no tile qualifies, every tile is logged and null is returned.
        /// </summary>
        private LiveTile FindPsuStatusTile(IEnumerable<LiveTile> tiles)
        {
            var candidate = tiles.Where((t => t.TileType.HasPowerStatusSwitches())).OrderByDescending(t =>
                                t.TileType.IsControlTileType())
                            .ThenByDescending(t => t.TileType.IsMasterTileType())
                            .FirstOrDefault();
            if (candidate == null)
            {
                trace.TraceEvent(TraceEventType.Warning, "Unable to determine which tile is responsible for reporting the psu status.");
                foreach (var tile in tiles)
                {
                    trace.TraceEvent(TraceEventType.Warning, $"Tile Serial {tile.Serial}, TileType: {tile.TileType}, HasPowerStatusSwitches: {tile.TileType.HasPowerStatusSwitches()}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose,
                    $"Tile {candidate.TileId} ({candidate.Serial}) of type {candidate.TileType} set to report the psu status.");
            }

            return candidate;
        }


        /// <summary>
        /// Holds the type of the candidate tile and serves as the predicate run over the existing
        /// live tiles to detect duplicates.
        /// </summary>
        private sealed class TileTypeMatcher
        {
            public TileType tileType;


            /// <summary>
            /// An existing channel tile never matches. Any control tile matches a control
            /// candidate, any master tile matches a master candidate, and other types match only on
            /// exact equality.
            /// </summary>
            internal bool MatchesConfiguredType(LiveTile tile)
            {
                if (tile.TileType.IsChannelTileType())
                    return false;

                if (tile.TileType.IsControlTileType())
                    return this.tileType.IsControlTileType();

                if (tile.TileType.IsMasterTileType())
                {
                    return this.tileType.IsMasterTileType();
                }

                return (tile.TileType == (this.tileType));
            }

            /// <summary>
            /// Same as MatchesConfiguredType except that channel tiles are not excluded first. Only
            /// non-channel candidates reach this check, so an existing channel tile still fails the
            /// equality test.
            /// </summary>
            internal bool MatchesMisconfiguredType(LiveTile tile)
            {
                if (tile.TileType.IsControlTileType())
                    return this.tileType.IsControlTileType();

                if (tile.TileType.IsMasterTileType())
                {
                    return this.tileType.IsMasterTileType();
                }

                return (tile.TileType == (this.tileType));
            }
        }
    }
}
