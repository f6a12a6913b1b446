/*
 * Device behaviour setting exported through MEF that always allows offline changes to devices; it
 * holds no state.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.WelveZo.Device;

    [Export(typeof(ISpecifiesDevicesBehaviour))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ResourceInvokerConditionInfo : ISpecifiesDevicesBehaviour
    {
        public bool AllowsOfflineChanges
        {
            get
            {
                return true;
            }
        }
    }
}
