/*
 * Tracks two flags: whether this memory is in use, and whether processing is enabled for it. A
 * ReferenceLayout is asked to take part only when the change affects the state where both flags
 * are set. Turning that state on goes through NavigateDomain, which can fail; turning it off goes
 * through RebuildPartition, which is always treated as success. DisposeOutline changes the in-use
 * flag and can first reset generic functions, chosen by their storage kind. ExitDialog changes the
 * processing flag. Each flag is stored only after the manager call succeeds. The explicit
 * PackageSet members map attach and update onto ExitDialog(true) and ExitDialog(false).
 */
using System;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class BookmarkResolver : MemoryFactory, PackageSet
	{
		private readonly ToolboxSerializer deallocatedFunction;
		private readonly ReferenceLayout manager;

		private bool inUse;
		private bool processingEnabled;

		#region constructor

		public BookmarkResolver(AssignerRegularity regularity, int regular, ReferenceLayout referenceLayout, bool createDeallocatedFunction)
			: base(regularity, regular)
		{
			// The deallocated function and the InUseChanged subscription are created together, so
			// HandleInUseChanged never runs without a deallocatedFunction.
			if (createDeallocatedFunction)
			{
				deallocatedFunction = new ToolboxSerializer("DSPDeallocated", regularity, regular, 0, this);
				InUseChanged += HandleInUseChanged;
			}

			manager = referenceLayout;

			processingEnabled = false;
			inUse = false;

			// Fill with current contents
			if (PageSerializer.InteropRegularities.Contains(regularity))
			{
				// Pre-filling from PageSerializer happens only for regularities listed in
				// InteropRegularities; others start with the base contents.
				Singleton<PageSerializer>.Instance.ExtractPartition(regularity, regular, this);
			}
		}

		#region PackageSet implementation
		public override bool InUse => inUse;

        public bool CleanEmulator => processingEnabled;
        #endregion

        public event EventHandler sessionSet;


		#endregion

		#region private methods

		private void RaiseProcessingChanged()
		{
			sessionSet?.Invoke(this, EventArgs.Empty);
		}


		private void HandleInUseChanged(object sender, EventArgs args)
		{
			deallocatedFunction.Navigate();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Each generic function is reset only when the flag for its storage kind is set: snapshot,
		/// showfile, or any other kind.
		/// </summary>
		public bool DisposeOutline(bool setInUse, bool resetSnapshotStorage, bool resetShowfileStorage, bool resetOtherStorage)
		{
			bool success = true;
			foreach (GenericFunction genericFunction in AllGenericFunctions)
			{
				bool toReset;
				if (genericFunction.GenericStorage is SnapshotStorageGenericStorage)
				{
					toReset = resetSnapshotStorage;
				}
				else if (genericFunction.GenericStorage is ShowfileStorageGenericStorage)
				{
					toReset = resetShowfileStorage;
				}
				else
				{
					toReset = resetOtherStorage;
				}

				if (toReset)
				{
					genericFunction.Reset();
				}

				// When resetSnapshotStorage is true, every generic function's storage is saved,
				// whatever its kind and whether or not it was reset.
				if (resetSnapshotStorage)
				{
					ServerEditor.SaveStream(genericFunction.GenericStorage);
				}
			}

			// The manager is involved only when processing is already enabled. Setting in-use then
			// needs NavigateDomain to succeed, while clearing it calls RebuildPartition and keeps
			// success true.
			if (processingEnabled)
			{
				if (setInUse)
				{
					success = manager.NavigateDomain(this);
				}
				else
				{
					manager.RebuildPartition(this);
				}
			}

			// On failure, inUse keeps its old value and no change notification is raised.
			if (success)
			{
				inUse = setInUse;
				OnInUseChanged (false);

				// PageSerializer is re-sorted only when processing is disabled here; with
				// processing enabled, the manager call above has already dealt with the change.
				if (!CleanEmulator)
				{
					NotifyStateChanged();
				}
			}

			return success;
		}

		public bool ExitDialog(bool enableProcessing)
		{
			bool success = true;
			// Requesting the current state is a no-op that returns true and raises nothing.
			if (enableProcessing != processingEnabled)
			{
				// The manager is only involved while in use. If not in use, the flag changes
				// directly and always succeeds.
				if (inUse)
				{
					if (enableProcessing)
					{
						success = manager.NavigateDomain(this);
					}
					else
					{
						manager.RebuildPartition(this);
					}
				}

				if (success)
				{
					processingEnabled = enableProcessing;
					RaiseProcessingChanged();

					// The bookmark sort is only needed when this memory is in use.
					if (InUse) NotifyStateChanged();
				}
			}

			return success;
		}

		private static void NotifyStateChanged()
		{
			Singleton<PageSerializer>.Instance.SortBookmark();
		}
		#endregion

		#region implementation of PackageSet

		/// <summary>
		/// True only when the memory is in use but processing is not enabled.
		/// </summary>
		bool PackageSet.ListNetwork()
		{
			return (!CleanEmulator && InUse);
		}

		/// <summary>
		/// The message is always null, whether or not enabling succeeds.
		/// </summary>
		bool PackageSet.AttachAssembly(out string message)
		{
			message = null;
			return (ExitDialog(true));
		}

		void PackageSet.UpdateReference()
		{
			ExitDialog(false);
		}

		bool PackageSet.HideComponent()
		{
			return (InUse);
		}

		#endregion
    }
}
