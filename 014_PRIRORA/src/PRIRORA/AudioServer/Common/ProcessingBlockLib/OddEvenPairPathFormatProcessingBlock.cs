using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// A processing block which:
	/// <list type="number">
	/// <item>Has no backing parameter storage</item>
	/// <item>Assigns the format of an odd/even pair of paths.</item>
	/// </list>
	/// </summary>
	public abstract class OddEvenPairPathFormatProcessingBlock: ProcessingBlock, IAppliesPathFormat
	{

		protected OddEvenPairPathFormatProcessingBlock(AssignerRegularity regularity, int regular):
			base(regularity, regular, NetworkTypes.AutoSection.NotSet, LedColourType.NotSet)
		{
			// The format manager exists only after the regularity is created. Until then,
			// ApplyLatestFormat traces an error and does nothing.
			PathBuilder.Instance.CallWhenRegularityCreated(regularity, OnRegularityCreated);
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("OddEvenPairPathFormatProcessingBlock", SourceLevels.Information);

		/// <summary>
		/// One manager per regularity, shared by every block of that regularity. The lock guards it
		/// because creation callbacks can come from more than one block.
		/// </summary>
		private static readonly Dictionary<AssignerRegularity, OddEvenPairPathFormatManager> formatManagers =
			new Dictionary<AssignerRegularity, OddEvenPairPathFormatManager>();
		private void OnRegularityCreated(AssignerRegularity regularity)
		{
			lock (formatManagers)
			{
				formatManagers.TryGetValue(regularity, out formatManager);

				// The lookup and the add share one lock, so if two blocks race here the second finds
				// the manager that the first added.
				if (formatManager == null)
				{
					formatManager = new OddEvenPairPathFormatManager(regularity, PathBuilder.Instance.PathStore);
					formatManagers.Add(regularity, formatManager);
				}
			}
		}

		public abstract Format GetRequiredFormat();

		public void ApplyLatestFormat(FormatChangeType formatChangeOrigin)
		{
			if (formatManager == null)
			{
				trace.TraceEvent(TraceEventType.Error, string.Format("ApplyLatestFormat: No FormatManager registered for {0}, {1}.", Regularity, Regular));
			}
			else
			{
				// The format is applied through the shared manager by Regular, so that the manager
				// sets both paths of the odd/even pair together.
				formatManager.SetFormat(Regular, GetRequiredFormat(), formatChangeOrigin);
			}
		}


		private OddEvenPairPathFormatManager formatManager;
	}
}
