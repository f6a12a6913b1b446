namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.CmdInterp;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Diagnostics;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Diagnostics for specific devices.
    /// </summary>
    [Export(typeof(SymbolContextStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ViewSiteStubLoader
        : SymbolContextStubLoader
    {
        private readonly BuilderEditorStubLoader _deviceDiagnostics;
        /// <summary>
        /// Per-device console nodes keyed by the device's index on the host; the lock on this map
        /// guards adds and removes.
        /// </summary>
        private readonly Dictionary<int, SymbolScope> _nodes = new Dictionary<int, SymbolScope>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceDiagnostics">Device diagnostics object.</param>
        /// <param name="devicesHost">DevicesHost object.</param>
        
        [ImportingConstructor]
        private ViewSiteStubLoader(
            BuilderEditorStubLoader deviceDiagnostics,
            DevicesHost devicesHost)
        {
            _deviceDiagnostics = deviceDiagnostics;

            // Subscribe to device change notifications so that we can keep track of which devices are in our Console namespace.
            var devices = devicesHost.CheckMenuItem;
            // Handlers are attached in the constructor, so devices added before this part is built
            // get no node from this path.
            devices.keywordsCount += this.OnDeviceAdded;
            devices.userDataID += this.OnDeviceRemoved;
        }

        /// <summary>
        /// Generates a console node name for the supplied device <paramref name="indexOnHost"/>.
        /// </summary>
        /// <param name="indexOnHost">The device index on the host.</param>
        /// <returns>Returns the device's console node name.</returns>
        private static string GetNodeName(int indexOnHost)
        {
            // Invariant culture keeps node names like "D3" free of locale digits, so console paths
            // stay stable.
            return "D" + indexOnHost.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Generates a console node description for the device at the supplied device <paramref name="indexOnHost"/>.
        /// </summary>
        /// <param name="indexOnHost">The device index on the host.</param>
        /// <returns>Returns the device's console description.</returns>
        private static string GetNodeDescription(int indexOnHost)
        {
            return string.Format("Diagnostics for the device at index {0}.", indexOnHost);
        }

        /// <summary>
        /// Creates a new <see cref="SymbolScope"/> for the device at the supplied device <paramref name="indexOnHost"/>.
        /// </summary>
        /// <param name="indexOnHost">The device index on the host.</param>
        /// <returns>Returns the created navigation node.</returns>
        private static SymbolScope CreateDeviceNode(int indexOnHost)
        {
            return new SymbolScope(GetNodeName(indexOnHost), GetNodeDescription(indexOnHost));
        }

        /// <summary>
        /// Adds the diagnostics of the supplied <paramref name="driver"/> to the <paramref name="node"/>.
        /// </summary>
        /// <param name="node">The node to which to add the diagnostics.</param>
        /// <param name="driver">The device to add diagnostics for.</param>
        
        private static void PopulateDeviceNode(SymbolScope node, DanteDeviceDriver driver)
        {
            // Device-specific diagnostics are attached to the node before it is published under
            // the shared diagnostics node.
            new global::IODevice.FormTypeRegistryTree(driver.IncreaseBookmarkAndTestStream, driver.IndexOnHost, node);
            global::IODevice.ProcessTreeRegistryTree.ConnectWindow(driver, node);
        }

        private void OnDeviceAdded(object sender, PRIRORA.IODevice.DeviceEventArgs args)
        {
            // Other device types raise the same events but are ignored, because only Dante drivers
            // get these diagnostics nodes.
            var driver = args.InsertPane as DanteDeviceDriver;
            if (driver != null)
            {
                ExitControlAndTestStream(driver);
            }
        }

        private void OnDeviceRemoved(object sender, PRIRORA.IODevice.DeviceEventArgs args)
        {
            var driver = args.InsertPane as DanteDeviceDriver;
            if (driver != null)
            {
                ExitSelectionAndTestStream(driver);
            }
        }
        
        /// <summary>
        /// Adds diagnostics node for the supplied device.
        /// </summary>
        /// <param name="driver">The device to add diagnostics for.</param>
        /// <returns>Returns <b>true</b> if the diagnostics node was added; otherwise returns <b>false</b>.</returns>
        
        public bool ExitControlAndTestStream(DanteDeviceDriver driver)
        {
            var nodes = this._nodes;
            lock (nodes)
            {
                var h = driver.IndexOnHost;
                var tag = (int)h;
                // Don't add it if it already exists.
                if (this._nodes.ContainsKey(tag))
                {
                    return false;
                }

                // Create and store the diagnostics data and node.
                var z = CreateDeviceNode(h);
                PopulateDeviceNode(z, driver);
                // The node is stored before being published, both under the lock, so a concurrent
                // remove sees either nothing or a complete entry.
                _nodes[tag] = z;

                // Add the new node.
                _deviceDiagnostics.AddOutlineAndTestStream.HideMethod(z);
            }
            return true;
        }

        /// <summary>
        /// Removes diagnostics node for the supplied device.
        /// </summary>
        /// <param name="driver">The device to remove diagnostics for.</param>
        /// <returns>Returns <b>true</b> if the diagnostics node was removed; otherwise returns <b>false</b>.</returns>
        
        public bool ExitSelectionAndTestStream(DanteDeviceDriver driver)
        {
            var nodes = this._nodes;
            lock (nodes)
            {
                var h = driver.IndexOnHost;
                var tag = (int)h;
                // Try and get the stored diagnostics data and node.
                if (!_nodes.TryGetValue(tag, out SymbolScope node))
                {
                    return false;
                }

                // Remove the node.
                _deviceDiagnostics.AddOutlineAndTestStream.ExtractBuilder(node);

                // Remove the device's diagnostics data from storage.
                _nodes.Remove(tag);
            }
            return true;
        }
    }
}
