/*
 * Manages the live tiles. It registers itself as ConditionStackServerLayout.Instance, loads or
 * creates TileConfiguration.xml, chooses the layout class to build for each tile serial, and
 * applies LCD contrast and strip-light brightness to NodeListServerLayout tiles. FreeLine creates
 * the layout from the report ID in the serial, and InsertEditor then applies the current
 * brightness and the stored LCD settings. ReplaceDisk hooks a brightness control to ExitCommand
 * and a calibration-state monitor to BatchBuildAction. Both walk every tile under the lastReason
 * lock, and the configuration is saved when calibration ends.
 */
namespace USBTiles.Live {
	using System;
	using PRIRORA.Severity;
  using System.IO;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

  public class TeltanexInfoServerLayout : ConditionStackServerLayout {
    const int messageMap = 60; // Mute high; hard stop
    const int containerCollection = 132;
    const int valuesCache = 1;
    protected const Double sessionInitialized = 1.32;
    const int cancelToken = 4095; // 0x0FFF
    const Double activeNames = 40.95;

		static readonly SeverityTraceSource firstKeywords = new SeverityTraceSource("LiveTileManager", true);
    public static readonly ushort wrapperPosition = 17; // Number of meter UInt16s
    public static readonly ushort outputSet = 2; // Number of Flag UInt16s for master tiles
    public static readonly ushort captionInstance = 3; // Number of Valid UInt16s
    public static readonly ushort childLine = 5;
    static readonly String keywordsPosition = Path.Combine(Utils.PathDictionaryServerLayout.FreeNode, "TileConfiguration.xml");
    public PRIRORA.USBTiles.Configuration.TileConfiguration firstSession;
    int variableDisposed; // Brightness
    /// <summary>
    /// -1 means no brightness has arrived yet; CleanContext skips every tile until ExitCommand sets
    /// a value.
    /// </summary>
    int LightsIntensity { get { return variableDisposed; } set { variableDisposed = value; } } // -1 for invalid
    
    public TeltanexInfoServerLayout() : base() {
			ConditionStackServerLayout.Instance = this;
			LightsIntensity = -1;
      DisconnectFunction();
    }

    public void DisconnectFunction() {
			// A missing file produces a default configuration, which ViewComponent writes straight
			// back so the file exists from then on.
			if (File.Exists(keywordsPosition)) {
				// Reload the file
				firstSession = PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.USBTiles.Configuration.TileConfiguration>.NavigateDialog(keywordsPosition);
				Console.WriteLine("Loaded configuration");
			}
			else {
				firstSession = new PRIRORA.USBTiles.Configuration.TileConfiguration();
        ViewComponent();
				Console.WriteLine("Created a blank configuration");
			}
		}

		public override void ReplaceDisk() {
			base.ReplaceDisk();
			
			// Initialise the LCD backlight brightness control.
      new DockingPaneTokenServerLayout(new DockingPaneTokenServerLayout.ImageSerializerServerLayout(ExitCommand), "LightsBrightnessCtrl", PRIRORA.NetworkTypes.AssignerRegularity.Ha, 0, 0);

			PRIRORA.AssignerLib.AutoEventAssignerControl aeac = new PRIRORA.AssignerLib.AutoEventAssignerControl("TileCalibrationStateCtrl", PRIRORA.NetworkTypes.AssignerRegularity.Ha, 0, 0);
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(aeac, "TileCalibrationState", PRIRORA.NetworkTypes.AssignerRegularity.Ha, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Monitoring);
			// BatchBuildAction receives each calibration state change from the
			// TileCalibrationState monitor.
			aeac.DisplayChanged += new EventHandler<PRIRORA.NetworkTypes.ValueEventArgs>(BatchBuildAction);
			Console.WriteLine("Created Calibration listener");
		}
		
		void BatchBuildAction(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache) {
			PRIRORA.NetworkTypes.LedValueEventArgs ledCache = syncObjectCache as PRIRORA.NetworkTypes.LedValueEventArgs;
			if (ledCache == null) {
				return;
			}
			// Any LED state other than LedFalse counts as calibration on; arguments that are not
			// LedValueEventArgs are ignored above.
			Boolean switchStatus = ledCache.LedStatus != PRIRORA.NetworkTypes.LedStatus.LedFalse;
			lock (lastReason) {
			  foreach (NodeListServerLayout slayout in UnregisterAspect.OfType<NodeListServerLayout>()) {
			    slayout.ClearContext(switchStatus);
				}
			}

			// firstSession is written back to TileConfiguration.xml only when calibration turns
			// off.
			if (!switchStatus) { // Handle calibration mode end
				PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.USBTiles.Configuration.TileConfiguration>.InsertSymbol(firstSession, keywordsPosition);
			}
		}

