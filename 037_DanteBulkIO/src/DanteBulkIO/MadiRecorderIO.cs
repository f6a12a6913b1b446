/*
 * Presents the numbered input and output domains of a MADI port network as recorder I/O, storing
 * both arrays taken at construction and serving them either as sequences or by index.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.BulkIO;

namespace DanteBulkIO {
	sealed class MadiRecorderIO : HardwareObject, IProvidesRecorderIO, IDisposable {
		readonly Domain[] inputs;
		readonly Domain[] outputs;

		public MadiRecorderIO(MadiPortNetDomains domains) {
			inputs = domains.NumberedInputDomains;
			outputs = domains.NumberedOutputDomains;
		}
		public SubHost AudioSubHost => SubHostLookup.Instance.GetSubHost(SubHostID.MadiNet);

		/// <summary>Expresses inputs to the rest of the world.</summary>
		public IEnumerable<Domain> Inputs => inputs;
		/// <summary>Expresses outputs to the rest of the world.</summary>
		public IEnumerable<Domain> Outputs => outputs;

		/// <summary>
		/// An index at or past the array length yields null instead of throwing; for example, with
		/// four inputs, index 4 returns null.
		/// </summary>
		Domain IProvidesRecorderIO.GetInput(ushort index)
			=> (inputs.Length > index) ? inputs[index] : null;
		Domain IProvidesRecorderIO.GetOutput(ushort index)
			=> (outputs.Length > index) ? outputs[index] : null;
	}
}
