/*
 * On composition, closes registration of the device manager's MADI port range drivers, so the set
 * of drivers is fixed from then on.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export (typeof (SymbolContextStubLoader))]
    internal sealed class MadiPortRangeRegistrationCloser : SymbolContextStubLoader
    {
        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser (DeviceManager deviceManager)
        {
            // Force immutability of MADI card manager.
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
