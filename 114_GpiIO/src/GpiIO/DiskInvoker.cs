using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// GPIO Input interface instance per-Instance data and methods 
    /// </summary>
    public interface DiskInvoker : RoutingEngine.IconAttributeServerLayout<PluginEventArgs>, RoutingEngine.TextFileDesignerServerLayout, RoutingEngine.FormSetServerLayout, RoutingEngine.PaneSettingsServerLayout<int>, RoutingEngine.ActionTokenServerLayout
    {
        /// <summary>
        /// The state of all of the GPIO now
        /// </summary>
        GpioCollection States { get; }

        /// <summary>
        /// Event raised when any of the state of the GPIO has raised/fallen
        /// </summary>
        event System.EventHandler<GpiStatesEventArgs> valuesMapAndsyncObjectCache;

    } // GPI interface definition

} // namespace GpiIO
