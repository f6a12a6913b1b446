/*
 * Builds the control map of an L200, L300 or L400 master tile. The constructor first calls a run
 * of base-class setup methods. It then walks fixed index ranges of containerCollection and
 * outputSet, creating one ProjectSettingsServerLayout per named switch and registering encoder,
 * fader, meter, LED and bitmap devices through FormatDevice. Each block resets encoderOffset and
 * outputOffset to its own fixed start, so those starting values decide which slot each named
 * control gets, whatever order the blocks run in. ReplaceContext runs last and registers test
 * functions on the shared StreamTokenServerLayout singleton. BuildDirectory is the hook
 * TeltanexInfoServerLayout.CleanContext calls to push a brightness value into strip-light tiles.
 */
namespace USBTiles.Live {
	using System;
	using System.Collections.Generic;
  using PRIRORA.NetworkTypes;
  using PRIRORA.AssignerLib;

	/// <summary>
	/// TeltanexInfoServerLayout.FreeLine builds this class for report IDs 0x02, 0x04 and 0x05,
	/// passing the matching L300, L200 or L400 master tile type, so one layout serves all three.
	/// </summary>
	public class OutlineHelperServerLayout : NodeListServerLayout { // L200, L300 or L400 Master tile
		public const Int32 categoryHeader = 2;
		public const Int32 addressInitialized = 4;
		public const Int32 nodeLength = 5;

    const Int32 sessionHeader = 4;
    /// <summary>
    /// captionCount sets how many times the talkback, solo clear, solo select, DCOK status and gate
    /// and compressor meter loops run, yet their start slots 32, 16 and 40 leave room for two each;
    /// with 3 the talkback loop would reach 34 (the first output select), solo clear would reach 18
    /// (the first automation switch), and the meter loops would index past the two-entry
    /// assignBases array.
    /// </summary>
    const Int32 captionCount = 2; // Number of Talkback tiles
    const Int32 parentCategory = 52;
    const Int32 syncObjectToken = captionCount;
    const Int32 windowHandle = 57;
    const Int32 urlList = captionCount;
    const Int32 handlerCount = 1;
    const Int32 rootSession = 34;
    const Int32 parentLock = 12;
    const Int32 dataDisposed = 10;
    const Int32 colorCollection = addressInitialized / 2;
    const Int32 parentFilter = addressInitialized / 2;
    const Int32 nameLength = 3;
    const Int32 variableInitialized = 1;

