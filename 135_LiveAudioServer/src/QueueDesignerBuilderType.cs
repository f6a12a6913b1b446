/*
 * Tells the device layer, through one shared instance, that offline changes to devices are always
 * allowed.
 */
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesDevicesBehaviour))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class QueueDesignerBuilderType : ISpecifiesDevicesBehaviour
    {
        public bool AllowsOfflineChanges
        {
            get { return true; }
        }
    }
}
