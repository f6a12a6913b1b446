/*
 * Ties the A16.D16 device classification to a handler that builds this device's Dante view model.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.A16_D16.ViewModels
{
    [DeviceClassification("A16.D16", false)]
    public sealed class A16_D16_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        #region  Constructors 

        public A16_D16_ClassificationHandler()
        {
        }

        #endregion

        #region  Protected Methods 

        /// <summary>
        /// Each call returns a new A16_D16_ViewModel instead of reusing an existing instance.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new A16_D16_ViewModel();
        }
        #endregion
    }
}
