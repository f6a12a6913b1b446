/*
 * Builds the control map for one bay of a channel tile with twelve strips. The constructor turns
 * the bay regular into the number of its first strip. It then creates each strip's switches,
 * labels, displays, encoders, faders and meters, followed by the bay-wide side controls. Each
 * control is bound to an entry in the inherited containerCollection (switch entries), outputSet
 * (lamp and output entries), captionInstance (displays) and wrapperPosition (meters) arrays.
 * Finally, ReplaceContext registers test functions for the same strips with a shared singleton.
 * DeployActivator later writes the bay regular and strip range into outgoing event args, looking
 * the bay up from the tile id.
 */
namespace USBTiles.Live
{
	using PRIRORA.Severity;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
	using PRIRORA.UtilsLib;

	public class ServerDictionaryServerLayout : NodeListServerLayout
	{
		public const int rootTimer = 1;

		/// <summary>
		/// Used only by DeployActivator to log errors. Inside the constructor, the int parameter of
		/// the same name hides this field, so every use of activeManager there means the bay
		/// regular.
		/// </summary>
		private static readonly SeverityTraceSource activeManager = new SeverityTraceSource("ChanTile", true);

		/// <summary>
		///     Number of Strips on these tiles.
		/// </summary>
		private const int keywordsID = 12;

		private const int activeOutput = 7;
		/// <summary>
		/// Stride between strips in the per-strip switch and lamp entries, so strip 11's entries
		/// start at 88.
		/// </summary>
		private const int previousKeywords = 8;
		private const int pathID = 15;
		private const int filterMap = 7;
		/// <summary>
		/// Count of call switches and of bank flag and display pairs on the side, numbered 1 to 5.
		/// </summary>
		private const int containerLength = 5;
		private const int containerInstance = 48;
		private const int childSession = 160;
		private const int windowHandle = 125;

		/// <inheritdoc />
		public ServerDictionaryServerLayout(int nextPropStore, ConditionStackServerLayout syncObjectCache, int activeManager) : base(nextPropStore, TileType.ChanTile, syncObjectCache, 0.8, 1, 0.88)
		{
			// The values passed to SplitBuilder, DisconnectQueue, ToggleAssembly and DeployProject
			// exceed the highest index used below in wrapperPosition (43), outputSet (158),
			// captionInstance (18) and containerCollection (123) respectively.
			this.SplitBuilder(containerInstance);
			this.DisconnectQueue(childSession);
			this.ToggleAssembly(19);
			this.DeployProject(windowHandle);
			this.InsertXmlFile(keywordsID);
			this.UncheckMemory(keywordsID, 0);
			// Zero-based bay number, taken relative to the lowest Bay regular.
			int analyzerCollection = activeManager - AssignerRegularityHelper.Min(AssignerRegularity.Bay);
			// First strip number of this bay: bay 0 gives 1 (strips 1 to 12), and bay 1 gives 13
			// (strips 13 to 24).
			int driveCollection = analyzerCollection * keywordsID + 1;

			// The menu display uses captionInstance[12], the slot right after the twelve strip
			// displays. It is shared by every menu label, FPLabel and encoder below.
			PaneQueueServerLayout trackbarWrapperMapper = new PaneQueueServerLayout(this, "ChanTile.Side.Menu.BitmapDisplay", AssignerRegularity.Bay, activeManager, 0, (DomainManagerServerLayout)captionInstance[keywordsID], true);

			int containerIndex = 0;
			int outputIndex = 0;

			// Menu
			for (int index = 0; index < keywordsID; index++)
			{
				// Strip n reads switch entry n * 8 and lamp entry n * 8. Each later function
				// starts its lamp one ahead of its switch, so input and lamp positions stay one
				// apart from BottomLeft (1 and 2) up to Mute at 6 and 7.
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.TopLeftFPSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				// Only the label goes through FormatDevice. The switch objects are handed this
				// layout as their first argument instead.
				this.FormatDevice(new ActivityResolverServerLayout("ChanTile.Strip.TopLeftFPSwitch.Label", AssignerRegularity.Strip, index + driveCollection, 0, trackbarWrapperMapper, ActivityResolverServerLayout.AssistantHelperServerLayout.TopLeft));
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// BottomLeft FunctionKeys
			containerIndex = 1;
			outputIndex = 2;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.BottomLeftFPSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				this.FormatDevice(new ActivityResolverServerLayout("ChanTile.Strip.BottomLeftFPSwitch.Label", AssignerRegularity.Strip, index + driveCollection, 0, trackbarWrapperMapper, ActivityResolverServerLayout.AssistantHelperServerLayout.BottomLeft));
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// BottomRight FunctionKeys
			containerIndex = 2;
			outputIndex = 3;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.BottomRightFPSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				this.FormatDevice(new ActivityResolverServerLayout("ChanTile.Strip.BottomRightFPSwitch.Label", AssignerRegularity.Strip, index + driveCollection, 0, trackbarWrapperMapper, ActivityResolverServerLayout.AssistantHelperServerLayout.BottomRight));
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// Dummy controls to map to the context of the three MenuButtons above.
			for (int index = 0; index < keywordsID; index++)
			{
				// One extra label per strip, bound to the menu display only, with no switch or
				// lamp entry.
				this.FormatDevice(new SelectionSerializerServerLayout("ChanTile.Strip.FPLabel", AssignerRegularity.Strip, index + driveCollection, 0, trackbarWrapperMapper));
			}

			// Select
			containerIndex = 3;
			outputIndex = 4;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.SelectSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// Solo (non-latching)
			containerIndex = 4;
			outputIndex = 5;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.SoloSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// Q (latching)
			containerIndex = 5;
			outputIndex = 6;
			for (int index = 0; index < keywordsID; index++)
			{
				// Q is the only strip switch given LatchingSwitch, while the other strip switches
				// use the constructor's default mode.
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.QSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// Mute
			containerIndex = 6;
			outputIndex = 7;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.MuteSwitch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex], outputSet[outputIndex]);
				containerIndex += previousKeywords;
				outputIndex += previousKeywords;
			}

