using PRIRORA.NetworkTypes.GpioLib;
using System.Runtime.CompilerServices;
using System;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// GPIO Output interface instance per-Instance data and methods 
    /// </summary>
    public interface IconOptions : RoutingEngine.ViewProviderServerLayout<DiskInvoker, PluginEventArgs>, RoutingEngine.PathLayoutServerLayout, RoutingEngine.FormSetServerLayout, RoutingEngine.PaneSettingsServerLayout<int>, RoutingEngine.ActionTokenServerLayout
    {
        /// <summary>
        /// The current state of the GPOs
        /// </summary>
        GpioCollection States { get; }

        /// <summary>
        /// Event raised when any of the state of the GPOs changed
        /// </summary>
        event EventHandler<GpoStatesEventArgs> valuesMapAndsyncObjectCache;

        /// <summary>
        /// Event raised when an output pin is clicked
        /// </summary>
        event System.EventHandler<PluginEventArgs> lockInstanceAndsyncObjectCache;

    } // GPO interface definition

} // Namespace GpiIO
