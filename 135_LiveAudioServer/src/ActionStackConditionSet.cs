/*
 * Tells device code, through ISpecifiesDevicesBehaviour, that changes may be made to devices while
 * they are offline.
 */
using PRIRORA.WelveZo.Device;

// ReSharper disable once CheckNamespace
namespace LiveAudioServer
{
    internal sealed class ActionStackConditionSet : ISpecifiesDevicesBehaviour
    {
        public ActionStackConditionSet()
        {
        }

        public bool AllowsOfflineChanges
        {
            get { return true; }
        }
    }
}
