/*
 * Drives physical USB lighting tiles: it builds tile objects from hardware tile IDs, picks a
 * hardware model from the connected tile types, and applies strip-light brightness. The
 * constructor registers this instance as TileManager.Instance and hooks SetLights to a remote
 * brightness control. SetLights stores the brightness and pushes it to the existing tiles, while
 * SetInitialTileParameters gives each tile added later that stored value plus its RGB transition
 * time and LCD contrast. Tile creation checks the tile against the hardware configuration store
 * and refuses duplicates before it builds a channel, master or control tile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.USBTiles;
using PRIRORA.USBTiles.Configuration;
using PRIRORA.USBTiles.Live;
using PRIRORA.UtilsLib;

namespace USBTiles.Live {

    public class LiveTileManager : TileManager {

        private const int InitialRgbLedTransitionTime = 60;
        private const int ScalingPercent = 132;
        private const int IntensityStep = 1;
        protected const double SurfaceIntensityScalingFactor = 1.32;
        private const int MaxSurfaceIntensity = 4095;
        private const double IntensityPerPercent = 40.95;

        private int _lightsIntensity;

        // Construction.................

        public LiveTileManager(bool applicationWasRestarted)
            : base(true, ScaleToSurfaceIntensity(30), applicationWasRestarted) {

            // Set before any brightness callback can arrive, so code that reaches the manager
            // through TileManager.Instance finds this object.
            TileManager.Instance = this;

            // Default for when never set by user is -1.
            LightsIntensity = -1;

            // Construct the AssignerControl that allows the lights to be controlled remotely.
            const AssignerRegularity kPublishEvery1s = AssignerRegularity.EachSecond;
            const int kWriteToSysLogLevel = 0;
            // SetLights is the callback, so a remote brightness change stores the level and
            // applies it to every live tile.
            new BrightnessAssignerControl(SetLights, "LightsBrightnessCtrl", kPublishEvery1s,
                kWriteToSysLogLevel, 0);
        }
        private static readonly SeverityTraceSource LiveTileManagerTrace = new SeverityTraceSource("LiveTileManager",
            SourceLevels.Warning);

        public static readonly ushort BitmapDisplayMinimumIntensity = 17;


        public static readonly ushort RgbFlagMinimumIntensity = 2;


        public static readonly ushort SurfaceButtonMinimumIntensity = 3;


        public static readonly ushort MonoLedMinimumIntensity = 5;

        // Scales a percentage to the surface intensity range.
        private static double ScaleToSurfaceIntensity(double percentageIntensity) {
            // Math.Round uses round-half-to-even by default; for example 30 percent gives 30 *
            // 1.32 = 39.6, rounded to 40, times IntensityStep 1, so the constructor hands the base
            // an intensity of 40.
            return Math.Round(percentageIntensity * SurfaceIntensityScalingFactor) * IntensityStep;
        }

        /// <summary>
        /// Holds the strip-light level in raw units, 0 to 4095 when 0 to 100 percent is given, or
        /// -1 until SetLights has run at least once; ApplyLightsIntensity treats any negative value
        /// as "not set".
        /// </summary>
        int LightsIntensity {
            // The current intensity to which the lights should be set.
            get { return _lightsIntensity; }
            set { _lightsIntensity = value; }

        }
        /// <summary>
        /// Saves the tile configuration when calibration ends, so changes made during calibration
        /// are stored once rather than on every edit.
        /// </summary>
        protected override void DisplayCalibrationStateChanged(bool isOn) {
            if (!isOn) {
                SaveTileConfiguration();
            }
        }

        // Determine the model from the tiles being published.
        private PhysicalModel DetermineModel(IEnumerable<int> tileIds) {
            // Get a list of known tile types.
            var tileTypes = tileIds.Select(LiveTile.TileIdToTileTypeId /* convert tileId to tileType */).ToList<int>();

            // The order of the following test determines the semantics of current physicalModel emulator config file names.
            // Keep it unless we change configuration directory structure. 
            if (tileTypes.Contains(2) == true) {
                // Tile type 15 being present is the only thing that separates the Modular variant
                // from the Genesis variant, and this is checked only for types 2 and 4.
                if (tileTypes.Contains(15) == false) {
                    return PhysicalModel.GenesisLm24UsbTiles;
                } else {
                    return PhysicalModel.ModularLm24UsbTiles;
                }

            } else if (tileTypes.Contains(4) == true) {
                if (tileTypes.Contains(15) == false) {
                    return PhysicalModel.GenesisTriumph4UsbTiles;
                } else {
                    return PhysicalModel.ModularTriumph4UsbTiles;
                }

            } else if (tileTypes.Contains(5) == true) {
                return PhysicalModel.GenesisMogul4UsbTiles;

            } else if (tileTypes.Contains(6) == true) {
                return PhysicalModel.GenesisDuchess2UsbTiles;

            } else if (tileTypes.Contains(7) == true) {
                return PhysicalModel.GenesisKing2UsbTiles;

            } else {
                return PhysicalModel.Unknown;
            }

        }

        protected override void GenerateHardwareConfigFile(IEnumerable<int> tileIds) {
            // On a console, or when pretending to be one, the model comes from the attached tiles;
            // otherwise the current model reported by the capabilities viewer is used and the tile
            // IDs are ignored.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) {
                var physicalModel = DetermineModel(tileIds);
                if (physicalModel != PhysicalModel.Unknown) {
                    ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists((physicalModel), true);
                } else {
                    // With an Unknown model, no hardware config file is ensured; only a warning is
                    // traced.
                    LiveTileManagerTrace.TraceEvent(TraceEventType.Warning, 0,
                        "GenerateHardwareConfigFile can't build HardwareConfig file as PhysicalModel is Unknown");
                }
            } else {
                ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(PRIRORA.RalneRen.SettingsViewer.SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue(), true);
            }
        }
        protected override Tile CreateTileFromTileId(int tileId) {
            var tileType = LiveTile.TileIdToTileTypeId(tileId);
            var tileTypeResult = LiveTile.TileTypeIdToTileType(tileType);

            // An unknown tile type returns null at once, before any duplicate check.
            if (tileTypeResult == TileType.Unknown) {
                LiveTileManagerTrace.TraceEvent(TraceEventType.Error, 0,
                    "NOT CREATING tile of unknown type with ID 0x{0:x4}.", tileId);
                return null;
            }

            // Find the type of tile that would come from the given tileId and make sure its not 
            // already in the tile set.
            if (ConsoleHardwareConfigStore.GetTileTypeFromTileId(tileId) != ControllerTileType.Invalid) {
                // The tile ID is in the hardware configuration. Channel tiles may appear many
                // times, but control and master tiles are compared by category, so a second
                // control tile is refused even if its exact type differs. Other existing tiles
                // block only a tile of the same type.
                if (Tiles.Any(delegate (Tile tile) {
                    if (tile.TileType.IsChannelTileType() == true) {
                        return false;
                    } else if (tile.TileType.IsControlTileType() == true) {
                        return tileTypeResult.IsControlTileType() == true;
                    } else if (tile.TileType.IsMasterTileType() == true) {
                        return tileTypeResult.IsMasterTileType() == true;
                    } else {
                        return tile.TileType == tileTypeResult;
                    }
                }) == true) {
                    LiveTileManagerTrace.TraceEvent(TraceEventType.Error, 0,
                        "NOT CREATING tile with type {0} and ID 0x{1:x4}. It is in the hardware configuration but we have already created one of this type.",
                        tileTypeResult, tileId);
                    return null;
                }
            } else {
                // The tile ID is not in the hardware configuration. A channel tile is refused
                // outright, because creating one needs a bay regular from that configuration.
                if (tileTypeResult.IsChannelTileType() == true) {
                    LiveTileManagerTrace.TraceEvent(TraceEventType.Error, 0,
                        "NOT CREATING misconfigured channel tile with ID 0x{0:x4}.", tileId);
                    return null;
                } else if (Tiles.Any(delegate (Tile tile) {
                    if (tile.TileType.IsControlTileType() == true) {
                        return tileTypeResult.IsControlTileType() == true;
                    } else if (tile.TileType.IsMasterTileType() == true) {
                        return tileTypeResult.IsMasterTileType() == true;
                    } else {
                        return tile.TileType == tileTypeResult;
                    }
                }) == true) {
                    LiveTileManagerTrace.TraceEvent(TraceEventType.Error, 0,
                        "NOT CREATING misconfigured tile with type {0} and ID 0x{1:x4} as we have already created one.",
                        tileTypeResult, tileId);
                    return null;
                } else {
                    // A misconfigured non-channel tile is still created when no tile of its kind
                    // exists yet, so a single unlisted master or control tile keeps working.
                    LiveTileManagerTrace.TraceEvent(TraceEventType.Warning, 0,
                        "Creating misconfigured tile with type {0} and ID 0x{1:x4} as we haven't already created one.",
                        tileTypeResult, tileId);
                }
            }

            LiveTile tileToCreate = null;
            switch (tileType) {
                case 1:
                    // A null bay regular leaves tileToCreate null, so the method returns null
                    // after tracing the error.
                    var bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
                    if (bayRegular != null) {
                        tileToCreate = new ChanTile(tileId, this, bayRegular.Value);
                    } else {
                        LiveTileManagerTrace.TraceEvent(TraceEventType.Error, 0,
                            "NOT CREATING channel tile with tile ID 0x{0:x4} as cannot find bay regular. Check your hardware configuration file.",
                            tileId);
                    }
                    break;

                // Each master type ID maps to its own TileType. A type ID missing from this switch
                // leaves tileToCreate null and returns null without a trace.
                case 2:
                    tileToCreate = new MasterTile(tileId, TileType.SkyFistMaster, this);
                    break;
                case 4:
                    tileToCreate = new MasterTile(tileId, TileType.MogulLight4Master, this);
                    break;
                case 5:
                    tileToCreate = new MasterTile(tileId, TileType.JeweledLight4Master, this);
                    break;
                case 6:
                    tileToCreate = new MasterTile(tileId, TileType.Thousand2Master, this);
                    break;
                case 7:
                    tileToCreate = new MasterTile(tileId, TileType.SquareLight2Master, this);
                    break;
                case 3:
                    tileToCreate = new ControlTile(tileId, TileType.SkySkirt, this);
                    break;
                case 15:
                    tileToCreate = new ControlTile(tileId, TileType.FalseControl, this);
                    break;
            }

            return tileToCreate;
        }



        protected override void SetInitialTileParameters(Tile tile) {
            // The base setup runs first, so the settings below are applied on top of the defaults
            // it sets.
            base.SetInitialTileParameters(tile);
            var liveTile = tile as LiveTile;
            if (liveTile != null) {
                // Gives a tile attached after a brightness change the same level as the others;
                // nothing is sent while LightsIntensity is still -1.
                ApplyLightsIntensity(liveTile);
                liveTile.SetRgbLedTransitionTime(InitialRgbLedTransitionTime);
                var tileConfig = TileConfigurationData.GetTileFromSerial(tile.Serial);
                // Each LCD setting's index and contrast are narrowed to bytes before they are
                // sent, so values above 255 wrap around.
                foreach (var colorSetting in tileConfig.LcdDisplaySettings) {
                    liveTile.SetBitmapDisplayContrast((byte)colorSetting.Index, (byte)colorSetting.Contrast);
                }
            }
        }

        /// <summary>
        /// The override uses the same percentage-to-surface scaling as the base constructor
        /// argument, so both paths give matching values.
        /// </summary>
        protected override double ToSurfaceIntensity(double percentageIntensity) {
            return ScaleToSurfaceIntensity(percentageIntensity);
        }

        /// <summary>
        /// Sets the strip lights of all tiles to the given percentage of full intensity.
        /// Retains <paramref name="percentageIntensity"/> for later initialization of new tiles.
        /// </summary>
        private void SetLights(double percentageIntensity) {
            // Stores the level before taking the lock, so a tile set up in
            // SetInitialTileParameters during this loop still picks up the new value. Example: 20
            // percent * 40.95 = 819.
            LightsIntensity = (int)Math.Round(percentageIntensity * IntensityPerPercent);
            // Holds m_tilesLockObj while walking Tiles, so the collection isn't changed during the
            // loop; only LiveTile instances are updated.
            lock (m_tilesLockObj) {
                var liveTiles = Tiles.OfType<LiveTile>();
                foreach (var tile in liveTiles) {
                    ApplyLightsIntensity(tile);
                }
            }
        }
        void ApplyLightsIntensity(LiveTile liveTile) {
            // Tiles created before any brightness is set keep whatever level they already have.
            if (LightsIntensity < 0) {
                return; // intensity has not been set yet.
            }
            // Tiles whose type has no strip lights are skipped, so calling this for every tile is
            // harmless.
            if (liveTile.TileType.HasStripLights() == true) {
                liveTile.SetStripLightsGlobalIntensity((ushort)LightsIntensity);
            }

        }
    }

    internal class LiveTileByteCodes {
        public const byte Code20 = 20;
        public const byte Code23 = 23;
        public const byte Code37 = 37;
        public const byte Code24 = 24;
        public const byte Code25 = 25;
        public const byte Code26 = 26;
        public const byte Code39 = 39;
        public const byte Code40 = 40;
        public const byte Code41 = 41;
        public const byte Code45 = 45;
    }
}
