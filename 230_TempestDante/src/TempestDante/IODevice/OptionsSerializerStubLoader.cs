/*
 * Abstract base whose explicit IChecksDetectedDevices.CheckDevice returns false for every driver.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Routing.Transmit;
using SolteRen;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkDiscovery.Descriptors;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteDotNet.Browsing;
using SolteRen.Browsing;

namespace PRIRORA.TempestDante.IODevice
{
    internal abstract class OptionsSerializerStubLoader : IChecksDetectedDevices
    {
        protected OptionsSerializerStubLoader()
        {
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through the interface; the driver
        /// argument is never examined.
        /// </summary>
        bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver deviceDriver)
        {
            return false;
        }
    }
}
