/*
 * Extension methods on snapshot storage that either purge matching mementos from the cue manager
 * or pass the storage's automated entity to the pending data manager. The GenericStorage overloads
 * act only when the object is a SnapshotStorageGenericStorage and otherwise do nothing.
 */
using System.Runtime.CompilerServices;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace AudioServer
{
	internal static class ServerInfo
	{
		/// <summary>
		/// One instance is shared by every memento that ReplacePage builds; the parameters reuse
		/// this name, so it is qualified with ServerInfo.
		/// </summary>
		private static readonly ValueEventArgs lockCache = new ValueEventArgs();

		public static void ReplacePage(this SnapshotStorageGenericStorage lockCache)
		{
			Singleton<CueManager>.Instance.RemoveAllMementosWhichMatchThisMementosIdentity(new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento(lockCache, ServerInfo.lockCache));
		}

		public static void ReplacePage(this GenericStorage lockCache)
		{
			SnapshotStorageGenericStorage snapshotStorageGenericStorage = lockCache as SnapshotStorageGenericStorage;
			if (snapshotStorageGenericStorage != null)
			{
				snapshotStorageGenericStorage.ReplacePage();
			}
		}

		public static void ShowNetwork(this SnapshotStorageGenericStorage lockCache)
		{
			AutomatedEntity automatedEntity = lockCache.GetAutomatedEntity() as AutomatedEntity;
			// If the entity is not an AutomatedEntity, both steps are skipped.
			if (automatedEntity != null)
			{
				AutomationSystem.TheAutomationSystem.PendingDataManager.InsertEmulator(automatedEntity);
				automatedEntity.DiscardMixPassAutomationData();
			}
		}

		public static void ShowNetwork(this GenericStorage lockCache)
		{
			SnapshotStorageGenericStorage snapshotStorageGenericStorage = lockCache as SnapshotStorageGenericStorage;
			if (snapshotStorageGenericStorage != null)
			{
				snapshotStorageGenericStorage.ShowNetwork();
			}
		}
	}
}
