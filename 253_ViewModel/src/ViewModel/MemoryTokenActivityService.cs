namespace ViewModel
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ViewModel.Versioning;

    /// <summary>
    /// Assigner control that passes received version lists on to the version data cache.
    /// </summary>
    internal class MemoryTokenActivityService : AssignerControl
    {
        /// <summary>
        /// Version data owner cache.
        /// </summary>
        private readonly ConsoleVersionDataCache versionDataCache;

        /// <summary>
        /// The component targeted.
        /// </summary>
        private readonly VersionedComponent component;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryTokenActivityService"/> class.
        /// </summary>
        /// <param name="component">Component that receives the list of versions.</param>
        /// <param name="label">Label displayed next to the control.</param>
        /// <param name="cache">Component list of version collections data owner/cache.</param>
        /// <param name="dspIndex">DSP index (optional, zero indicates local DSP, non-zero indicates DSP number).</param>
        public MemoryTokenActivityService(VersionedComponent component, string label, ConsoleVersionDataCache cache, int dspIndex = 0)
            : base(label, AssignerRegularity.VersionData, 0, dspIndex)
        {
            // Both the component and the cache are readonly, so one instance serves one component
            // of one cache for its whole life.
            this.component = component;
            this.versionDataCache = cache;
        }

        /// <summary>
        /// Invoked when a version list has been received.
        /// </summary>
        /// <param name="e">Event args.</param>
        public override void Display(ValueEventArgs e)
        {
            // Any other kind of event args is ignored, so only version lists reach the cache.
            var args = e as VersionListValueEventArgs;
            if (args != null)
            {
                // The component is fixed at construction, so every list received by this control
                // goes to the same cache entry.
                this.versionDataCache.ProcessReceivedVersions(this.component, args.Versions);
            }
        }

        /// <summary>
        /// Invoked prior to setting a command.
        /// </summary>
        /// <param name="e">Prepare event args.</param>
        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
