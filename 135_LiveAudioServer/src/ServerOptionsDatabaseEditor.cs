/*
 * Specifies device behaviour in which offline changes are always allowed; the property returns a
 * constant true.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
	internal sealed class ServerOptionsDatabaseEditor : ISpecifiesDevicesBehaviour
	{
		#region Implementation of ISpecifiesDevicesBehaviour
	
		public bool AllowsOfflineChanges {
			get { return true; }
		}

		#endregion
	}
}
