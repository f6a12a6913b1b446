using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using SolteRen;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante 
{
    /// <summary>
    /// Detects name changes
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class ActivityCollectionMemoryResolver : IServerBootstrapComponent
    {
        readonly SymbolSiteMemoryResolver browser;
        readonly RoutingDeviceRegistry registry;

        [ImportingConstructor]
        ActivityCollectionMemoryResolver(SymbolSiteMemoryResolver browser, RoutingDeviceRegistry registry) {
            this.browser  = browser;
            this.registry = registry;
            // Subscribed for the life of this shared part and never removed.
            browser.ExtractComponent.BrowsedDeviceNameChanged += Browser_DeviceNameChanged;}

        #region Event handling

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        void ReResolveIfRenamed(SolteRen.Browsing.Device device) {
            var currentDeviceInfo = device.SafelyGetDeviceId();
            if (currentDeviceInfo == null) {
                return;}


            // -1 means the device never received an index, so there is no routing device to look
            // up.
            var index = browser.CheckPath.GetDeviceIndex(currentDeviceInfo);
            if (index == -1) {
                return; // No index, so the device resolution is not needed.
            }

            var routerDevice = registry.GetDeviceById(index);
            if (routerDevice == null) {
                return;} // no routing device is available


            var currentName  = device.Name;
            var originalName = routerDevice.Names.ProvisionalName;
            // Compared with the provisional name. A re-resolve is started only when the browsed
            // name differs from it.
            if (originalName == currentName) {
                return;} // No name change



            PRIRORA.TempestDante.Routing.DiagnosticResources.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                                         "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.",
                                                         originalName, currentName);
            // The re-resolve is asynchronous, so the event handler returns without waiting for it.
            routerDevice.ReResolveAsync(currentName);}


        /// <summary>
        /// Handles the browser's <c>BrowsedDeviceNameChanged</c> event.
        /// </summary>
        /// <remarks>
        /// When a browsed device changes its Dante name, the associated device in the
        /// routing device registry is re-resolved under the new name.
        /// </remarks>
        /// <param name="sender">Unused; consistency with an event is signature.</param>
        /// <param name="e">
        /// Contains the node whose device was renamed.
        /// </param>
        void Browser_DeviceNameChanged(object sender, NodeEventArgs e)
        {
            ReResolveIfRenamed(e.Node.Device);
        }
        #endregion
    }
}
