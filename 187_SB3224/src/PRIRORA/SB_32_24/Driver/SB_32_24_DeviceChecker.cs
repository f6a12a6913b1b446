/*
 * Decides whether a detected Dante device driver belongs to this product by comparing its
 * classification with two classification objects. MEF exports one shared instance and passes both
 * objects in through the private importing constructor.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.SB_32_24.Driver
{
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	public sealed class SB_32_24_DeviceChecker : IChecksDetectedDevices
	{
        [ImportingConstructor]
        private SB_32_24_DeviceChecker(SB_32_24_A_DeviceClassification classification, SB_32_24_B_DeviceClassification classification2) { this._danteDevice = classification; this._danteDevice2 = classification2; }

        public bool CheckDevice(DanteDeviceDriver danteDevice)
        {
            // The match succeeds when the Equals of either stored classification accepts the
            // device's classification.
            return (_danteDevice.Equals(danteDevice.Classification)
                    || _danteDevice2.Equals(danteDevice.Classification));
        }

        private readonly SB_32_24_A_DeviceClassification _danteDevice;
        private readonly SB_32_24_B_DeviceClassification _danteDevice2;
	}
}
