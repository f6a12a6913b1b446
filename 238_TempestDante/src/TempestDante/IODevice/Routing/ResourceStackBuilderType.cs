/*
 * When a Dante device is integrated, builds a Dante terminal for it, registers that terminal in
 * the DynamicPortsRegistry with the imported communications protocol, and then associates each
 * item of the BitmapLoaderBuilderType's ExtractTextFileAndClearCommand with the terminal in the
 * SignalTypeStreamerRegistry.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ResourceStackBuilderType : DeviceComponentBuilder
    {
        private readonly DynamicPortsRegistry categoryCollection;
        private readonly PRIRORA.TempestDante.CommunicationsProtocol cancelID;
        private readonly BitmapLoaderBuilderType firstGenerator;
        private readonly SignalTypeStreamerRegistry firstContainer;

        /// <summary>
        /// [ImportingConstructor] makes MEF supply all four parameters, so no [Import] attributes
        /// are needed on them.
        /// </summary>
        [ImportingConstructor]
        private ResourceStackBuilderType(DynamicPortsRegistry parentName, PRIRORA.TempestDante.CommunicationsProtocol lastSyncObject,
            BitmapLoaderBuilderType nextWrapper, SignalTypeStreamerRegistry containerSet)
        {
            this.categoryCollection = parentName;
            this.cancelID = lastSyncObject;
            this.firstGenerator = nextWrapper;
            this.firstContainer = containerSet;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            ToggleEditor(danteDeviceDriver);
        }

        private void ToggleEditor(DanteDeviceDriver parentName)
        {
            var terminalVariable = DanteConnectionFactory.BuildDanteTerminal(parentName);
            // Registration comes before the streamer associations, so the terminal is already in
            // the ports registry when any streamer is linked to it.
            categoryCollection.Register(terminalVariable, (PRIRORA.SolraLor.CommunicationsProtocol) cancelID);

            // An empty sequence leaves the terminal registered with no streamers.
            foreach (var streamsSignalTypesVariable in firstGenerator.ExtractTextFileAndClearCommand)
                firstContainer.AssociateStreamerWithTerminal(terminalVariable, streamsSignalTypesVariable);
        }
    }
}
