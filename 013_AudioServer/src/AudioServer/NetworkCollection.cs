/*
 * Handles the FX slot preset type: saving passes a small metadata object and one partial snapshot
 * of the FX parameter automation section to ReduceProcess, with paths built under buffername from
 * the two file-name constants. Loading first checks that metadata in EditSymbol, treating a null
 * result from BatchBuildGroup as missing data. DisconnectFunction then reads the snapshot back and
 * restores it onto the target given in the command arguments.
 */
using System.IO;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Presets;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class NetworkCollection : PageInvoker
	{
		public const string PresetFxSlotMetadata = "FxSlotPresetMetadata.xml";
		private const string PresetFxSlotPath = "preset.xml";

		public NetworkCollection()
		{
		}

		/// <summary>
		/// Stamps version 1.1 and keeps the regularity and rack type as enum names, so they are
		/// stored as strings rather than numbers.
		/// </summary>
		protected override void SearchVector(string buffername, PresetCommandArg args)
		{
			FxSlotPresetMetadata fxSlotPresetMetadata = new FxSlotPresetMetadata()
			{
				DataMajorVersion = 1,
				DataMinorVersion = 1,
				PathRegularityStr = args.PresetRegularity.ToString(),
				EffectsRackTypeStr = args.FxRackEffectType.ToString()
			};

			ReduceProcess(Path.Combine(buffername, PresetFxSlotMetadata), fxSlotPresetMetadata);
		}

		protected override PresetTypeMetadata EditSymbol(string buffername, PresetMetadata presetmetadata)
		{
			FxSlotPresetMetadata fxSlotPresetMetadata = BatchBuildGroup<FxSlotPresetMetadata>(Path.Combine(buffername, PresetFxSlotMetadata));
			if (fxSlotPresetMetadata == null)
			{
				// Missing slot metadata is tolerated only for general preset data 1.0 to 1.2. For
				// example, 1.2 returns null, while 1.3 or 2.0 throws.
				if ((presetmetadata.DataMajorVersion == 1) && (presetmetadata.DataMinorVersion <= 2))
				{
					return null;
				}
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			// Only the major version is gated, so any minor version under major 1 is accepted.
			if (fxSlotPresetMetadata.DataMajorVersion > 1)
			{
				throw new InvalidDataException("Cannot load preset - the data is too new.");
			}

			// Everything is ok. Yay.
			return fxSlotPresetMetadata;
		}

		protected override bool DetachAction(string buffername, PresetCommandArg args, out int presetDataMajorVersion)
		{
			// Captures only the FxParams section for the regularity and target taken from the
			// arguments.
			Snapshot containedOperation = Singleton<CueManager>.Instance.TakeNewDowngradedVersionedPartialSnapshot(
				out presetDataMajorVersion,
				args.PresetRegularity,
				args.PresetRegular,
				new AutoSection[] { AutoSection.FxParams });

			ReduceProcess(Path.Combine(buffername, PresetFxSlotPath), containedOperation);
			return true;
		}

		/// <summary>
		/// typemetadata may be null after the fallback in EditSymbol, and this method does not read
		/// it.
		/// </summary>
		protected override void DisconnectFunction(string buffername, PresetCommandArg args, PresetMetadata metadata, PresetTypeMetadata typemetadata, int? num)
		{
			Snapshot containedOperation = BatchBuildGroup<Snapshot>(Path.Combine(buffername, PresetFxSlotPath));
			if (containedOperation == null)
			{
				throw new InvalidDataException("Cannot load preset - incomplete data.");
			}

			// The snapshot is upgraded from the automation version recorded in the preset before
			// it is retargeted and fired.
			Singleton<CueManager>.Instance.UpgradeVersionedPartialSnapshot(metadata.AutomationVersion, containedOperation, new AutoSection[] { AutoSection.FxParams });
			containedOperation.AllReconnectToThis(args.PresetRegular, args.PresetRegularity, true);
			Singleton<CueManager>.Instance.FirePartialSnapshot(containedOperation);
		}
	}
}
