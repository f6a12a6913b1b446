/*
 * Exported as a single shared ConnectionEditor, it walks the given primary MADI port drivers in
 * order and passes each driver to every imported IControlsMadiPorts component before moving on to
 * the next driver.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
    [Export(typeof(ConnectionEditor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ActionDictionary : InitComponentImporter<IControlsMadiPorts>, ConnectionEditor
    {
        void ConnectionEditor.ChangeAndClearServer(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver driver in ports)
            {
                // Components are visited in the order the importer exposes them, once per driver.
                foreach (IControlsMadiPorts feature in Components)
                {
                    feature.ProcessPort(driver);
                }
            }
        }
    }
}
