#pragma warning disable SA1600 // Elements should be documented
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
	/// <summary>Provides the recorder IO of the Dante expansion recorder, organized by device channel.</summary>
	internal sealed class FileTable : HardwareObject, IProvidesRecorderIO
	{
		/// <summary>
		/// Gets the Dante audio sub-host.
		/// </summary>
		public SubHost AudioSubHost
		{
			// Looked up on every read rather than cached, so it follows whatever the lookup holds
			// at that time.
			get { return SubHostLookup.Instance.GetSubHost(SubHostID.Dante); }
		}

		#region IProvidesRecorderIO

		/// <summary>Gets the input Domains of the Dante expansion recorder.</summary>
		public IEnumerable<Domain> Inputs
		{
			// The array itself is exposed as the sequence, so a caller that casts it back can
			// change the table.
			get { return this.inputDomainsByInputNumber; }
		}

		/// <summary>Gets the output Domains of the Dante expansion recorder.</summary>
		public IEnumerable<Domain> Outputs
		{
			get { return this.outputDomainsByOutputNumber; }
		}

		/// <summary>
		/// Reports the input Domain representing the indicated device channel.
		/// </summary>
		/// <param name="inputNumber">The input number, indicating the device channel.</param>
		/// <returns>The input Domain representing the device channel.</returns>
		Domain IProvidesRecorderIO.GetInput(ushort inputNumber)
		{
			// Numbers past the end give null instead of throwing; ushort cannot be negative, so no
			// lower bound check is needed. For example, a 64-entry array returns null for 64 and
			// above.
			if (this.inputDomainsByInputNumber.Length <= inputNumber)
			{
				return null;
			}

			return this.inputDomainsByInputNumber[inputNumber];
		}

		/// <summary>
		/// Reports the output Domain representing the indicated device channel.
		/// </summary>
		/// <param name="outputNumber">The output number, indicating the device channel.</param>
		/// <returns>The output Domain representing the device channel.</returns>
		Domain IProvidesRecorderIO.GetOutput(ushort outputNumber)
		{
			// Same bounds rule as inputs: an out-of-range output number returns null.
			if (this.outputDomainsByOutputNumber.Length <= outputNumber)
			{
				return null;
			}

			return this.outputDomainsByOutputNumber[outputNumber];
		}

		#endregion // IProvidesRecorderIO

		#region Data Members

		/// <summary>Input Domains indexed by input number (0-based channel slot).</summary>
		private readonly Domain[] inputDomainsByInputNumber;
		/// <summary>Output Domains indexed by output number (0-based channel slot).</summary>
		private readonly Domain[] outputDomainsByOutputNumber;

		#endregion // Data Members

		/// <summary>
		/// The arrays are shared with madiPortNetDomains, not copied, so slot N follows that
		/// object's numbering.
		/// </summary>
		public FileTable(MadiPortNetDomains madiPortNetDomains)
		{
			this.inputDomainsByInputNumber = madiPortNetDomains.NumberedInputDomains;
			this.outputDomainsByOutputNumber = madiPortNetDomains.NumberedOutputDomains;
		}
	}
}