			// Instantiate the driveInfo control array.
			DatabaseServerLayout[] driveInfoCollection = new DatabaseServerLayout[keywordsID];
			// Holds a CopySymbol of each strip display, so an encoder can feed its own strip's
			// display as well as the shared menu display.
			FunctionInvokerServerLayout[] finalClasspathEntryCollections = new FunctionInvokerServerLayout[keywordsID];

			for (int index = 0; index < keywordsID; index++)
			{
				// Strip display n uses captionInstance[n] for n from 0 to 11 and is also given the
				// bay regular.
				driveInfoCollection[index] = new TeltanexSetServerLayout(this, "ChanTile.Strip.BitmapDisplay", AssignerRegularity.Strip, index + driveCollection, 0, activeManager, captionInstance[index]);
				finalClasspathEntryCollections[index] = driveInfoCollection[index].CopySymbol();
			}

			// Encoder Switch.
			containerIndex = 112;
			outputIndex = 147;
			for (int index = 0; index < keywordsID; index++)
			{
				new ProjectSettingsServerLayout(this, "ChanTile.Strip.Encoder.Switch", AssignerRegularity.Strip, index + driveCollection, 0, containerCollection[containerIndex++]);

				// Encoders
				QueueServiceServerLayout encoderControl = new QueueServiceServerLayout("ChanTile.Strip.Encoder.Position", AssignerRegularity.Strip, index + driveCollection, 0, sessionInitialized[index], outputSet[outputIndex++], new FunctionInvokerServerLayout[] { trackbarWrapperMapper, finalClasspathEntryCollections[index] });
				this.FormatDevice(encoderControl);
				// Encoder touch reads valuesCache for the strip and is linked to the encoder
				// control just created.
				this.FormatDevice(new ViewFactoryServerLayout("ChanTile.Strip.Encoder.Touch", AssignerRegularity.Strip, index + driveCollection, 0, valuesCache[index], encoderControl));
			}

			// Faders.
			outputIndex = 128;

			// Fader outputs take entries 128 to 139, above the side controls that end at 110 and
			// below the flags that start at 140.
			for (int index = 0; index < keywordsID; index++)
			{
				this.FormatDevice(new LineFactoryServerLayout("ChanTile.Strip.Fader.Touch", AssignerRegularity.Strip, index + driveCollection, 0, cancelToken[index]));
				// The fader position drives the strip's original display object, while the encoder
				// above drives its copy.
				this.FormatDevice(new MemoryStreamServerLayout("ChanTile.Strip.Fader.Position", AssignerRegularity.Strip, index + driveCollection, 0, firstSession[index], new List<LineLoaderServerLayout> { outputSet[outputIndex++] }, new List<FunctionInvokerServerLayout> { driveInfoCollection[index] }));
			}

