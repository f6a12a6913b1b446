/*
 * Static registry of BitmapCollection listeners that passes each notification to every listener in
 * the order it was added. A static constructor subscribes to every path's in-use change. Each
 * public method either tests a regularity against one of BitmapCollection's static sets or sends a
 * refresh, a reset or a per-path update to all registered listeners.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.AudioServer.PathLib;

	internal static class ResourceLoader
	{
		private static readonly List<BitmapCollection> lockCache = new List<BitmapCollection>();

		static ResourceLoader()
		{
			PRIRORA.AudioServer.PathLib.Path.AnyPathInUseChanged += new EventHandler<PRIRORA.AudioServer.PathLib.Path.InUseChangedEventArgs>(SaveAssembly);
		}

		/// <summary>
		/// Add a toTrack object to the list.
		/// </summary>
		public static void ReplacePage(BitmapCollection lockCache)
		{
			// There is no duplicate check, so an object added twice is notified twice.
			ResourceLoader.lockCache.Add(lockCache);
		}

		public static bool ShowNetwork(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.OpenAction.Contains(lockCache);
		}

		public static bool AttachWindow(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.OpenAction.Contains(lockCache);
		}

		public static bool CopyBuilder(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.TestEmulator.Contains(lockCache);
		}

		public static bool RegisterTreeNode(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.CleanDrive.Contains(lockCache);
		}

		/// <summary>
		/// ShowNetwork, AttachWindow, ResolveOutline and this method all test the same OpenAction
		/// set.
		/// </summary>
		private static bool OpenCondition(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.OpenAction.Contains(lockCache);
		}

		public static bool ResolveOutline(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			return BitmapCollection.OpenAction.Contains(lockCache);
		}

		/// <summary>
		/// This method and the next two ignore their regularity arguments; each one refreshes every
		/// listener.
		/// </summary>
		public static void BuildMethod(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			ReduceOptions();
		}

		public static void EditTextFile(PRIRORA.NetworkTypes.AssignerRegularity lockCache)
		{
			ReduceOptions();
		}

		public static void DetachDirectory(PRIRORA.NetworkTypes.AssignerRegularity lockCache, PRIRORA.NetworkTypes.AssignerRegularity lastLog)
		{
			ReduceOptions();
		}

		public static void SaveAssembly(object lockCache, PRIRORA.AudioServer.PathLib.Path.InUseChangedEventArgs lastLog)
		{
			// Only a path whose regularity is in the OpenAction set triggers a refresh.
			if (OpenCondition(lastLog.Path.Regularity))
			{
				ReduceOptions();
			}
		}

		public static void CloseAssistant()
		{
			DisconnectPackage();
		}

		public static void CloseAssistant(PRIRORA.AudioServer.PathLib.Path lockCache)
		{
			SelectAddin(lockCache);
		}

		/// <summary>
		/// A listener that calls ReplacePage during this loop changes the list while it is being
		/// enumerated, which makes List throw InvalidOperationException.
		/// </summary>
		private static void ReduceOptions()
		{
			foreach (BitmapCollection e in lockCache)
			{
				e.OpenDatabase();
			}
		}

		private static void DisconnectPackage()
		{
			foreach (BitmapCollection e in lockCache)
			{
				e.SearchPath();
			}
		}

		/// <param name="lockCache">The Path to update.</param>
		private static void SelectAddin(PRIRORA.AudioServer.PathLib.Path lockCache)
		{
			foreach (BitmapCollection e in ResourceLoader.lockCache)
			{
				e.DetachCondition(lockCache);
			}
		}
	}
}
