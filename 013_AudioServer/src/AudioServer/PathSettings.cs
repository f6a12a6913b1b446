/*
 * Dropdown function that selects a MonitorSectionAFLSource, with DirectInput as the default. The
 * value is kept in showfile storage under MonitorAFLSource and uses NoGenericGrouping. Whenever
 * the base class calls UpdateHardware, the backend's RebuildFunction is invoked.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    /// <summary>
    /// Function object for AFL selection
    /// </summary>
    class PathSettings : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>
    {
        // Local variables
        private readonly DeviceStream backend;
        private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource> defaultValue
            = new EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(AudioProcessingAssignerArgs.MonitorSectionAFLSource.DirectInput);
        private static readonly string[] legends = { "MAFL", "Main AFL" };

        public PathSettings(string uri, AssignerRegularity regularity, int channel, int instance, DeviceStream generatorBackend)
            : base(defaultValue, // Default
                    null, // No change blocking
                   false
                      )
        {
            // The backend is assigned before SetFunctions, so it is already set if an update runs
            // during setup.
            this.backend = generatorBackend;

            SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionAFLSource>(uri, regularity, channel, instance, legends, this, DisplayAs.Dropdown),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.MonitorAFLSource),
                    new NoGenericGrouping(this)
                    );
        } // End constructor

#region Implementation/overrides
        /// <summary>
        /// No value is passed here; RebuildFunction takes no arguments.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.backend.RebuildFunction();
        } // End UpdateHardware
        #endregion
    } // End class
} // End namespace
