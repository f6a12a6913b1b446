/*
 * Shared MEF export of ActivityResolver that hands each given port to every IControlsMadiPorts
 * item in ReduceSelection.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace BulkIO.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ActivityResolver))]
    internal class OptionsStack : FileCollectionServerLayout<IControlsMadiPorts>, ActivityResolver
    {
	    void ActivityResolver.OrderNode(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            // Ports form the outer loop, so every item processes one port before the next port is
            // taken.
            foreach (MainDspCorePrimaryMadiPortDriver port in ports)
                foreach (var device in ReduceSelection)
                    device.ProcessPort(port);
        }
    }
}
