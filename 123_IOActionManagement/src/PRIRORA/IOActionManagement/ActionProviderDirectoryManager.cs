/*
 * Holds the single process-wide directory of EventInputAction entries. Registration, lookup,
 * sorted listing and removal come from TreeNodeSettingsDirectoryManager, and CleanNetwork returns
 * the instance, which is built on its first read.
 */
using System;

using PRIRORA.GpiIO;
using PRIRORA.MidiIO;

using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Singleton event action directory.
	/// </summary>
	sealed class ActionProviderDirectoryManager : TreeNodeSettingsDirectoryManager<EventInputAction>
	{
		/// <summary>
		/// Private, so CleanNetwork is the only way to get an instance.
		/// </summary>
		private ActionProviderDirectoryManager()
		{ }

        /// <summary>
        /// In its default mode, Lazy runs this factory at most once, even when threads race on the
        /// first read.
        /// </summary>
        static readonly System.Lazy<ActionProviderDirectoryManager> instance = new System.Lazy<ActionProviderDirectoryManager>
            (() => {
            return new ActionProviderDirectoryManager(); });
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ActionProviderDirectoryManager CleanNetwork => instance.Value;
    }
}
