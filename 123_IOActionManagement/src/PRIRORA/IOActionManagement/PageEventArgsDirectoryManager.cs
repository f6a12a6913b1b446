/*
 * Holds the single process-wide directory of MidiInputAction entries. Registration, lookup, sorted
 * listing and removal are inherited from TreeNodeSettingsDirectoryManager, and CleanNetwork
 * returns the lazily built instance.
 */
using System;

using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Singleton action directory.
	/// </summary>
	sealed class PageEventArgsDirectoryManager : TreeNodeSettingsDirectoryManager<MidiInputAction>
	{
		private PageEventArgsDirectoryManager()
		{ }

        /// <summary>
        /// The instance is built on the first read of CleanNetwork, and Lazy's default mode allows
        /// only one construction across threads.
        /// </summary>
        static readonly System.Lazy<PageEventArgsDirectoryManager> instance = new System.Lazy<PageEventArgsDirectoryManager>
            (() => {
            return new PageEventArgsDirectoryManager(); });
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static PageEventArgsDirectoryManager CleanNetwork => instance.Value;
    }
}
