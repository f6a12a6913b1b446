/*
 * Exported through MEF as a single shared ToolbarLayout, it forwards every given port to each
 * IControlsMadiPorts component held by its InitComponentImporter base.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ToolbarLayout))]
    internal class ContextScope : InitComponentImporter<IControlsMadiPorts>, ToolbarLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextScope" /> class.
        /// </summary>
        public ContextScope()
        {
        }

        void ToolbarLayout.RemoveDockingPane(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            // Ports form the outer loop, so all components finish one port before the next port
            // starts; an empty sequence does nothing.
            foreach (var port in ports)
            {
                foreach (IControlsMadiPorts component in Components)
                {
                    component.ProcessPort(port);
                }
            }
        }
    }
}
