/*
 * Exposes a regularity-and-regular value as an assignable control labelled as the backfeed bus; it
 * defaults to not set, is limited to the given set of pairs, is stored in snapshots and is never
 * grouped, and each hardware update passes the change on to the supplied BookmarkContext.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ConditionSettings : RegularityRegularGenericFunction
	{
		private static readonly RegularityRegularValueEventArgs logEnabled = UpdateNode;

		private static readonly string[] nextUri = new[] { "BFd", "Backfeed Bus" };

		private readonly BookmarkContext wrapperEnabled;

		public ConditionSettings(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, HashSet<AssignerRegularity> activeNames, BookmarkContext colorEnabled)
			: base(logEnabled, activeNames)
		{
			wrapperEnabled = colorEnabled;

			SetFunctions
			(
				new RegularityRegularGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsRegularityAndRegular),
				new SnapshotStorageGenericStorage(this, colorEnabled.AutoSection),
				new NoGenericGrouping(this)
			);
		}

		public static RegularityRegularValueEventArgs UpdateNode { get { return RegularityRegularValueEventArgs.NotSet; } }

		protected override void UpdateHardware()
		{
			// Passes true only when the change does not come from storage loading, such as a
			// snapshot recall.
			wrapperEnabled.ExtractPackage(!GenericStorage.Loading);
		}
	}
}
