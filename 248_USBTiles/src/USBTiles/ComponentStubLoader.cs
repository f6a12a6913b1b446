/*
 * Abstract adapter that turns both ConnectionConverterStubLoader methods into abstract members, so
 * every subclass must implement PublishClient and SplitAddin.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;


namespace USBTiles
{
	internal abstract class ComponentStubLoader : ConnectionConverterStubLoader
	{
		protected ComponentStubLoader()
		{
		}

		public abstract void PublishClient(PrepareEventArgs urlList);

		public abstract void SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl);
	}
}
