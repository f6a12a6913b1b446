/*
 * Exposes input and output domain arrays, taken once from a port domain set at construction, as a
 * recorder I/O provider. Index lookups through the interface return null for out-of-range indexes,
 * and AudioSubHost is fetched from the shared lookup on every read.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.ConsoleIO;
using System;

namespace DanteBulkIO
{
	sealed internal class File : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		private readonly Domain[] inputDomains;
		private readonly Domain[] outputDomains;

		public File(MadiPortNetDomains portDomains)
		{
			inputDomains = portDomains.NumberedInputDomains;
			outputDomains = portDomains.NumberedOutputDomains;
		}

		public SubHost AudioSubHost
		{
			get
			{
				return SubHostLookup.Instance.GetSubHost(SubHostID.Prinumberation);
			}
		}

		public System.Collections.Generic.IEnumerable<Domain> Inputs
		{
			get
			{
				return inputDomains;
			}
		}

		public System.Collections.Generic.IEnumerable<Domain> Outputs
		{
			get
			{
				return outputDomains;
			}
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			// An index at or past the length returns null rather than throwing; with 4 inputs,
			// index 4 gives null.
			if (inputDomains.Length <= index)
			{
				return null;
			}
			return inputDomains[index];
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			if (outputDomains.Length <= index)
			{
				return null;
			}
			return outputDomains[index];
		}

	}
}
