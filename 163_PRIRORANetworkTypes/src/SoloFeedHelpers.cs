/*
 * Extension helpers for solo feeds: one decides whether a feed setting targets a given solo, AFL
 * or PFL bus number, and the other maps a path's solo feed point to before or after the fader.
 */
namespace PRIRORA.NetworkTypes
{
	public static class SoloFeedHelpers
	{
		/// <summary>
		/// Returns true if soloBusToFeed is coded to feed the specified type of solo bus with the given regular number
		/// </summary>
		public static bool FeedsSoloBus(this SoloBusToFeed soloBusToFeed, AssignerRegularity soloBusRegularity, int soloBusRegular)
		{
			bool result = false;
			// None counts as feeding every bus. Otherwise the feed must name bus 1 or 2 of the
			// matching kind, so SoloBus2 with PerSoloBus and regular 2 gives true, and any other
			// regularity gives false.
			if (soloBusToFeed == SoloBusToFeed.None)
				result = true;
			else if (soloBusRegularity == AssignerRegularity.PerSoloBus)
				result = (((soloBusToFeed == SoloBusToFeed.SoloBus1) && (soloBusRegular == 1)) ||
						((soloBusToFeed == SoloBusToFeed.SoloBus2) && (soloBusRegular == 2)));
			else if (soloBusRegularity == AssignerRegularity.PerAflBus)
				result = (((soloBusToFeed == SoloBusToFeed.AflBus1) && (soloBusRegular == 1)) ||
						((soloBusToFeed == SoloBusToFeed.AflBus2) && (soloBusRegular == 2)));
			else if (soloBusRegularity == AssignerRegularity.PerPflBus)
				result = (((soloBusToFeed == SoloBusToFeed.PflBus1) && (soloBusRegular == 1)) ||
						((soloBusToFeed == SoloBusToFeed.PflBus2) && (soloBusRegular == 2)));

			return result;
		}

		public static BusFeedRelativeToFader SoloFeedPointRelativeToFader(this PathMainSoloFeedPoint pathMainSoloFeedPoint)
		{
			BusFeedRelativeToFader result;

			switch (pathMainSoloFeedPoint)
			{
				case PathMainSoloFeedPoint.PreFader:
					result = BusFeedRelativeToFader.BeforeFader;
					break;
				case PathMainSoloFeedPoint.PreToneTbInject:
				case PathMainSoloFeedPoint.PostAll:
					result = BusFeedRelativeToFader.AfterFader;
					break;
				// UseBusDefault and any unlisted value both fall through to Unknown.
				case PathMainSoloFeedPoint.UseBusDefault:
				default:
					result = BusFeedRelativeToFader.Unknown;
					break;
			}

			return result;
		}
	}
}
