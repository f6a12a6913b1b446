using System;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;

namespace Blacklight
{
	/// <summary>
	/// Static methods for info about options.
	/// </summary>
	static class OptionsInfo
	{
		/// <summary>
		/// Create an instance of a <see cref="StartupOption"/> subclass singleton that executes the specified (or defaulted) user options at start or termination.
		/// </summary>
		/// <param name="tdmScheme">The TDM scheme to apply.</param>
		/// <param name="instance">The instance to label in the corresponding license.</param>
		/// <param name="sampleRateStatus">The sample rate(s) to apply.</param>
		public static StartupOption Create(TdmScheme tdmScheme, int instance, SampleRateStatus sampleRateStatus)
		{
			// When locking to MADI over Blacklight is allowed, only Master and TimecodeSlave are
			// valid; any other scheme throws.
			if (Options.Options.CanLockToMadiOverBlacklight)
			{
				switch (tdmScheme)
				{
					case TdmScheme.Master:
						return new PaneConverter();
					case TdmScheme.TimecodeSlave:
						// A missing sample rate becomes zero through GetValueOrDefault rather than
						// throwing.
						return new ViewSerializer(sampleRateStatus.SampleRate.GetValueOrDefault());
					default:
						throw new ArgumentException("Unexpected TdmScheme.");
				}
			}
			// Without that lock, Master returns null, so callers must handle having no option to
			// run.
			if (tdmScheme == TdmScheme.Master)
			{
				return null;
			}
			// Every other scheme gets an option carrying the instance and the sample rate, or zero
			// when none is set.
			return new OutlineToken(instance, sampleRateStatus.SampleRate.GetValueOrDefault());
		}
	}
}
