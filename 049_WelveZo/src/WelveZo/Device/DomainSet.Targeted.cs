/*
 * Abstract base that exposes online state and whether offline changes are allowed; LoadWindow
 * ignores both arguments and returns false.
 */
using WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class DomainSet
		: StubStream
	{
		public abstract bool IsOnline { get; }

		public abstract bool AllowsOfflineChanges { get; }

		protected DomainSet()
		{
		}

		public bool LoadWindow(PRIRORA.WelveZo.Device.RenraTroDeviceComponent component, object state)
		{
			return false;
		}
	}
}