			// BargraphMeters.
			int meterIndex = 0;
			for (int index = 0; index < 12; index++)
			{
				// Signal meters use wrapperPosition 0 to 11. Each of the three meter kinds has its
				// own cache and passes that cache's syncObjectCache.
				PackageInvokerServerLayout outlineDescriber = new DriveInfoServerLayout("ChanTile.Strip.Meter.Signal", AssignerRegularity.Strip, index + driveCollection, 0, propStoreCache, new ConnectionContextServerLayout(propStoreCache.syncObjectCache, false, wrapperPosition[meterIndex++]));
				this.FormatDevice(outlineDescriber);
			}

			// Skips entries 12 to 15, so the gate meters use 16 to 27.
			meterIndex += 4;
			for (int index = 0; index < 12; index++)
			{
				PackageInvokerServerLayout outlineDescriber = new OutlineTableServerLayout("ChanTile.Strip.Meter.Gate", AssignerRegularity.Strip, index + driveCollection, 0, managerToken, new ConnectionContextServerLayout(managerToken.syncObjectCache, true, wrapperPosition[meterIndex++]));
				this.FormatDevice(outlineDescriber);
			}

			// Skips entries 28 to 31 in the same way, so the comp meters use 32 to 43.
			meterIndex += 4;
			for (int index = 0; index < 12; index++)
			{
				PackageInvokerServerLayout outlineDescriber = new BookmarkLayoutServerLayout("ChanTile.Strip.Meter.Comp", AssignerRegularity.Strip, index + driveCollection, 0, filterAvailable, new ConnectionContextServerLayout(filterAvailable.syncObjectCache, true, wrapperPosition[meterIndex++]));
				this.FormatDevice(outlineDescriber);
			}

			// Bay sensitive control mappings.
			containerIndex = 96;
			outputIndex = 96;