    protected override void RebuildCondition(IEnumerable<int> nextPropStore) {
			// Work out what hardware console config we need
			PRIRORA.NetworkTypes.PhysicalModel consolePhysical = PRIRORA.NetworkTypes.PhysicalModel.Unknown;
			// The first serial whose report ID is 0x02, 0x04 or 0x05 decides the model and ends
			// the scan; other IDs leave it Unknown and the scan goes on. If nothing matches, no
			// default file is ensured.
			foreach (Int32 serial in nextPropStore) {
				switch (NodeListServerLayout.SelectSymbol(serial)) {
					case 0x02: // L300 - Tempest
						consolePhysical = PRIRORA.NetworkTypes.PhysicalModel.Tempest;
						break;
					case 0x04: // L200 - Horus
						consolePhysical = PRIRORA.NetworkTypes.PhysicalModel.Horus;
						break;
					case 0x05: // L400 - Lark
						consolePhysical = PRIRORA.NetworkTypes.PhysicalModel.Lark;
						break;
				}
				if (consolePhysical != PRIRORA.NetworkTypes.PhysicalModel.Unknown) {
					// We want the type of console now so stop processing serials.
					break;
				}
			}

			if (consolePhysical != PRIRORA.NetworkTypes.PhysicalModel.Unknown) {
				PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(consolePhysical);
			}
		}
    
    /// <summary>
    /// Returns null and creates nothing in three cases: the tile ID is not in the hardware
    /// configuration, a 0x01 tile has no bay regular, or the report ID matches no case (this last
    /// case is not traced).
    /// </summary>
    protected override MenuItemAttributeServerLayout FreeLine(int nextPropStore) {
    	var tileType = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileTypeFromTileId(nextPropStore);
			if (tileType == PRIRORA.NetworkTypes.TileType.Unknown) {
				firstKeywords.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile with ID 0x{0:x4} as it is not in the hardware configuration. Check your hardware config file.", nextPropStore);
				return null;
			}
			
			NodeListServerLayout rememberSwitch = null;
			Int32 assignerReportId = NodeListServerLayout.SelectSymbol(nextPropStore);
			switch(assignerReportId) { // AWB Report ID encoded in serial number
				case 0x01:
				  Int32? assignOffset = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetBayRegularFromTileId(nextPropStore);
				  if (assignOffset.HasValue) {
				    rememberSwitch = new ServerDictionaryServerLayout(nextPropStore, this, assignOffset.Value);
				  } else {
						firstKeywords.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile with type ID 0x{0:x2} and tile ID 0x{1:x4} as cannot find bay regular. Check your hardware config file.", assignerReportId, nextPropStore);
					}
					break;
				case 0x02: // L300 - Tempest
				  rememberSwitch = new OutlineHelperServerLayout(nextPropStore, PRIRORA.NetworkTypes.TileType.L300MasterTile, this);
					break;
				case 0x04: // L200 - Horus
          rememberSwitch = new OutlineHelperServerLayout(nextPropStore, PRIRORA.NetworkTypes.TileType.L200MasterTile, this);
					break;
				case 0x05: // L400 - Lark
          rememberSwitch = new OutlineHelperServerLayout(nextPropStore, PRIRORA.NetworkTypes.TileType.L400MasterTile, this);
					break;
				case 0x03: // C-tile - 5010
					rememberSwitch = new DomainHelperServerLayout(nextPropStore, this);
					break;
			}
			
			return rememberSwitch;
		}

		protected override void InsertEditor(MenuItemAttributeServerLayout nextPropStore) {
			base.InsertEditor(nextPropStore);
			// Each NodeListServerLayout gets the current brightness first, then OpenStore(60),
			// then the contrast of each LCD stored for its serial.
			if (nextPropStore is NodeListServerLayout dServer) {
				CleanContext(dServer);
				dServer.OpenStore(messageMap);
				var tile = firstSession.GetTileFromSerial(nextPropStore.OpenDockingPane);
				foreach (var lcdSetting in tile.LcdDisplaySettings) {
          dServer.DeleteView((Byte)lcdSetting.Index, (Byte)lcdSetting.Contrast);
				}
			}
		}

    /// <summary>
    /// Scales by 1.32 and rounds, so 50 gives 66; valuesCache is 1, so the final product leaves the
    /// value unchanged.
    /// </summary>
    protected override Double JoinDomain(double nextPropStore) {
      return Math.Round(nextPropStore * sessionInitialized) * valuesCache;
    }

		// LCD Brightness
		void ExitCommand(Double nextPropStore) {
			// A factor of 40.95 maps 100 to 4095 (0x0FFF). Math.Round rounds halves to even, so 50
			// (2047.5) gives 2048. Every tile is then updated under lastReason, the same lock the
			// calibration handler uses.
			LightsIntensity = (Int32)Math.Round(nextPropStore * activeNames);
			lock (lastReason) {
			  foreach (NodeListServerLayout slayout in UnregisterAspect.OfType<NodeListServerLayout>()) {
			    CleanContext(slayout);
				}
			}
		}
		
		void CleanContext(NodeListServerLayout nextPropStore) {
			if (LightsIntensity < 0) {
				return;
			}
			// Only tile types with strip lights receive the brightness, through BuildDirectory.
			if (PRIRORA.NetworkTypes.TileTypeExtensions.HasStripLights(nextPropStore.BatchBuildAction)) {
				nextPropStore.BuildDirectory((UInt16)LightsIntensity);
			}
    }
    
    public void ViewComponent() {
			try {
				// A failed save is logged rather than rethrown, so construction through
				// DisconnectFunction carries on.
				PRIRORA.UtilsLib.FileSerializableObject<PRIRORA.USBTiles.Configuration.TileConfiguration>.InsertSymbol(firstSession, keywordsPosition);
			} catch (System.Exception e) {
				firstKeywords.TraceEvent(TraceEventType.Error, 0, "Error saving {0} file {1}", keywordsPosition, e);
			}
		}
	}
}
