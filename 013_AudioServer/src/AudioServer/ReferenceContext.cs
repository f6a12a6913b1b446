/*
 * Processing block that records which BookmarkContext currently owns it and shows that owner
 * through a read-only assigner function. AddPlugin hands ownership over by asking the previous
 * owner to let go, and SplitBitmap then refreshes the options provider through CloseTextFile and
 * publishes the new owner's regularity and regular. When the parent path goes out of use, the
 * current owner is asked to release as well.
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
	internal class ReferenceContext : ProcessingBlock
	{
		private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("BackfeedBusProcessingBlock", System.Diagnostics.SourceLevels.Warning);

		private static readonly string[] filterSet = new[] { "Own", "Backfeed Owner" };

		private readonly OptionsProvider colorHeader;

		private BookmarkContext previousSyncObject;

		private readonly ReadonlyRegularityRegularAssignerFunction colorList;

		public ReferenceContext(AssignerRegularity nameToken, int reasonCount, BuilderInvoker syncObjectLength, AutoSection activeKeywords, LedColourType activeNames = LedColourType.Orange)
			: base(nameToken, reasonCount, activeKeywords, activeNames, false, false)
		{
			// The builder invoker must yield an OptionsProvider; any other result fails the
			// assert.
			colorHeader = syncObjectLength.QuoteNetwork() as OptionsProvider;
			PriroraAssert.Assert(colorHeader != null);

			StoreAssignerFunction(colorList = new ReadonlyRegularityRegularAssignerFunction("BackfeedOwner", nameToken, reasonCount, 0, RegularityRegularValueEventArgs.NotSet, LedColourType.NotSet, filterSet));
			syncObjectLength.InUseChanged += ClearPackage;
		}

		private void ClearPackage(object nameToken, System.EventArgs reasonCount)
		{
			// This acts only on an in-use change to false and only while there is an owner; the
			// owner field itself is not cleared here.
			BookmarkContext d = previousSyncObject;
			if (d != null)
			{
				Path.InUseChangedEventArgs e = reasonCount as Path.InUseChangedEventArgs;

				if (e == null)
				{
					sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ParentPathOnInUseChanged received unsupported EventArgs of type {0}", reasonCount.GetType());
					return;
				}

				if (!e.InUse)
				{
					sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} {1} going out of use so requesting {2} to release its backfeed ownership.", base.Regularity, base.Regular, d);
					d.ExtractStore(this);
				}
			}
		}

		public void CloseTextFile()
		{
			// With no owner, the provider is told false.
			var d = previousSyncObject?.FreeDeployment() ?? false;
			colorHeader?.AllocateOptions(d);
		}

		public void AddPlugin(BookmarkContext nameToken)
		{
			// Also returns early for null when there is already no owner.
			if (nameToken == previousSyncObject)
			{
				sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} is already the owner of backfeed bus {1}.", nameToken, this);
				return;
			}

			sessionPosition.TraceEvent(TraceEventType.Information, 0, "Setting {0} as owner of backfeed bus {1}.", nameToken?.ToString() ?? "nothing", this);

			var d = previousSyncObject;
			// Cleared before the old owner is asked to release, so code run by ExtractStore sees
			// no current owner.
			previousSyncObject = null;

			if (d != null)
			{
				sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requesting {0} to release its backfeed ownership.", d);
				d.ExtractStore(this);
			}

			previousSyncObject = nameToken;
			SplitBitmap();
		}

		private void SplitBitmap()
		{
			CloseTextFile();
			var d = previousSyncObject;
			// Publishes NotSet when ownership was cleared by passing null.
			RegularityRegularValueEventArgs e = d != null ? new RegularityRegularValueEventArgs(d.Regularity, d.Regular) : RegularityRegularValueEventArgs.NotSet;
			colorList.SendValue(e);
		}
	}
}
