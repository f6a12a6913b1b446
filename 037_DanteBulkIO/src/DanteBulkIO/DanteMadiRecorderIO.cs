/*
 * Exposes the numbered MADI input and output domains, captured once at construction, as recorder
 * I/O hosted on the Dante expansion sub-host. The same two arrays back both the enumerable Inputs
 * and Outputs and the index lookups, so the two views always agree.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
	internal sealed class DanteMadiRecorderIO : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		private readonly Domain[] inputDomains;
		private readonly Domain[] outputDomains;

		public DanteMadiRecorderIO(MadiPortNetDomains madiPortNetDomains)
		{
			inputDomains = madiPortNetDomains.NumberedInputDomains;
			outputDomains = madiPortNetDomains.NumberedOutputDomains;
		}

		public SubHost AudioSubHost
		{
			get { return SubHostLookup.Instance.GetSubHost(SubHostID.DanteExpansion); }
		}

		public IEnumerable<Domain> Inputs
		{
			get { return inputDomains; }
		}

		public IEnumerable<Domain> Outputs
		{
			get { return outputDomains; }
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			// An index at or past the array length returns null instead of throwing; for example,
			// with 64 inputs, index 64 returns null.
			return inputDomains.Length > index ? inputDomains[index] : null;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			return outputDomains.Length > index ? outputDomains[index] : null;
		}
	}
}