		public OutlineHelperServerLayout(
			Int32 nextPropStore, //The only shared attributes of different Masters
			TileType syncObjectCache,
      ConditionStackServerLayout activeManager
		) : base(nextPropStore, syncObjectCache, activeManager, 0.8, 
        1.0, 0.88) {

      // Encoders
      SplitBuilder(rootSession);

			// Menu switches: Below encoders
			DisconnectQueue(64);

      // Main Bank select
      ToggleAssembly(variableInitialized);

			// Faders
			DeployProject(61);

			// Meters
      InsertXmlFile(addressInitialized);
						
			// Main Encoder LEDs.
			UncheckMemory(captionCount, 0);
					
			// Power status switches
			if (BatchBuildAction.HasPowerStatusSwitches()) {
			  // This call and the DCOK switch loop below use the same HasPowerStatusSwitches test,
			  // so both run or neither does.
			  DeployProject(captionCount);
			}

			// Strip lights
			if (BatchBuildAction.HasStripLights()) {
				// BuildDirectory applies the same HasStripLights test before it writes to
				// keywordsPosition[2].
				ReduceBuilder(variableInitialized, captionCount);
			}

			// faderOffset is reused later by the gate and compressor meter loops; every for loop
			// assigns it before reading it, so it does not matter whether the power-status branch
			// ran.
			Int32 encoderOffset, faderOffset;
			// Each of the captionCount DCOK status controls takes a container from 61 upward (61
			// and 62 for two), gets no output entry and uses faderOffset as its assigner index.
			if (BatchBuildAction.HasPowerStatusSwitches()) {
				encoderOffset = 61; // 0 based
				for (faderOffset = 0; faderOffset < captionCount; faderOffset++) {
					new ProjectSettingsServerLayout(
						this,
						"L300MasterTile.Switch.DCOKStatus",
					  AssignerRegularity.Ha,
							0,
							faderOffset,
						containerCollection[encoderOffset],
					  null,
					  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
						DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
					  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
						null
					);
					// Name, regularity and index match the control just built, so the input of
					// DCOK switch faderOffset is tied by name to the PsuPowerStatus setting with
					// the same index.
					Assigner.TheAssigner.AssignByName("L300MasterTile.Switch.DCOKStatus", AssignerRegularity.Ha, 0, faderOffset, AssignerControlLocation.Input, "PsuPowerStatus", AssignerRegularity.Ha, 0, faderOffset, AssignerFunctionLocation.Setting);

					encoderOffset++;
				}
			}
					
			// From here on, containers and outputs are consumed in step. The menu switches take
			// slots 0 through 11 of both arrays, with assigner indices 1 through 12 (parentLock).
			encoderOffset = 0;
			Int32 outputOffset = 0;

			// Menu switches
			for (Int32 encodersOnSide = 1; encodersOnSide <= parentLock; encodersOnSide++) {
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.MenuSwitch",
				  AssignerRegularity.Ha,
						0,
						encodersOnSide,
						containerCollection[encoderOffset++],
						outputSet[outputOffset++],
				  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
				  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}

			// The focus switches take slots 12 to 15. The mute switch reads slot 15 without
			// incrementing, and the next block resets both offsets anyway.
			encoderOffset = outputOffset = parentLock; // Offset of next container = of next fader switch

			// Fader switches: These appear on the opposite side
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Focus.CallSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Sessions,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);
			
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Focus.SoloSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			// Q uses the Queue connection and the Call switch above uses Sessions; the Solo and
			// Mute focus switches use MasterSwitch.
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Focus.QSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Queue,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			// Slot 15 closes the focus group.
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Focus.MuteSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset],
				outputSet[outputOffset],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			// Talkback switches
			encoderOffset = outputOffset = 32; // Offset of next container = of next fader switch
			// The talkback out switches take slots 32 and 33. Both have assigner index 0, so the
			// number in the name, not the index, tells them apart.
			for (Int32 talkbackOn = 1; talkbackOn <= captionCount; talkbackOn++) {
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.Talkback" + talkbackOn + ".OutSwitch",
				  AssignerRegularity.Ha,
						0,
						0,
						containerCollection[encoderOffset++],
						outputSet[outputOffset++],
				  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
				  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}
			
