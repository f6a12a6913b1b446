using System.IO;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Presets;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.Settings;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// This class handles managing the FX Slot Type presets.
    /// </summary>
    internal class DatabaseManager : FormStream
    {
        /// <summary>
        /// Files believed to belong to an EffectRackPreset.
        /// </summary>
        public const string FILENAME_FXSLOTMETADATA = "FxSlotPresetMetadata.xml";

        /// <summary>
        /// Files believed to belong to an EffectRackSnapshot.
        /// </summary>
        private const string FILENAME_BASICSNAPSHOT = "preset.xml";

        /// <summary>
        /// Constructor.
        /// </summary>
        public DatabaseManager()
        {
        }

        // Save

        /// <summary>
        /// Puts the header in the preset folder about this preset.
        /// </summary>
        /// <param name="tempFolderName">The full path of the temporary location for the preset.</param>
        /// <param name="args">The save preset arguments given by the user (could be default).</param>
        protected override void BatchBuildComponent(string tempFolderName, PresetCommandArg args)
        {
            // Both version fields are written as 1. JoinEditor refuses UncheckAssembly above 1, so
            // raising it here means this loader rejects the file. Regularity and effect type are
            // stored as enum names, so renaming those members changes what is written.
            FxSlotPresetMetadata presetMetadata =
                new FxSlotPresetMetadata
                {
                    UncheckAssembly = 1,
                    IncreaseSolution = 1,
                    PathRegularityStr = args.PresetRegularity.ToString(),
                    EffectsRackTypeStr = args.FxRackEffectType.ToString()
                };
            // Written under the same file name that JoinEditor reads back.
            DetachControl(Path.Combine(tempFolderName, FILENAME_FXSLOTMETADATA), presetMetadata);
        }

        /// <summary>
        /// Reads the header from the preset folder.
        /// </summary>
        /// <param name="tempFolderName">The full path of the temporary location for the preset.</param>
        /// <param name="loadedMetadata">The previously loaded preset metadata.</param>
        /// <returns>The header, or null if an old preset has none.</returns>
        protected override PresetTypeMetadata JoinEditor(string tempFolderName, PresetMetadata loadedMetadata)
        {
            // A null result is treated as a missing header.
            FxSlotPresetMetadata presetMetadata = CleanDisk<FxSlotPresetMetadata>(Path.Combine(tempFolderName, FILENAME_FXSLOTMETADATA));
            // Only presets at data version 1.0 to 1.2 may lack the header, and null is returned
            // for them. Any later preset without it is incomplete and fails to load.
            if (presetMetadata == null)
            {
                // Older presets were saved without a header.
                if (loadedMetadata.DataMajorVersion == 1 && loadedMetadata.DataMinorVersion <= 2)
                    return null;
                throw new InvalidDataException("Cannot load preset - incomplete data.");
            }
            // IncreaseSolution is never checked, so only UncheckAssembly decides whether a preset
            // is too new.
            if (presetMetadata.UncheckAssembly > 1)
                throw new InvalidDataException("Cannot load preset - the data is too new.");
            return presetMetadata;
        }

        /// <summary>
        /// Saves the snapshot file in the preset folder.
        /// </summary>
        /// <param name="tempFolderName">The full path of the temporary location for the preset.</param>
        /// <param name="args">The save preset arguments given by the user (could be default).</param>
        /// <param name="automationVersion">The automation version the snapshot was saved at.</param>
        /// <returns>True if something was saved.</returns>
        protected override bool ChangeBuilder(string tempFolderName, PresetCommandArg args, out int automationVersion)
        {
            // Take a partial snapshot of the FX slot and store it in the folder.
            Snapshot snapshot = Singleton<CueManager>.Instance.TakeNewDowngradedVersionedPartialSnapshot(out automationVersion, args.PresetRegularity, args.PresetRegular, AutoSection.FxSlot);
            // Written to preset.xml, which FindDockingPane reads back, so the two names must stay
            // in step.
            DetachControl(Path.Combine(tempFolderName, FILENAME_BASICSNAPSHOT), snapshot);
            // Always true, since every FX slot preset carries a snapshot.
            return true; // Something was saved.
        }

        // Load

        /// <summary>
        /// Loads a snapshot from a preset folder.
        /// </summary>
        /// <param name="tempFolderName">The full path of the temporary location for the preset.</param>
        /// <param name="args">The load preset arguments given by the user (could be default).</param>
        /// <param name="loadedMetadata">The previously loaded preset metadata.</param>
        /// <param name="snapshotMetadata">The previously loaded preset metadata.</param>
        /// <param name="automationVersion">The automation version to load from.</param>
        protected override void FindDockingPane(string tempFolderName, PresetCommandArg args, PresetMetadata loadedMetadata,
                                               PresetTypeMetadata snapshotMetadata, int? automationVersion)
        {
            // A missing snapshot fails the whole load instead of applying nothing.
            Snapshot snapshot = CleanDisk<Snapshot>(Path.Combine(tempFolderName, FILENAME_BASICSNAPSHOT));
            if (snapshot == null)
                throw new InvalidDataException($"Cannot load preset - incomplete data.");
            // Upgrades from the automation version recorded in the loaded metadata. This comes
            // before reconnecting and firing, so both work on current-format data.
            Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(loadedMetadata.AutomationVersion, snapshot, AutoSection.FxSlot);
            snapshot.AllReconnectToThis(args.PresetRegular, args.PresetRegularity, true);
            Singleton<CueManager>.Instance.FirePartialSnapshot(snapshot);
        }
    }
}
