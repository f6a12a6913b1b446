/*
 * Tracks which XmlFileQueue, if any, currently owns a backfeed bus. PrintDisk changes the owner
 * and asks the previous owner to release via BuildProject. UpdateSelection then publishes the
 * owner's regularity and number through a read-only assigner and passes the ownership state to the
 * SolutionHelper. When the source path reports that it is no longer in use, the current owner is
 * asked to release.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class StoreContext : ProcessingBlock
	{
		readonly SolutionHelper subsectionManager;
		/// <summary>
		/// This is null when nobody owns the bus, and every reader allows for that.
		/// </summary>
		XmlFileQueue currentOwner;

		/// <summary>
		/// If the new owner is the current one, including null replacing null, the method only logs
		/// and does nothing else.
		/// </summary>
		public void PrintDisk(XmlFileQueue backfeedBus)
		{
			// Null owner is valid, we want to reset the owner to nothing
			var newOwner = backfeedBus;

			if (currentOwner == newOwner)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "{0} is already the owner of backfeed bus {1}.", newOwner, this);
				return;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "Setting {0} as owner of backfeed bus {1}.", newOwner?.ToString() ?? "nothing", this);
			var oldOwner = currentOwner;
			// The field is cleared before the old owner's BuildProject runs, so any call back into
			// this block during the release sees no owner.
			currentOwner = null;
			if (oldOwner != null)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "Requesting {0} to release its backfeed ownership.", oldOwner);
				oldOwner.BuildProject(this);
			}

			// The new owner is set only after the old one has been asked to release.
			currentOwner = newOwner;

			UpdateSelection();
		}

		public void ExtractResource()
		{
			// This is false when there is no owner. Otherwise it is the owner's SearchTreeNode
			// result.
			var isOwned = currentOwner?.SearchTreeNode() ?? false;
			subsectionManager?.QuoteMemory(isOwned);
		}

		/// <summary>
		/// This refreshes the SolutionHelper first, then publishes either NotSet or the owner's
		/// Regularity and Regular.
		/// </summary>
		void UpdateSelection()
		{
			ExtractResource();

			var owner = currentOwner;
			var value = owner == null ? RegularityRegularValueEventArgs.NotSet : new RegularityRegularValueEventArgs(owner.Regularity, owner.Regular);
			valueHelper.SendValue(value);
		}

		/// <summary>
		/// This handles InUseChanged from the MemoryFactory. Events are ignored when there is no
		/// owner, and an error is logged for any argument type other than
		/// Path.InUseChangedEventArgs.
		/// </summary>
		void LoadDrive(object sender, EventArgs e)
		{
			var owner = currentOwner;
			if (owner == null) return;
			var pathEventArgs = e as Path.InUseChangedEventArgs;
			if (pathEventArgs == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "ParentPathOnInUseChanged received unsupported EventArgs of type {0}", e.GetType());
				return;
			}
			// Going into use does nothing. Going out of use only asks the owner to release and
			// leaves currentOwner for that release to change.
			if (!pathEventArgs.InUse)
			{
				traceSource.TraceEvent(TraceEventType.Information, 0, "{0} {1} going out of use so requesting {2} to release its backfeed ownership.", Regularity, Regular, owner);
				owner.BuildProject(this);
			}
		}

		/// <summary>
		/// This is static, so every instance writes to the same trace source.
		/// </summary>
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BackfeedBusProcessingBlock", SourceLevels.Warning);
		static readonly string[] NotShownLegend = { "Own", "Backfeed Owner" };
		readonly ReadonlyRegularityRegularAssignerFunction valueHelper;

		public StoreContext(AssignerRegularity regularity, int regular, MemoryFactory leftSection, AutoSection position, LedColourType ledEnabled = LedColourType.Yellow)
			: base(regularity, regular, position, ledEnabled, false)
		{
			// The deployment returned must be a SolutionHelper. The assert checks this, and
			// ExtractResource still guards against null.
			subsectionManager = leftSection.BatchBuildDeployment() as SolutionHelper;
			PriroraAssert.Assert(subsectionManager != null);

			// The published value starts as NotSet with the LED off, which matches having no
			// owner.
			StoreAssignerFunction(valueHelper = new ReadonlyRegularityRegularAssignerFunction("BackfeedOwner", regularity, regular, 0, RegularityRegularValueEventArgs.NotSet, LedColourType.Off, NotShownLegend));

			// The handler is subscribed last, after valueHelper exists, and is never unsubscribed
			// here.
			leftSection.InUseChanged += LoadDrive;
		}
	}
}
