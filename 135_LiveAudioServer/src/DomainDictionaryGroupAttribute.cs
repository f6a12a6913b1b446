/*
 * Reports, as a constant, that the described devices allow offline changes.
 */
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
	internal sealed class DomainDictionaryGroupAttribute : ISpecifiesDevicesBehaviour
	{
		public bool AllowsOfflineChanges
		{
			get { return true; }
		}
	}
}
