using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Base class for <see cref="PriroraDevice"/> components.
	/// </summary>
	internal abstract class WindowAttribute : MixinBasis
	{
		/// <summary>
		/// <c>True</c> if the device is believed to be online.
		/// </summary>
		public abstract bool IsOnline { get; }

		/// <summary>
		/// <c>True</c> if sufficient communication with device has been established to enable non-essential
		/// changes such as component instance name changes while online.
		/// </summary>
		public abstract bool AllowsOfflineChanges { get; }

		/// <summary>
		/// Always declines: no component reference is ever registered through this base.
		/// </summary>
		public bool RegisterReference(RenraTroDeviceComponent receiver, object subscriber)
		{
			return false;
		}
	}
}
