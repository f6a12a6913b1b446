/*
 * Saves and loads FX rack presets, which cover every rack slot's parameters and type plus each
 * rack's type, while driving a progress popup. Saving writes a metadata object with minor version
 * 2 and two partial snapshots. EditSymbol validates the model and metadata and stores the version
 * and file counts in fields. DisconnectFunction then reads those fields to choose between the
 * minor-1 layout of numbered per-slot and per-rack files and the minor-2 layout of one slot file
 * and one rack file. Around either path it blanks all slots, compares slot types before and after,
 * and reconnects the current cue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.RalneRen.Platform.ModelCompatibility;
using PRIRORA.AudioServer.Presets;
using PRIRORA.RalneRen;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer
{
	class ProcessList : PageInvoker
	{
		public const string PresetFxRackMetadata = "FxRackPresetMetadata.xml";
		private const string PresetFxSlotPath = "preset.xml";
		private const string RackPresetPath = "rackpreset.xml";
		/// <summary>
		/// Per-file progress is mapped into the 0.2 to 1.0 range as fraction * 0.8 + 0.2, and
		/// "Finished." sets it to 1.0.
		/// </summary>
		private const float UpdateIntervalForNumPresets = 0.2f;
		private const float UpdateIntervalForPerPreset = 0.8f;
		private const float UpdateIntervalForApplying = 1.0f;
		private const float UpdateIntervalForEverythingButApplying = 1.0f;

		private readonly FormConverter progressPopup;
		/// <summary>
		/// These four fields are set by EditSymbol and read later by DisconnectFunction and the
		/// container loaders, so DisconnectFunction relies on EditSymbol having run on the same
		/// instance for the same preset.
		/// </summary>
		private int versionMajor;
		private int versionMinor;
		private int numSlots;
		private int numRacks;
		/// <summary>
		/// numLoaded counts files read across both the slot and the rack loaders against numToLoad,
		/// giving one progress value for the whole minor-1 load.
		/// </summary>
		private int numLoaded;
		private int numToLoad;

		public ProcessList(FormConverter progressPopup)
		{
			this.progressPopup = progressPopup;
		}

		/// <summary>
		/// The counts come from the argument lists, but only the minor-1 loaders compare file
		/// counts against them; the minor-2 layout always has exactly two snapshot files.
		/// </summary>
		protected override void SearchVector(string buffername, PresetCommandArg args)
		{
			FxRackPresetMetadata fxRackPresetMetadata = new FxRackPresetMetadata()
			{
				DataMajorVersion = 1,
				DataMinorVersion = 2,
				NumFxSlotPresets = args.FxRackSlotRegulars.Count,
				NumFxRackPresets = args.FxRackRegulars.Count
			};

			ReduceProcess(Path.Combine(buffername, PresetFxRackMetadata), fxRackPresetMetadata);
		}

		protected override PresetTypeMetadata EditSymbol(string buffername, PresetMetadata presetmetadata)
		{
			// The model check runs before any type metadata is read, so an unsupported model is
			// rejected even when the rest of the preset is intact.
			if (!ModelRackPresetCompatibility.ModelsToLoadFrom.Contains(presetmetadata.Model))
			{
				throw new InvalidDataException(string.Format("Cannot load an FX rack preset from model {0}.", presetmetadata.Model));
			}

			// Now check for Rack specific metadata.
			FxRackPresetMetadata fxRackPresetMetadata = BatchBuildGroup<FxRackPresetMetadata>(Path.Combine(buffername, PresetFxRackMetadata));
			if (fxRackPresetMetadata == null)
			{
				// Presets from general data 1.0 to 1.2 without rack metadata are read as the
				// minor-1 layout with 96 numbered slot files and no rack files. LoadSlotContainers
				// then requires exactly 96 files matching preset*.
				if ((presetmetadata.DataMajorVersion == 1) && (presetmetadata.DataMinorVersion <= 2))
				{
					versionMajor = 1;
					versionMinor = 1;
					numSlots = 96;
					numRacks = 0;
					return null;
				}
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			// Handle new data we don't know what to do with.
			if (fxRackPresetMetadata.DataMajorVersion > 1)
			{
				throw new InvalidDataException("Cannot load preset - the data is too new.");
			}

			// Extract the data we're going to need later when loading and store it locally.
			versionMajor = fxRackPresetMetadata.DataMajorVersion;
			versionMinor = fxRackPresetMetadata.DataMinorVersion;
			numSlots = fxRackPresetMetadata.NumFxSlotPresets;
			numRacks = fxRackPresetMetadata.NumFxRackPresets;

			// Everything is ok. Yay.
			return fxRackPresetMetadata;
		}

		protected override void DeploySymbol(string buffername, string presetName)
		{
			// Opens the load popup before delegating to the base implementation;
			// DisconnectFunction ends by setting it to 1.0 with "Finished.".
			progressPopup.OpenProgressPopup("Loading FX Racks");
			base.DeploySymbol(buffername, presetName);
		}

		protected override bool DetachAction(string buffername, PresetCommandArg args, out int presetDataMajorVersion)
		{
			// Each snapshot call below assigns the out value again, so the caller gets the value
			// from the rack snapshot.
			presetDataMajorVersion = 0;

			progressPopup.OpenProgressPopup("Saving FX Racks");

			// Slots:

			Snapshot slotContainer = Singleton<CueManager>.Instance.TakeNewDowngradedVersionedPartialSnapshot(
				out presetDataMajorVersion,
				args.PresetRegularity,
				null,
				new AutoSection[] { AutoSection.FxParams, AutoSection.FxType });

			// The slot snapshot covers both FxParams and FxType for the argument's regularity with
			// no single target, and it goes to preset.xml.
			ReduceProcess(Path.Combine(buffername, PresetFxSlotPath), slotContainer);

			// Rack data:

			Snapshot rackContainer = Singleton<CueManager>.Instance.TakeNewDowngradedVersionedPartialSnapshot(
				out presetDataMajorVersion,
				AssignerRegularity.PerRack,
				null,
				new AutoSection[] { AutoSection.FxType });

			// The rack snapshot is taken per rack with FxType only and goes to rackpreset.xml,
			// matching the two files LoadMinorVersion_2 reads.
			ReduceProcess(Path.Combine(buffername, RackPresetPath), rackContainer);
			return true;
		}

		protected override void DisconnectFunction(string buffername, PresetCommandArg args, PresetMetadata metadata, PresetTypeMetadata typemetadata, int? num)
		{
			// Slot types are captured before anything changes, so ProcessSlotTypes can later find
			// the slots whose type the load altered.
			Dictionary<int, EffectsRackType> slotTypes = GetBaseSlotTypes();
			// Every typed slot is set to Blank before loading, so any slot the load does not touch
			// ends up Blank instead of keeping its earlier type.
			MemoryAllLegs();

			// Only minor versions 1 and 2 are handled; any other version throws after the slots
			// have already been blanked.
			if (versionMinor == 1)
			{
				LoadOldMinorVersion_1(buffername, args, metadata);
			}
			else if (versionMinor == 2)
			{
				LoadMinorVersion_2(buffername, args, metadata);
			}
			else
			{
				throw new InvalidDataException("Unhandled minor version");
			}

            // This check runs before the second type capture, so the comparison below sees the
            // state after any unregistering.
            if (Options.Options.SupportsInteropMode && Singleton<AssistantDesigner>.Instance.ViewStore && Singleton<AssistantDesigner>.Instance.UpdateConfig().Contains(AssignerRegularity.PerRackSlot))
            {
                Singleton<AssistantDesigner>.Instance.UnregisterSelection(AssignerRegularity.PerRackSlot);

                StatusBar.SendMessage(new WarningMsgEventArgs("Compatibility mode is on. Some rack slots may be disabled.", StatusMessageDuration.Standard, Guid.Empty));
            }

			Dictionary<int, EffectsRackType> newSlotTypes = GetBaseSlotTypes();
			ProcessSlotTypes(slotTypes, newSlotTypes);

			// Defaults are purged and the current cue is reconnected only after the slots that
			// changed type have been processed.
			Singleton<CueManager>.Instance.PurgeDefaultValues(false, false);
			Singleton<CueManager>.Instance.ReconnectCurrentCue();

			progressPopup.UpdateProgressPopup("Finished.", UpdateIntervalForApplying);
		}

		private void LoadOldMinorVersion_1(string buffername, PresetCommandArg args, PresetMetadata presetmetadata)
		{
			// numLoaded restarts at zero here, and numToLoad is the total of slot and rack targets
			// in the arguments, so progress spans both loaders.
			numLoaded = 0;
			numToLoad = (args.FxRackSlotRegulars.Count + args.FxRackRegulars.Count);

			// Load the slots.

			IEnumerable<Snapshot> slotContainers = LoadSlotContainers(buffername);

			// trackIndex is both the snapshot's position in file order (preset1.xml is index 0)
			// and the index into FxRackSlotRegulars. That list therefore needs at least numSlots
			// entries.
			int trackIndex = 0;
			foreach (Snapshot item in slotContainers)
			{
				// For automation versions below 11, a snapshot with no mementos clears its slot to
				// NoType. The slot is found from the one-based number trackIndex + 1; for example,
				// index 0 looks up slot 1.
				if (presetmetadata.AutomationVersion < 11)
				{
					uriInitialized.TraceEvent(TraceEventType.Information, 0, string.Format("Old version - num mementos {0}", item.NumMementos));

					if (item.NumMementos == 0)
					{
						uriInitialized.TraceEvent(TraceEventType.Information, 0, "  No Mementos...");

						int rackPreference;
						int element;
						EffectsRackMap.GetRackAndRackElement(trackIndex + 1, out rackPreference, out element);
						EffectsRackSlot slot = Singleton<WindowCollection>.Instance.QuoteDockingPane(rackPreference, element);

						// A missing slot is only logged, and the snapshot is still upgraded and
						// fired.
						if (slot != null)
						{
							uriInitialized.TraceEvent(TraceEventType.Information, 0, "    Set slot to be blank");

							slot.DisconnectGroup(EffectsRackType.NoType, 0, 0, null, true, false, false, false, FormatChangeType.Load, true);

						}
						else
						{
							uriInitialized.TraceEvent(TraceEventType.Error, 0, string.Format("Failed to find invalid FX rack {0} rack element {1} to clear", rackPreference, element));
						}
					}
				}

				Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(presetmetadata.AutomationVersion, item, new AutoSection[] { AutoSection.FxParams, AutoSection.FxType });

				item.AllReconnectToThis(args.FxRackSlotRegulars[trackIndex], AssignerRegularity.PerRackSlot, true);

				Singleton<CueManager>.Instance.FirePartialSnapshot(item);

				trackIndex++;
			}

			// Load the racks.

			trackIndex = 0;
			// Racks are read only after all slots have been fired, so a missing rack file throws
			// with the slots already applied. FxRackRegulars needs at least numRacks entries.
			foreach (Snapshot item in LoadProjectContainers(buffername))
			{
				Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(presetmetadata.AutomationVersion, item, new AutoSection[] { AutoSection.FxType });

				// PRESET_V1_LOAD
				// Because in Calisto/v1.2.0 saved racks can also include FX slot assignments
				// if a rack (Rack1 say) has one of its slots assigned to and FX slot (ChEQ)
				// the next time you reload the preset, Rack1 will still be filled with ChEQ
				// (because Rack1 will explicityly restore this) but, since this now means that
				// only RackSlot2 is assigned to Rack1 and the rest of Rack1's slots are not.
				// RackSlot1 will be reset to it's initial value/free associated. Therefore loading
				// the racks has to be the last thing that this function does otherwise
				// earlier versions of Calisto like 1.1.2 will be read the FX rack and then calculate
				// from all known FX slots which FX racks to restore from. When they process
				// the FX slots, they'll also recreate the first rack as well meaning that
				// they will be like Calisto v1.2.0 and rack 1 will get an FX slot assignment
				// that was never saved in the preset anyway. Sounds a bit twisty turny but
				// actually nothing special.

				item.AllReconnectToThis(args.FxRackRegulars[trackIndex], AssignerRegularity.PerRack, true);

				Singleton<CueManager>.Instance.FirePartialSnapshot(item);
				trackIndex++;
			}
		}

		private void LoadMinorVersion_2(string buffername, PresetCommandArg args, PresetMetadata metadata)
		{
			// In the minor-2 layout, one file holds all slots and another holds all racks, so
			// AllReconnect(true) is used instead of reconnecting to each target.
			Snapshot rackSlotContainer = BatchBuildGroup<Snapshot>(Path.Combine(buffername, PresetFxSlotPath));
			if (rackSlotContainer == null)
			{
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(metadata.AutomationVersion, rackSlotContainer, new AutoSection[] { AutoSection.FxParams, AutoSection.FxType });
			rackSlotContainer.AllReconnect(true);
			Singleton<CueManager>.Instance.FirePartialSnapshot(rackSlotContainer);

			// The rack file is read only after the slot snapshot is fired, so its absence throws
			// after the slots are applied.
			Snapshot rackContainer = BatchBuildGroup<Snapshot>(Path.Combine(buffername, RackPresetPath));
			if (rackContainer == null)
			{
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(metadata.AutomationVersion, rackContainer, new AutoSection[] { AutoSection.FxType });
			rackContainer.AllReconnect(true);
			Singleton<CueManager>.Instance.FirePartialSnapshot(rackContainer);
		}

		/// <summary>
		/// Each slot whose type is not NoType is switched to Blank, keeping its old leg count and
		/// the value from InsertIcon. Slots with no type are left alone, and a false result from
		/// DisconnectGroup is only logged, not thrown.
		/// </summary>
		private void MemoryAllLegs()
		{
			foreach (int slotId in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot))
			{
				EffectsRackSlot slot = Singleton<WindowCollection>.Instance.QuoteDockingPane(slotId);
				if (slot != null)
				{
					EffectsRackType oldType;
					int oldNumLegs;
					FormatId oldLegs;
					int oldSampleRate;

					slot.DetachVector(out oldType, out oldSampleRate, out oldNumLegs);

					oldLegs = slot.InsertIcon();

					if ((oldType != EffectsRackType.NoType) && (!slot.DisconnectGroup(EffectsRackType.Blank, oldNumLegs, 1, oldLegs, false, false, false, false, FormatChangeType.Load, false)))
					{
						uriInitialized.TraceEvent(TraceEventType.Error, 0, string.Format("ReplaceAllSlotsWithBlankEffects failed to set slot {0} to {1} leg(s) {2}.", slotId, oldNumLegs, oldLegs));
					}
				}
			}
		}

		/// <summary>
		/// Returns one entry per rack slot id, using NoType for ids with no slot. Given the same
		/// ids from AllRegulars, both captures in DisconnectFunction have the same keys, and
		/// ProcessSlotTypes can index them directly.
		/// </summary>
		private Dictionary<int, EffectsRackType> GetBaseSlotTypes()
		{
			Dictionary<int, EffectsRackType> slotTypes = new Dictionary<int, EffectsRackType>(AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot).Count());

			foreach (int slotId in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot))
			{
				EffectsRackSlot slot = Singleton<WindowCollection>.Instance.QuoteDockingPane(slotId);
				if (slot != null)
				{
					EffectsRackType oldType;
					int oldLegCount;
					int oldSampleRate;

					slot.DetachVector(out oldType, out oldSampleRate, out oldLegCount);
					slotTypes.Add(slotId, oldType);
				}
				else
				{
					slotTypes.Add(slotId, EffectsRackType.NoType);
				}
			}

			return slotTypes;
		}

		// To fix DSP errors when old presets are loaded, replace the automation data of any racks that have changed type with the default values.
		private void ProcessSlotTypes(Dictionary<int, EffectsRackType> oldSlotTypess, Dictionary<int, EffectsRackType> newSlotTypes)
		{
			foreach (int slotId in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRackSlot))
			{
				// Only the type is compared, so a slot whose type stayed the same keeps its loaded
				// automation data.
				if (oldSlotTypess[slotId] != newSlotTypes[slotId])
				{
					uriInitialized.TraceEvent(TraceEventType.Information, 0, string.Format("ClearAutoDataForChangedSlotTypes: Slot changed from {0} to {1}", oldSlotTypess[slotId], newSlotTypes[slotId]));

					EffectsRackSlot slot = Singleton<WindowCollection>.Instance.QuoteDockingPane(slotId);
					if (slot != null)
					{
						slot.DisableStub();
					}
					else
					{
						uriInitialized.TraceEvent(TraceEventType.Error, 0, "ClearAutoDataForChangedSlotTypes: Slot which changed type was unexpectedly NULL!");
					}
				}
			}
		}

		/// <summary>
		/// Only the count of files matching preset* is checked. The files are then read by building
		/// the names preset1.xml to presetN.xml, so their numbering, not the directory order,
		/// decides which snapshot lands at which index.
		/// </summary>
		private IEnumerable<Snapshot> LoadSlotContainers(string buffername)
		{
			DirectoryInfo di = new DirectoryInfo(buffername);
			FileInfo[] files = di.GetFiles("preset*");

			if (files.Count() != numSlots)
			{
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			List<Snapshot> container = new List<Snapshot>();

			for (int fileIndex = 1; fileIndex <= files.Count(); fileIndex++)
			{
				numLoaded++;

				// The progress fraction is scaled into 0.2 to 1.0; with numToLoad 100 and
				// numLoaded 50, the popup gets 0.5 * 0.8 + 0.2 = 0.6.
				float progress = (float)numLoaded / numToLoad;
				progressPopup.UpdateProgressPopup("Loading FX Slots...", progress * UpdateIntervalForPerPreset + UpdateIntervalForNumPresets);

				// Every file is read before the list is returned, so a missing numbered file
				// throws before any slot is applied.
				Snapshot snapshot = BatchBuildGroup<Snapshot>(Path.Combine(di.FullName, "preset" + fileIndex.ToString() + ".xml"));
				if (snapshot == null)
				{
					throw new InvalidDataException("Cannot load preset - incomplete data.");
				}

				container.Add(snapshot);
			}
			return container;
		}

		/// <summary>
		/// Uses the same scheme as LoadSlotContainers for rackpreset1.xml onward, checked against
		/// numRacks. With zero racks and no such files, the loop does not run and an empty list is
		/// returned.
		/// </summary>
		private IEnumerable<Snapshot> LoadProjectContainers(string buffername)
		{
			DirectoryInfo di = new DirectoryInfo(buffername);
			FileInfo[] files = di.GetFiles("rackpreset*");

			if (files.Count() != numRacks)
			{
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			List<Snapshot> container = new List<Snapshot>();

			for (int fileIndex = 1; fileIndex <= files.Count(); fileIndex++)
			{
				numLoaded++;

				float progress = (float)numLoaded / numToLoad;
				progressPopup.UpdateProgressPopup("Loading FX Racks...", progress * UpdateIntervalForPerPreset + UpdateIntervalForNumPresets);

				Snapshot snapshot = BatchBuildGroup<Snapshot>(Path.Combine(di.FullName, "rackpreset" + fileIndex.ToString() + ".xml"));
				if (snapshot == null)
				{
					throw new InvalidDataException("Cannot load preset - incomplete data.");
				}

				container.Add(snapshot);
			}
			return container;
		}
	}
}
