/*
 * Abstract IBlacklightEnvironment whose SampleRateStatus, reached only through the interface,
 * always throws NotSupportedException, so subclasses supply only TdmScheme.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;

namespace Blacklight
{

	internal abstract class BitmapProvider : IBlacklightEnvironment
	{

		IODevice.PathTreeRegistryTree IBlacklightEnvironment.SampleRateStatus {
			get {
				throw new System.NotSupportedException();
			}
		}

		public abstract TdmScheme TdmScheme { get; }

	}

}
