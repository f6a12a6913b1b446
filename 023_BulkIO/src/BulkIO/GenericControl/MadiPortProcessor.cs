/*
 * Shared MEF export of IPortsProcessor that hands each port, in sequence order, to every imported
 * IControlsMadiPorts component. All components finish one port before the next port starts.
 */
namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;

    [Export(typeof(IPortsProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MadiPortProcessor : InitComponentImporter<IControlsMadiPorts>, IPortsProcessor
    {
        public MadiPortProcessor() {}

        void IPortsProcessor.ProcessPorts ( IEnumerable<MainDspCorePrimaryMadiPortDriver> ports )
        {
            foreach ( var port in ports ) {
                foreach ( IControlsMadiPorts component in Components ) {
                    component.ProcessPort ( port );
                }
            }
        }
    }
}
