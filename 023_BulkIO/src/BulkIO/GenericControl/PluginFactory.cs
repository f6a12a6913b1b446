/*
 * Passes each primary port driver to every entry of the inherited Components collection, one call
 * for each driver and component pair. It is a shared MEF export of ActivityQueue like
 * ComponentTree, but works per port rather than per device slot.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;

namespace BulkIO.GenericControl
{
    /// <summary>
    ///   Responsible for controlling the visible <see cref="T:PRIRORA.CaptionBoxLib.DisplayPlugin" />s that are associated
    ///   with a <see cref="T:PRIRORA.BulkIO.MadiPortDriver" />.
    /// </summary>
    [Export( typeof( ActivityQueue ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class PluginFactory : InitComponentImporter< IControlsMadiPorts >, ActivityQueue
    {
        void ActivityQueue.FindAssistant( System.Collections.Generic.IEnumerable< MainDspCorePrimaryMadiPortDriver > drivers )
        {
            foreach( var driver in drivers )
            {
                // Drivers are the outer loop, so all components handle one port before the next
                // port starts.
                foreach( var plugin in Components )
                {
                    plugin.ProcessPort( driver );
                }
            }
        }
    }
}
