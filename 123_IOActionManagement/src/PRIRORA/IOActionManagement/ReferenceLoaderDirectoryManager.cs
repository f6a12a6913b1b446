using System;

using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// A singleton, standardized, shared place for holding MIDI <see cref="MidiOutputAction"/> available for instantiation by user.
	/// </summary>
	internal class ReferenceLoaderDirectoryManager : ResourceScopeDirectoryManager<MidiOutputAction>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceLoaderDirectoryManager"/> class.
		/// </summary>
		private ReferenceLoaderDirectoryManager()
		{ }

        /// <summary>
        /// Built on first use of CleanNetwork; the private constructor keeps this the only
        /// instance.
        /// </summary>
        static readonly System.Lazy<ReferenceLoaderDirectoryManager> instance = new System.Lazy<ReferenceLoaderDirectoryManager>
            (() => {
            return new ReferenceLoaderDirectoryManager(); });
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// Singleton instance.
        /// </value>
        public static ReferenceLoaderDirectoryManager CleanNetwork => instance.Value;
    }
}
