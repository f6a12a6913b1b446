/*
 * Fans each primary port driver out to every entry of the inherited Components collection, once
 * for each device slot on that port. It is exported through MEF as a shared ActivityQueue, the
 * same contract PluginFactory exports, so one container instance serves every importer.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;

namespace BulkIO.GenericControl
{
    /// <summary>
    ///   Responsible for controlling the visible <see cref="T:PRIRORA.CaptionBoxLib.DisplayPlugin" />s that are associated
    ///   with an <see cref="T:PRIRORA.IODevice.Device.IIndexedDevice" />.
    /// </summary>
    [Export( typeof( ActivityQueue ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class ComponentTree : InitComponentImporter< IControlsIndexedDevice >, ActivityQueue
    {
        /// <summary>
        /// Fixed slot count, so each driver gets slot indices 0 and 1.
        /// </summary>
        private const int DevicesPerPort = 2;

        void ActivityQueue.FindAssistant( System.Collections.Generic.IEnumerable< MainDspCorePrimaryMadiPortDriver > drivers )
        {
            foreach( var driver in drivers )
            {
                // The cast throws InvalidCastException when a driver's DevicesHost is another
                // type; the one collection is passed for both slots.
                var deviceCollection = ( ( DevicesHost )driver.DevicesHost ).HostedDevices;
                // The slot loop is outside the component loop, so every component sees slot 0
                // before any sees slot 1.
                for( var i = 0; i < DevicesPerPort; ++i )
                {
                    foreach( var plugin in Components )
                    {
                        plugin.ProcessDeviceIndexOnPort( driver, deviceCollection, i );
                    }
                }
            }
        }
    }
}
