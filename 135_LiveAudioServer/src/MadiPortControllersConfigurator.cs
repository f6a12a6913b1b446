/*
 * Exported as a shared MEF part that runs each imported primary MADI port driver through three
 * fixed controllers. The controllers run in array order, so every controller handles one port
 * before the next port starts.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.RouterCard.GenericControl;

namespace LiveAudioServer
{
    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MadiPortControllersConfigurator : IConfiguresImportedControllers
    {
        /// <summary>
        /// Created once with the part and reused for every port on every call.
        /// </summary>
        private readonly IControlsMadiPorts[] portControllers =
        {
            new DeviceRangeParametersController.Builder(),
            new MadiPortRouteNamesRegistrar.PortController(),
            new BuilderInfoSymbolSite.FormDesignerSymbolSite(),
        };

        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> portDrivers)
        {
            foreach (MainDspCorePrimaryMadiPortDriver portDriver in portDrivers)
            {
                foreach (IControlsMadiPorts controller in portControllers)
                {
                    controller.ProcessPort(portDriver);
                }
            }
        }
    }
}
