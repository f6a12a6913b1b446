/*
 * Presents the input and output domain arrays taken from a session object as recorder I/O, and
 * resolves its audio sub-host through the shared lookup by the DanteRecorder ID. The index
 * accessors return null for an out-of-range index instead of throwing.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.Severity;

namespace DanteBulkIO
{
	internal sealed class ComponentStack : HardwareObject, IProvidesRecorderIO, IDisposable
	{
		private readonly Domain[] managerHandle;

		private readonly Domain[] parentPath;

		public ComponentStack(MadiPortNetDomains activeSession)
		{
			this.managerHandle = activeSession.NumberedInputDomains;
			this.parentPath = activeSession.NumberedOutputDomains;
		}

		public SubHost AudioSubHost
		{
			get
			{
				// Looked up on every access; the result is not cached.
				return SubHostLookup.Instance.GetSubHost(SubHostID.DanteRecorder);
			}
		}

		public IEnumerable<Domain> Inputs
		{
			get
			{
				return this.managerHandle;
			}
		}

		public IEnumerable<Domain> Outputs
		{
			get
			{
				return this.parentPath;
			}
		}

		Domain IProvidesRecorderIO.GetInput(ushort index)
		{
			// An index equal to or past Length yields null: with Length 4, index 3 returns the
			// last domain and index 4 returns null.
			bool flag = (ulong)this.managerHandle.Length <= (ulong)index;
			Domain result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.managerHandle[(int)index];
			}
			return result;
		}

		Domain IProvidesRecorderIO.GetOutput(ushort index)
		{
			// Same bounds rule as GetInput, applied to the output array.
			bool flag = (ulong)this.parentPath.Length <= (ulong)index;
			Domain result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = this.parentPath[(int)index];
			}
			return result;
		}
	}
}
