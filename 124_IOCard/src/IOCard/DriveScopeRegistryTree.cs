using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;


namespace PRIRORA.IOCard
{
    /// <summary>
    /// Exposes one gain converter as a server setting: the name lives in a separate parameter map
    /// and the gain in the converter's own parameters, and changes from either side are pushed as
    /// partial DacSettings.
    /// </summary>
    internal class DriveScopeRegistryTree : ServerServiceRegistryTree<DacSettings>
    {
        /// <summary>
        /// The parameters of this converter indexed by type.
        /// </summary>
        private readonly Dictionary<PathTokenRegistryTree, LineSiteRegistryTree> parameterMap;

        private DriveScopeRegistryTree(
            int index,
            PaneContextRegistryTree hostedDevice,
            DeviceListRegistryTree parentParameterMap,
            Dictionary<PathTokenRegistryTree, LineSiteRegistryTree> parameterMap)
            : base(index, hostedDevice, parameterMap.Values.ToArray())
        {
            // Must be assigned before initializeEventHandlers runs, which subscribes to this map's
            // event.
            NameInMemory = parentParameterMap;
            this.parameterMap = parameterMap;
            initializeEventHandlers();
        }

        /// <summary>
        /// Gets the parameter map which holds the name of this converter.
        /// </summary>
        public DeviceListRegistryTree NameInMemory { get; private set; }

        /// <summary>
        /// Gets the gain parameter.
        /// </summary>
        internal EmulatorEditorRegistryTree DacParameter
        {
            get
            {
                // Throws KeyNotFoundException if the map lacks a Gain entry; returns null if the
                // entry is not an EmulatorEditorRegistryTree.
                return this.parameterMap[PathTokenRegistryTree.Gain] as EmulatorEditorRegistryTree;
            }
        }

        internal EmulatorEditorRegistryTree GainParameter
        {
            get
            {
                // Same lookup rule as DacParameter, but for the AchievedGain entry.
                return this.parameterMap[PathTokenRegistryTree.AchievedGain] as EmulatorEditorRegistryTree;
            }
        }

        /// <summary>
        /// Gets the current settings.
        /// </summary>
        public override DacSettings FindPackage
        {
            get
            {
                // Null, not an empty settings object, signals a disposed converter to callers.
                if (this.Disposed)
                {
                    return null;
                }

                DacSettings settings = new DacSettings();
                settings.Name = this.NameInMemory.RebuildDomain;
                settings.Gain = this.DacParameter.FormattedValue;
                return settings;
            }
        }

        /// <summary>
        /// Initializes event handlers.
        /// </summary>
        private void initializeEventHandlers()
        {
            // Hook up event handlers.
            this.NameInMemory.nodeDisposedAndcancelInitialized += OnParentParameterMapSetInProgress;
            // Only the gain parameter is watched; achieved gain changes are not published from
            // here.
            this.DacParameter.ValueUpdated += OnBrightnessParameterValueUpdated;
        }

        /// <summary>
        /// Updates the resource.
        /// </summary>
        /// <param name="resource">A resource to update.</param>
        public override bool PublishResource(DacSettings resource)
        {
            if (this.Disposed)
            {
                return false;
            }

            if (resource == null)
            {
                return false;
            }

            // Only fields marked as set are applied, so a partial update leaves the other value
            // untouched.
            if (resource.FieldIsSet(PRIRORA.NetworkTypes.IODevice.DacSettings.Fields.Name))
            {
                this.NameInMemory.UnregisterStreamAndTestStream(resource.Name);
            }

            if (resource.FieldIsSet(PRIRORA.NetworkTypes.IODevice.DacSettings.Fields.Gain))
            {
                // The gain is requested, not written, so the parameter may still refuse or adjust
                // it; true is returned regardless.
                this.DacParameter.RequestSet(resource.Gain);
            }
          
            // True means the request was accepted for processing, not that the hardware took the
            // value.
            return true;
        }

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        /// <param name="disposing">Flag specifying whether or not to dispose of managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Cleared after disposal so a repeated Dispose does not dispose the name map
                    // twice.
                    if (this.NameInMemory != null)
                    {
                        this.NameInMemory.Dispose();
                        this.NameInMemory = null;
                    }

                    TextFileTokenStubLoader.ConnectWindow(this.parameterMap.Values);
                }
            }
            finally
            {
                // Runs even if disposing the name map or parameters throws, so the base always
                // releases its state.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates the converters of a card and joins them to a server.
        /// </summary>
        /// <param name="hostedCard">The card through which the converters are accessed.</param>
        /// <param name="hostedDevices">Hardware devices.</param>
        /// <param name="parameterMaps">The device parameter registry.</param>
        /// <returns>The converters.</returns>
        public static DriveScopeRegistryTree[] JoinServerAndTestStream(
            AddinLoaderRegistryTree hostedCard,
            PaneContextRegistryTree[] hostedDevices,
            IODevice.Memory.DeviceListRegistryTree[] parameterMaps)
        {
            // Encoder i is built for device i, so the three arrays stay aligned by position; index
            // is cast to ushort.
            TeltanexHelperRegistryTree[] encoders = hostedDevices.Select(
                    (hostedDevice, index) => new TeltanexHelperRegistryTree(hostedCard, (ushort)index))
                .ToArray();

            // The encoders are registered with the card before the converters that use their
            // parameter maps are created.
            hostedCard.EnableToolbarAndTestStream(encoders);

            return hostedDevices.Select(
                    (hostedDevice, index) => new DriveScopeRegistryTree(index, hostedDevice, parameterMaps[index], encoders[index].DacAttributeParameterMap))
                .ToArray();
        }

        /// <summary>
        /// Event handler. Called when a display name changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnParentParameterMapSetInProgress(object sender, ParameterValueEventArgs<string> e)
        {
             // Only Name is set, so the published update carries just the new name.
             var settings = new DacSettings { Name = e.Value };
            AddTreeNodeAndTestStream(settings);
        }

        /// <summary>
        /// Event handler. Called when the gain value changed.
        /// </summary>
        private void OnBrightnessParameterValueUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            // Only Gain is set, so the published update carries just the new gain.
            var settings = new DacSettings { Gain = e.Value };
            AddTreeNodeAndTestStream(settings);
        }
    }
}
