/*
 * Extension methods that answer two routing questions about solo feeds. The first is whether a
 * SoloBusToFeed choice reaches a solo bus, identified by its regularity and its regular number.
 * The second is whether a path's solo feed point lies before or after the fader.
 */
namespace PRIRORA.NetworkTypes
{
    public static class SoloFeedHelpers
    {
        public static bool FeedsSoloBus(this SoloBusToFeed soloBusToFeed, AssignerRegularity soloBusRegularity, int soloBusRegular)
        {
            // Starts false, so a regularity other than the three solo-bus kinds, or a regular that
            // does not match, returns false.
            bool result = false;
            if (soloBusToFeed == SoloBusToFeed.SoloBusNone)
            {
                // SoloBusNone counts as feeding every bus, whatever regularity and regular are
                // passed.
                result = true;
            }
            else if (soloBusRegularity == AssignerRegularity.PerSoloBus)
            {
                // Only regulars 1 and 2 can match. E.g. SoloBus2 with PerSoloBus and regular 2 is
                // true, but with regular 1, or with PerAflBus, it is false.
                result = (soloBusToFeed == SoloBusToFeed.SoloBus1 && soloBusRegular == 1) ||
                            (soloBusToFeed == SoloBusToFeed.SoloBus2 && soloBusRegular == 2);
            }
            else if (soloBusRegularity == AssignerRegularity.PerAflBus)
            {
                result = (soloBusToFeed == SoloBusToFeed.AflBus1 && soloBusRegular == 1) ||
                            (soloBusToFeed == SoloBusToFeed.AflBus2 && soloBusRegular == 2);
            }
            else if (soloBusRegularity == AssignerRegularity.PerPflBus)
            {
                result = (soloBusToFeed == SoloBusToFeed.PflBus1 && soloBusRegular == 1) ||
                            (soloBusToFeed == SoloBusToFeed.PflBus2 && soloBusRegular == 2);
            }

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
                // PreToneTbInject is grouped with PostAll, so both report a feed after the fader.
                case PathMainSoloFeedPoint.PostAll:
                case PathMainSoloFeedPoint.PreToneTbInject:
                    result = BusFeedRelativeToFader.AfterFader;
                    break;
                // UseBusDefault and any unlisted value give Unknown rather than either fader
                // position.
                case PathMainSoloFeedPoint.UseBusDefault:
                default:
                    result = BusFeedRelativeToFader.Unknown;
                    break;
            }
            return result;
        }
    }
}
