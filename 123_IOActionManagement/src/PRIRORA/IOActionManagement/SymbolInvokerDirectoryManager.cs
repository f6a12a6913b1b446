/*
 * Holds the single process-wide directory of GpiInputAction entries. The private constructor and
 * the Lazy field make CleanNetwork the sole, lazily created instance.
 */
using System;

using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Singleton action directory.
	/// </summary>
	internal sealed class SymbolInvokerDirectoryManager : TreeNodeSettingsDirectoryManager<GpiInputAction>
	{
		private SymbolInvokerDirectoryManager()
		{ }

		static readonly System.Lazy<SymbolInvokerDirectoryManager> instance = new System.Lazy<SymbolInvokerDirectoryManager>
		    (() => {
		    return new SymbolInvokerDirectoryManager(); });
		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static SymbolInvokerDirectoryManager CleanNetwork => instance.Value;
	}
}