			// Solo switches
			encoderOffset = outputOffset = 16; // Offset of next container = of next fader switch
			// The solo clear switches take slots 16 and 17, just below the automation range that
			// starts at 18.
			for (Int32 soloOn = 1; soloOn <= captionCount; soloOn++) {
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.Solo" + (soloOn) + ".ClearSwitch",
				  AssignerRegularity.Ha,
						0,
						0,
						containerCollection[encoderOffset++],
						outputSet[outputOffset++],
					ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
					(ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}

      encoderOffset = outputOffset = rootSession; // Offset of next container = of next Master output select
			// Three output select switches share one name and differ only in assigner index 1 to
			// 3, taking slots 34, 35 and 36.
			for (Int32 soloOn = 1; soloOn <= 3; soloOn++) {
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.Solo.OutputSelectSwitch",
				  AssignerRegularity.Ha,
						0,
						soloOn,
						containerCollection[encoderOffset++],
						outputSet[outputOffset++],
				  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
				  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}

      // The solo select switches take slots 40 and 41; the main switches start right after them at
      // 42.
      encoderOffset = outputOffset = 40; // Offset of next container = of next fader switch
			for (Int32 soloOn = 1; soloOn <= captionCount; soloOn++) {
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.Solo" + (soloOn) + ".SelectSwitch",
				  AssignerRegularity.Ha,
						0,
						0,
						containerCollection[encoderOffset++],
						outputSet[outputOffset++],
					ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
					(ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}
			
			// Automation switches
			encoderOffset = outputOffset = 18;
			// The automation switches are listed as name and connection pairs, then created in
			// enumeration order from slot 18. The twelve entries fill 18 through 29, which leaves
			// slot 30 for the output of the tenth mute user switch. Only GroupSwitch uses Queue.
			Utils.FormFactoryServerLayout< string, ProjectSettingsServerLayout.ConnectionCollectionServerLayout > automationSwitches = new Utils.FormFactoryServerLayout< string, ProjectSettingsServerLayout.ConnectionCollectionServerLayout >();
			automationSwitches.EnablePane("MasterTile.Automation.NewSwitch",   ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.PrevSwitch",  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.AutoSwitch",  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.HomeSwitch",  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.StoreSwitch", ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.UndoSwitch",  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.GroupSwitch", ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Queue);
			automationSwitches.EnablePane("MasterTile.Automation.AbsSwitch",   ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.RelSwitch",   ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.UpSwitch",    ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.DownSwitch",  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			automationSwitches.EnablePane("MasterTile.Automation.GoSwitch",    ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch);
			foreach (System.Tuple<string, ProjectSettingsServerLayout.ConnectionCollectionServerLayout > assignName in automationSwitches) {
			  new ProjectSettingsServerLayout(
					this,
					assignName.Item1,
				  AssignerRegularity.Ha,
						0,
						0,
				    containerCollection[encoderOffset++],
						 outputSet[outputOffset++],
						 assignName.Item2,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
				  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}
			
			// The main switches mirror the focus group at slots 42 to 45, with Call and Q on
			// Queue; Mute reads slot 45 without incrementing.
			encoderOffset = outputOffset = 42;
			
			// Main switches
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Main.CallSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Queue,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);
			
			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Main.SoloSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Main.QSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset++],
				outputSet[outputOffset++],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Queue,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			new ProjectSettingsServerLayout(
				this,
				"MasterTile.Main.MuteSwitch",
			  AssignerRegularity.Ha,
				0,
				0,
				containerCollection[encoderOffset],
				outputSet[outputOffset],
			  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
				DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
			  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
				null
			);

			// The mute user mode switch takes slot 47, which the user switch loop below steps
			// over.
			encoderOffset = outputOffset = 47;
			{
			  new ProjectSettingsServerLayout(
					this,
					"MasterTile.MuteUserModeSwitch",
				  AssignerRegularity.Ha,
						0,
						0,
						containerCollection[encoderOffset], 
						outputSet[outputOffset],
				  ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
					DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
				  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
					null
				);
			}
			
			encoderOffset = outputOffset = 46;
			{
				// Ten mute user switches share one name and use indices 1 to 10. Switch 1 takes
				// slot 46 and the extra increment then skips 47. Switches 2 to 9 take 48 to 55.
				// Switch 10 takes container 56 but output 30, because outputOffset is reset just
				// before it is created.
				for (Int32 userSwitch = 1; userSwitch <= dataDisposed; userSwitch++) {
					// Only the tenth switch redirects its output; its container stays on the 56
					// sequence.
					if (userSwitch == dataDisposed) {
						outputOffset = 30;
					}

				  new ProjectSettingsServerLayout(
						this,
						"MasterTile.MuteUserSwitch",
					  AssignerRegularity.Ha,
							0,
							userSwitch,
							containerCollection[encoderOffset++],
							outputSet[outputOffset++],
						ProjectSettingsServerLayout.ConnectionCollectionServerLayout.Queue,
						DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
					  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
						null
					);

					// After switch 1 both offsets jump past 47, the slot already given to
					// MuteUserModeSwitch.
					if (userSwitch == 1) {
						encoderOffset++;
						outputOffset++;
					}
				}

				{
					{
						{
							// From the left-hand encoders and the control level touches
							encoderOffset = outputOffset = windowHandle;
							// encSolIdx indexes sessionInitialized and valuesCache in step with
							// the four names, while containers and outputs both run from 57 to 60.
							// The encoder switches get no output entry; outputs 57 to 60 go to the
							// Flag LEDs instead, and 61 and 62 then go to the two mode LEDs.
							Int32 encSolIdx = 0;
							foreach (String assignBase in new String[] { "MasterTile.Talkback1.Encoder.", "MasterTile.Talkback2.Encoder.", "MasterTile.Solo1.Encoder.", "MasterTile.Solo2.Encoder." }) {
							  new ProjectSettingsServerLayout(
									this,
									assignBase + "Switch",
								  AssignerRegularity.Ha,
										0,
										0,
										containerCollection[encoderOffset++],
										null,
									ProjectSettingsServerLayout.ConnectionCollectionServerLayout.MasterSwitch,
									DialogSettingsServerLayout.WindowSettingsServerLayout.Loads,
								  (ProjectSettingsServerLayout.ContextLoaderServerLayout)900,
									null
								);

							  // The Position device is created before Touch so it can be handed to
							  // the Touch device as its last argument.
							  QueueServiceServerLayout position = new QueueServiceServerLayout(assignBase + "Position", AssignerRegularity.Ha, 0, 0, sessionInitialized[encSolIdx], null, null);
							  FormatDevice(position);
							  FormatDevice(new ViewFactoryServerLayout(assignBase + "Touch", AssignerRegularity.Ha, 0, 0, valuesCache[encSolIdx], position));
							  FormatDevice(new SelectionSetServerLayout(assignBase + "Flag", AssignerRegularity.Ha, 0, 0, outputSet[outputOffset++]));

								encSolIdx++;
							}

							// Mute LED at encoder 6
							FormatDevice(new SelectionSetServerLayout("MasterTile.MuteModeLed", AssignerRegularity.Ha, 0, 0, outputSet[outputOffset++]));
							// User mode LED at encoder 5
							FormatDevice(new SelectionSetServerLayout("MasterTile.UserModeLed", AssignerRegularity.Ha, 0, 0, outputSet[outputOffset]));

							// Fader meters and touch sensors
							{
								// decodeHigh picks touch and position entries 0 and 1 for Focus
								// and Main. decodeLow picks the signal meters at wrapperPosition 0
								// and 1, and these pass false as the middle
								// ConnectionContextServerLayout argument, where the gate and
								// compressor meters pass true.
								Int32 decodeLow = 0, decodeHigh = 0;
								String[] assignBases = new String[] { "MasterTile.Focus.", "MasterTile.Main." };
								foreach (String assignBase in assignBases) {
									FormatDevice(new LineFactoryServerLayout(assignBase + "Fader.Touch", AssignerRegularity.Ha, 0, 0, cancelToken[decodeHigh]));
									FormatDevice(new MemoryStreamServerLayout(assignBase + "Fader.Position", AssignerRegularity.Ha, 0, 0, firstSession[decodeHigh]));

									DriveInfoServerLayout meter = new DriveInfoServerLayout(
										assignBase + "Meter.Signal", AssignerRegularity.Ha, 0, 0, NodeListServerLayout.propStoreCache, new ConnectionContextServerLayout(NodeListServerLayout.propStoreCache.syncObjectCache, false, wrapperPosition[decodeLow++])
									);
							    FormatDevice(meter);

									decodeHigh++;
								}

								// The gate meters read wrapperPosition 16 and 17 through
								// managerToken.
								decodeLow = 16; // Gate meters
							  for (faderOffset = 0; faderOffset < captionCount; faderOffset++) {
							    OutlineTableServerLayout colMeter = new OutlineTableServerLayout(
							      assignBases[faderOffset] + "Meter.Gate", AssignerRegularity.Ha, 0, 0, NodeListServerLayout.managerToken, new ConnectionContextServerLayout(NodeListServerLayout.managerToken.syncObjectCache, true, wrapperPosition[decodeLow++])
							    );
							    FormatDevice(colMeter);
							  }

								// The compressor meters read wrapperPosition 32 and 33 through
								// filterAvailable.
								decodeLow = 32; // Compressor meters
							  for (faderOffset = 0; faderOffset < captionCount; faderOffset++) {
							    BookmarkLayoutServerLayout diMeter = new BookmarkLayoutServerLayout(
							      assignBases[faderOffset] + "Meter.Comp", AssignerRegularity.Ha, 0, 0, NodeListServerLayout.filterAvailable, new ConnectionContextServerLayout(NodeListServerLayout.filterAvailable.syncObjectCache, true, wrapperPosition[decodeLow++])
							    );
							    FormatDevice(diMeter);
							  }
							}
						}
					}
				}
			}

			// AWB bitmap display
			FormatDevice(new PartitionSetServerLayout("MasterTile.Automation.BitmapDisplay", AssignerRegularity.Ha, 0, 0, (DomainManagerServerLayout)captionInstance[0]));
			
			// AWB Flag LEDs
			FormatDevice(new SelectionSetServerLayout("MasterTile.Automation.Flag", AssignerRegularity.Ha, 0, 0, outputSet[63]));
			
			// ReplaceContext runs only after every control and device above exists.
			ReplaceContext();
		}
		
		/// <summary>
		/// Registers test functions on the StreamTokenServerLayout singleton: 50 push switch
		/// functions indexed 0 to 49, one mute user function, one push switch with display, four
		/// encoder functions matching the four encoder bases, and two fader functions matching the
		/// Focus and Main faders.
		/// </summary>
		void ReplaceContext() {
			StreamTokenServerLayout context = PRIRORA.UtilsLib.Singleton<StreamTokenServerLayout>.Instance;
			
			for (Int32 switchFunc = 0; switchFunc < 50; switchFunc++) {
				context.SelectNetwork(new ActivityDesignerServerLayout("MasterTile.TestPushSwitchFunction", AssignerRegularity.Ha, 0, switchFunc));
			}
			
			// MuteUserTestPushSwitchFunction: Mute User LED Toggle
			context.SelectNetwork(
			new ProcessScopeServerLayout("MasterTile.MuteUserTestPushSwitchFunction", AssignerRegularity.Ha, 0, 0, 2));
	
			// TestPushSwitchFunctionWithDisplay: push switch with LED set/clear.
			for (Int32 switchFunc = 0; switchFunc < 1; switchFunc++) {
				// This loop runs once, for index 0 only.
				context.SelectNetwork(
				new ProcessScopeServerLayout("MasterTile.TestPushSwitchFunctionWithDisplay", AssignerRegularity.Ha, 0, switchFunc, 2));
			}
			
			// TestEncoderFunction: Encoder switch.
			for (Int32 encoderFunc = 0; encoderFunc < 4; encoderFunc++) {
				context.SelectNetwork(new GroupTokenServerLayout("MasterTile.TestEncoderFunction", AssignerRegularity.Ha, 0, encoderFunc));
			}
			
			// Touch Faders: Mute base.
			for (Int32 touchFunc = 0; touchFunc < 2; touchFunc++) {
				context.SelectNetwork(new AssistantSetServerLayout("MasterTile.TestFaderFunction", AssignerRegularity.Ha, 0, touchFunc, messageMap));
			}
		}

		/// <summary>
		/// Writes the value only to keywordsPosition[2], and only when the tile has strip lights
		/// and the list holds at least three entries; with fewer entries nothing happens.
		/// TeltanexInfoServerLayout.CleanContext calls this with LightsIntensity, so a brightness
		/// control value of 50 arrives here as 2048.
		/// </summary>
		public override void BuildDirectory(UInt16 nextPropStore) {
			if (BatchBuildAction.HasStripLights()) {
				for (Int32 i = 2; i < 3 && i < keywordsPosition.Count; i++) {
					keywordsPosition[i].OpenQueue = (Int32)nextPropStore;
				}
			}
		}
	}
}
