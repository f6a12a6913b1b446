/*
 * Exposes the numbered input and output domains, taken from a MadiPortNetDomains at construction,
 * as recorder IO on the Dante sub-host. The index lookups return null when the index is out of
 * range.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
	internal sealed class TemplateSerializer : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		#region Construction
		public TemplateSerializer(PRIRORA.BulkIO.MadiPortNetDomains domains)
		{
			inputs = domains.NumberedInputDomains;
			outputs = domains.NumberedOutputDomains;
		}
		#endregion
		#region IAudioObject
		public SubHost AudioSubHost
		{
			get { return SubHostLookup.Instance.GetSubHost(SubHostID.Dante); }
		}
		#endregion
		#region IProvidesRecorderIO
		public IEnumerable<Domain> Inputs
		{
			get { return inputs; }
		}

		public IEnumerable<Domain> Outputs
		{
			get { return outputs; }
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			// Because the index is unsigned, only the upper bound needs checking. For example,
			// with 8 inputs, index 7 returns the last domain and index 8 returns null.
			return index < inputs.Length ? inputs[index] : null;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			return index < outputs.Length ? outputs[index] : null;
		}
		#endregion
		#region Private members
		private readonly Domain[] inputs;
		private readonly Domain[] outputs;
		#endregion
	}
}
