/*
 * Once composed as a shared IConfiguresImportedControllers export, this runs a fixed list of three
 * port controllers over every imported MADI port driver. For each port, all three controllers run
 * in array order before the next port is handled. An empty port sequence leaves everything
 * untouched.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.RouterCard.GenericControl;

    [Export(typeof(IConfiguresImportedControllers))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class DockingPaneTokenDriveConverter : IConfiguresImportedControllers
    {
        /// <summary>
        /// The array order is the order in which each port is processed; the last entry adds the
        /// numbered domain-name functions.
        /// </summary>
        private readonly IControlsMadiPorts[] portControllers = new IControlsMadiPorts[]
                                      {
                                          new DeviceRangeParametersController.Builder(),
                                          new AspectDesignerDriveConverter.EmulatorDesignerDriveConverter(),
                                          new AssemblyDictionaryDriveConverter.DirectoryOptionsDriveConverter()
                                      };

        void IConfiguresImportedControllers.ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (var item in ports)
            {
                foreach (var controller in this.portControllers)
                {
                    controller.ProcessPort(item);
                }
            }
        }
    }
}
