using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration {
	/// <summary>
	/// The DSP contracts per console model, with only the members the audio engine and its connection manager call. The
	/// contracts' figures stand in no file of this version (ConsoleDspContracts.cs beside this is
	/// another version's), so no model has a contract here.
	/// </summary>
	public static class ConsoleDspContracts {
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConsoleDspContracts", SourceLevels.Information);

		/// <summary>
		/// The largest numbers of the models' contracts; with no model's contract to merge, it
		/// offers nothing.
		/// </summary>
		public static DspContract MaxNumbersDspContract =>
			new DspContract(null, new DspContract.FixedProcessingResource(), new DspContract.EffectsResource());

		public static DspContract GetDspContract(Model model) {
			// A missing model is logged as an error and yields null rather than throwing.
			traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find DspContract for model {0}", model);
			return null;
		}

		public static bool ModelIsCompatibleWithDsp(Model model, DspHardwareVariant dspHardwareVariant) {
			// An unknown model, or one with no variant list, reports as not compatible.
			var dspHardwareVariants = GetDspContract(model)?.HardwareVariants;
			return (dspHardwareVariants != null && System.Array.IndexOf(dspHardwareVariants, dspHardwareVariant) >= 0);
		}
	}
}
