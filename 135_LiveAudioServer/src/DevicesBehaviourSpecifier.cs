/*
 * Tells device code, through one shared MEF export, that offline changes to devices are always
 * allowed.
 */
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISpecifiesDevicesBehaviour))]
    internal sealed class DevicesBehaviourSpecifier :
        ISpecifiesDevicesBehaviour {
        public bool AllowsOfflineChanges { get { return true; } }
    }
}
