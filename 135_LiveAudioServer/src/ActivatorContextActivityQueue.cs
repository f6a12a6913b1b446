using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Madi.GenericControl;
using PRIRORA.RouterCard.GenericControl;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Controls the device name, ranges, port/card order and names of MADI port for Live.
    /// </summary>
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class ActivatorContextActivityQueue : IConfiguresImportedControllers
    {
        /// <summary>
        /// Live HIO expects the following to process ports.
        /// </summary>
        private readonly IControlsMadiPorts[] portControllers = 
            {
                // DeviceName assignment controllers.
                new DeviceRangeParametersController.Builder( ),
                // Declares the order of cards and ports, with their names are appropriate.
                new ComponentListActivityQueue.AspectOptionsActivityQueue( ),
                // Publishes the domain names of the numbered input and output domains.
                new MenuStreamActivityQueue.DeviceProviderActivityQueue( ),
            };

        /// <summary>
        /// <see cref="IConfiguresImportedControllers.ConfigureImportedControllers"/> for interface details.
        /// </summary>
        void IConfiguresImportedControllers.ConfigureImportedControllers( IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers )
        {
            // Each port is handed to every controller in array order before the loop moves on to
            // the next port.
            foreach ( var portDriver in portDrivers )
            {
                foreach ( var portController in portControllers )
                {
                    portController.ProcessPort( portDriver );
                }
            }
        }
    }
}
