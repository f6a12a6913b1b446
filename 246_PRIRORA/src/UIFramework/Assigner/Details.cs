/*
 * Abstract bases whose interface members either do nothing or throw NotSupportedException, plus an
 * immutable progress snapshot, so subclasses inherit these defaults.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assigner
{
	abstract class AssignerScopeLoaderBase : ILoadsInAssignerScope
	{
		protected AssignerScopeLoaderBase()
		{
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
		}
	}

	abstract class UnsupportedProgressHandler : IHandlesProgress
	{
		protected UnsupportedProgressHandler()
		{
		}

		public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
		{
			// Every call throws, so only handlers never sent progress should derive from this.
			throw new NotSupportedException();
		}
	}

	struct UpdateProgressState
	{
		/// <summary>
		/// Chaining to this() zero-initializes the auto-property backing fields, which struct
		/// constructors need before assigning them.
		/// </summary>
		public UpdateProgressState(bool updateInProgress, int progressPercentage, string message)
			: this()
		{
			this.UpdateInProgress = updateInProgress;
			this.ProgressPercentage = progressPercentage;
			this.Message = message;
		}

		public bool UpdateInProgress
		{
			get;
			// The private setter fixes each value after construction.
			private set;
		}

		public int ProgressPercentage
		{
			get;
			private set;
		}

		public string Message
		{
			get;
			private set;
		}
	}

	abstract class UnversionedUpdater : Updater
	{
		protected UnversionedUpdater(VersionDataCache versionDataCache)
			: base(versionDataCache)
		{
		}

		public override Type VersionedComponentType
		{
			get
			{
				// Any read throws, since this updater has no versioned component type.
				throw new NotSupportedException();
			}
		}
	}
}
