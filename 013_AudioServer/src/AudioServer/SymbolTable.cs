using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
	/// <summary>
	/// Passes PathLive change notifications on to all PathLive instances.
	/// </summary>
	internal static class SymbolTable
	{
		/// <summary>
		/// All PathLive instances.
		/// </summary>
		private static readonly List<FunctionResolver> instances;

		static SymbolTable()
		{
			instances = new List<FunctionResolver>();
			// The handler is hooked once, on first use of this class. It is never unhooked, and
			// the instances list only ever grows.
			Path.AnyPathInUseChanged += ProcessDrive;
		}

		/// <summary>
		/// Registers a PathLive instance for notifications.
		/// </summary>
		public static void SaveStream(FunctionResolver instance) => instances.Add(instance);

		/// <summary>
		/// True when `assigner` can be called upon to receive any signal at any time.
		/// </summary>
		public static bool ChangeMemory(AssignerRegularity assigner) => FunctionResolver.CopyConfig.Contains(assigner);

		public static bool RebuildPath(AssignerRegularity assigner) => FunctionResolver.CopyConfig.Contains(assigner);

		/// <summary>
		/// Whether to offer the user the ability to set the destination
		/// </summary>
		public static bool DisconnectBitmap(AssignerRegularity assigner) => FunctionResolver.ListMemory.Contains(assigner);

		/// <summary>
		/// Whether an assigner supports a visual representation of its source/destination connections
		/// </summary>
		public static bool DisposeFunction(AssignerRegularity assigner) => FunctionResolver.CloneForm.Contains(assigner);

		/// <summary>
		/// True when the assigner takes part in PathLive.
		/// </summary>
		private static bool IsPathLiveAssigner(AssignerRegularity assigner) => FunctionResolver.CopyConfig.Contains(assigner);

		/// <summary>
		/// True when any function of the assigner is in the pathlive status hold.
		/// </summary>
		public static bool ChangeCommand(AssignerRegularity assigner) => FunctionResolver.CopyConfig.Contains(assigner);

		/// <summary>
		/// Called when an assigner comes online.
		/// </summary>
		public static void UncheckAssembly(AssignerRegularity assigner) => RefreshAll();

		/// <summary>
		/// Called when an assigner goes offline.
		/// </summary>
		public static void IncreaseSolution(AssignerRegularity assigner) => RefreshAll();

		/// <summary>
		/// Called when an assigner-to-assigner connection status changes on the specified assigner
		/// </summary>
		public static void ConnectPane(AssignerRegularity assigner, AssignerRegularity other) => RefreshAll();

		/// <summary>
		/// Fired when a Path changes its in-use state.
		/// </summary>
		public static void ProcessDrive(object sender, Path.InUseChangedEventArgs e)
		{
			// In-use changes on paths outside the attachable regularities are ignored.
			if (IsPathLiveAssigner(e.Path.Regularity))
				RefreshAll();
		}

		/// <summary>
		/// Mark all PathLive routing as needing refresh due to a change.
		/// </summary>
		public static void ReduceAction()
		{
			RecheckAll();
		}

		/// <summary>
		/// Mark a specific path as needing refresh due to a change.
		/// </summary>
		public static void ReduceAction(Path path)
		{
			RecheckPath(path);
		}

		#region Private methods

		/// <summary>
		/// RefreshAll only asks each instance to recompute its state. It does not rebuild the
		/// routing tag paths.
		/// </summary>
		private static void RefreshAll()
		{
			foreach (FunctionResolver pathLive in instances)
				pathLive.CleanDisk();
		}

		/// <summary>
		/// RecheckAll makes every instance re-examine all the routing tag source paths on its next
		/// pass.
		/// </summary>
		private static void RecheckAll()
		{
			foreach (FunctionResolver pathLive in instances)
				pathLive.HideResource();
		}

		private static void RecheckPath(Path path)
		{
			foreach (FunctionResolver pathLive in instances)
				pathLive.ReduceDatabase(path);
		}
		#endregion
	}
}
