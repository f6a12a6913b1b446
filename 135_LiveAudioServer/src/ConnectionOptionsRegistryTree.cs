/*
 * Shared MEF export whose AllowsOfflineChanges is always true.
 */
using PRIRORA.WelveZo.Device;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy ( CreationPolicy.Shared )]
    [Export ( typeof ( ISpecifiesDevicesBehaviour ) )]
    internal sealed class ConnectionOptionsRegistryTree : ISpecifiesDevicesBehaviour
    {
        public ConnectionOptionsRegistryTree()
        {
        }

        #region ISpecifiesDevicesBehaviour Members

        public bool AllowsOfflineChanges
        {
            get { return true; }
        }

        #endregion
    }
}
