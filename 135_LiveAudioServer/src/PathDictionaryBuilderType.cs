/*
 * Tells the network layer which adapters to use. On a console, or when pretending to be on one
 * with embedded network hardware, a readiness detector supplies the primary and secondary adapter
 * names, and its ready event is re-raised as SpecificationBecameReady. In every other case the
 * current ConMon manager selections are used and no specification is returned.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.UtilsLib;

    [Export(typeof(IProvidesNicsSpecification)),
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathDictionaryBuilderType : IProvidesNicsSpecification
    {
        [ImportingConstructor]
        private PathDictionaryBuilderType()
        {
            // The detector exists only in console-adapter mode. In the other mode the field stays
            // null, and GetSpecification returns before using it.
            if (UsesConsoleAdapters)
            {
                this.readinessDetector = new ConsoleDanteNicsReadinessDetector();
                this.readinessDetector.AdaptersBecameReady += this.HandleAdaptersBecameReady;
            }
        }

        private static bool UsesConsoleAdapters
        {
            get
            {
                return ProcessUtil.IsOnAConsole || (ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware);
            }
        }

        private static bool UsesConMonSelections
        {
            get
            {
                return !UsesConsoleAdapters;
            }
        }

        bool IProvidesNicsSpecification.UseCurrentConMonManagerSelections
        {
            get
            {
                return PathDictionaryBuilderType.UsesConMonSelections;
            }
        }

        bool IProvidesNicsSpecification.FallBackToConfigFile
        {
            get
            {
                // Falling back to a configuration file is reported only in development mode.
                return ProcessUtil.IsInDevelopmentMode;
            }
        }

        /// <summary>
        /// The result has three outcomes. Ready with null means ConMon selections apply; not ready
        /// with null means the adapter names are still unknown; ready with a specification carries
        /// both names.
        /// </summary>
        NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool ready)
        {
            if (PathDictionaryBuilderType.UsesConMonSelections)
            {
                ready = true;
                return null;
            }
            
            string primaryName;
            string secondaryName;
            if (!this.readinessDetector.GetNetworkAdapterNames(out primaryName, out secondaryName))
            {
                ready = false;
                return null;
            }
            ready = true;
            NicsSpecification specification = new NicsSpecification();
            specification.PrimaryInterfaceName = primaryName;
            specification.SecondaryInterfaceName = secondaryName;
            return specification;
        }

        public event EventHandler SpecificationBecameReady;

        private void OnSpecificationBecameReady()
        {
            // A local copy keeps the null check and the invocation on the same delegate.
            EventHandler handler = this.SpecificationBecameReady;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleAdaptersBecameReady(object sender, EventArgs e)
        {
            this.OnSpecificationBecameReady();
        }

        private readonly ConsoleDanteNicsReadinessDetector readinessDetector;
    }
}
