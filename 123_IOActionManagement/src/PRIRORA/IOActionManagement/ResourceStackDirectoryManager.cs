using System;

using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Singleton action directory.
	/// </summary>
	internal class ResourceStackDirectoryManager : ResourceScopeDirectoryManager<GpiOutputAction>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceStackDirectoryManager"/> class.
		/// </summary>
		private ResourceStackDirectoryManager()
		{ }

        /// <summary>
        /// Lazy instance; the private constructor keeps this singleton the only directory of GPI
        /// output actions.
        /// </summary>
        static readonly System.Lazy<ResourceStackDirectoryManager> instance = new System.Lazy<ResourceStackDirectoryManager>
            (() => {
            return new ResourceStackDirectoryManager(); });
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// Singleton instance.
        /// </value>
        public static ResourceStackDirectoryManager CleanNetwork => instance.Value;
    }
}
