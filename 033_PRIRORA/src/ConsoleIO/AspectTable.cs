/*
 * Exports a single container-shared IHasMidiControllers whose only lookup passes the integer key
 * straight to the AudioEngine singleton and returns its MidiController.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.TalbeVik.IO;
using System;
using System.ComponentModel.Composition;

namespace ConsoleIO
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IHasMidiControllers))]
	sealed class AspectTable : IHasMidiControllers
	{
		public AspectTable() {}

		MidiController IHasMidiControllers.GetMidiController(Int32 parentName) { return AudioEngine.Instance.GetMidiController(parentName); }
	}
}