			// SoftMode Up/Down occupy the first two positions.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.AssignableModeUpSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);
			new ProjectSettingsServerLayout(this, "ChanTile.Side.AssignableModeDownSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);

			// Menu switch.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.MenuSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++]);
			new ProjectSettingsServerLayout(this, "ChanTile.Side.EnterSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++]);
			new ProjectSettingsServerLayout(this, "ChanTile.Side.UserSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++]);

			// Flip switch.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.FlipSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);

			// Layer up and down.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.LayerUpSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++]);
			new ProjectSettingsServerLayout(this, "ChanTile.Side.LayerDownSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++]);

			// Screen switch.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.ScreenSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);

			// Swap switch.
			new ProjectSettingsServerLayout(this, "ChanTile.Side.SwapSwitch", AssignerRegularity.Bay, activeManager, 0, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);

			for (int index = 1; index <= containerLength; index++)
			{
				// Call switches 1 to 5 carry their number as the sub-index and take entries 106 to
				// 110.
				new ProjectSettingsServerLayout(this, "ChanTile.Side.CallSwitch", AssignerRegularity.Bay, activeManager, index, containerCollection[containerIndex++], outputSet[outputIndex++], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.LatchingSwitch);
			}

			// The menu flag takes 140, the layer flag 141 and the bank flags 142 to 146, ending
			// just before the encoder outputs at 147.
			outputIndex = 140;

			// captionInstance[13] is the layer display and 14 to 18 are the bank displays,
			// following the menu display at 12.
			int menuDisplayStart = 13;

			// Set of green Menu flags.
			this.FormatDevice(new SelectionSetServerLayout("ChanTile.Side.Menu.Flag", AssignerRegularity.Bay, activeManager, 0, outputSet[outputIndex++]));

			// Set of green layer flags.
			this.FormatDevice(new SelectionSetServerLayout("ChanTile.Side.Layer.Flag", AssignerRegularity.Bay, activeManager, 0, outputSet[outputIndex++]));

			// Layer display.
			this.FormatDevice(new SymbolOptionsServerLayout("ChanTile.Side.Layer.BitmapDisplay", AssignerRegularity.Bay, activeManager, 0, (DomainManagerServerLayout)captionInstance[menuDisplayStart++]));

			for (int index = 1; index <= containerLength; index++)
			{
				// Set of green bank flags.
				this.FormatDevice(new SelectionSetServerLayout("ChanTile.Side.Bank.Flag", AssignerRegularity.Bay, activeManager, index, outputSet[outputIndex++]));

				// Bank displays.
				this.FormatDevice(new OptionsStackServerLayout("ChanTile.Side.Bank.BitmapDisplay", AssignerRegularity.Bay, activeManager, index, (DomainManagerServerLayout)captionInstance[menuDisplayStart++]));
			}

			// Runs only after every control exists, using the same bay regular as the controls.
			this.ReplaceContext(activeManager);
		}

		protected override TileValueEventArgs CloneConnection()
		{
			// DeployActivator fills in the extra fields only when the args are of this type.
			return new ChanTileValueEventArgs();
		}

		protected override void DeployActivator(TileValueEventArgs nextPropStore)
		{
			// The base fills its fields first. The channel fields are then added only if the bay
			// lookup below succeeds.
			base.DeployActivator(nextPropStore);

			if (nextPropStore is ChanTileValueEventArgs chanEventArgs)
			{
				// The bay is found again from the tile id rather than taken from the constructor
				// argument.
				int? selectethernetunderlyingtype = ConsoleHardwareConfigStore.GetBayRegularFromTileId(this.DisconnectFunction);
				if (selectethernetunderlyingtype.HasValue)
				{
					chanEventArgs.BayRegular = selectethernetunderlyingtype.Value;
					int driveCollection = selectethernetunderlyingtype.Value - AssignerRegularityHelper.Min(AssignerRegularity.Bay);
					chanEventArgs.NumStrips = keywordsID;
					// Same formula as the constructor: a tile in bay 2 reports NumStrips 12 and
					// StripOffset 25.
					chanEventArgs.StripOffset = driveCollection * keywordsID + 1;
				}
				else
				{
					// If the lookup fails, BayRegular, NumStrips and StripOffset are left
					// untouched. The tile id is logged as four hex digits and no exception is
					// thrown.
					activeManager.TraceEvent(TraceEventType.Error, 0, "FillTileValueEventArgs: Failed to fill in info as cannot find bay regular for tile ID 0x{0:x4}", this.DisconnectFunction);
				}
			}
		}

		/// <summary>
		/// Registers 123 test functions with the shared StreamTokenServerLayout instance. It does
		/// nine per strip for twelve strips, then eight side push switch tests and seven side
		/// display switch tests. The strip numbers use the same bay offset formula as the
		/// constructor.
		/// </summary>
		private void ReplaceContext(int nextPropStore)
		{
			int analyzerCollection = nextPropStore - AssignerRegularityHelper.Min(AssignerRegularity.Bay);
			int driveCollection = analyzerCollection * 12 + 1;

			StreamTokenServerLayout domainBuilder = Singleton<StreamTokenServerLayout>.Instance;

			for (int index = 0; index < keywordsID; index++)
			{
				// Six push switch tests per strip, with sub-indexes 0 to 5.
				for (int platformIndex = 0; platformIndex < 6; platformIndex++)
				{
					domainBuilder.SelectNetwork(new ActivityDesignerServerLayout("ChanTile.TestPushSwitchFunction", AssignerRegularity.Strip, index + driveCollection, platformIndex));
				}

				// The last argument is 1 for the strip select test and 2 for the side display
				// tests below.
				domainBuilder.SelectNetwork(new ProcessScopeServerLayout("ChanTile.TestSelectSwitchFunction", AssignerRegularity.Strip, index + driveCollection, 0, 1));
				domainBuilder.SelectNetwork(new GroupTokenServerLayout("ChanTile.TestEncoderFunction", AssignerRegularity.Strip, index + driveCollection, 0));
				// The fader test receives messageMap alongside the strip number.
				domainBuilder.SelectNetwork(new AssistantSetServerLayout("ChanTile.TestFaderFunction", AssignerRegularity.Strip, index + driveCollection, 0, messageMap));
			}

			for (int index = 0; index < 8; index++)
			{
				// Side push switch tests are keyed by the bay regular, with sub-indexes 0 to 7.
				domainBuilder.SelectNetwork(new ActivityDesignerServerLayout("ChanTile.TestSidePushSwitchFunction", AssignerRegularity.Bay, nextPropStore, index));
			}

			for (int index = 0; index < 7; index++)
			{
				// Side display switch tests use sub-indexes 0 to 6.
				domainBuilder.SelectNetwork(new ProcessScopeServerLayout("ChanTile.TestSideDisplaySwitchFunction", AssignerRegularity.Bay, nextPropStore, index, 2));
			}
		}
	}
}
