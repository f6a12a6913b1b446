/*
 * Supplies the generic audio IO builder with per-slot channel sequences. Inputs come from
 * EditorListEditorSerializer sized by InputCount, and outputs from TeltanexTokenEditorSerializer
 * sized by OutputCount.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary> Constructs all DeviceIO instances required for the parameter tree of this specific device. </summary>
	sealed class OutlineOptionsEditorSerializer : AudioDeviceIOBuilder<EditorListEditorSerializer, TeltanexTokenEditorSerializer>
	{
		/// <summary>
		/// Returns whatever sequence the builder gives back, without copying it into an array.
		/// </summary>
		protected override IEnumerable<EditorListEditorSerializer> BuildInputChannels(Slot slot)
		{
			return EditorListEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, InputCount);
		}

		protected override IEnumerable<TeltanexTokenEditorSerializer> BuildOutputChannels(Slot slot)
		{
			return TeltanexTokenEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, OutputCount);
		}
    }
}
