using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A path's bus feed point with the feed points its function offers: the list (from a BusFeedPrepareEventArgs), the
    /// feed point shown and its text, and a chosen feed point sent back. Written from its callers, 027's details window
    /// (built as "FeedPoints") and bus sends (their feed point menu), and 211's invisible feed point list.
    /// </summary>
    public class RouteFeedListViewModel : AssignerControlViewModel
    {
        private List<BusFeedPoint> routeFeedListDisplayList = new List<BusFeedPoint>();
        private BusFeedPoint routeFeedPoint = BusFeedPoint.NoFeedPoint;
        private string routeFeedPointText = string.Empty;

        public List<BusFeedPoint> RouteFeedListDisplayList
        {
            get { return routeFeedListDisplayList; }
            set
            {
                routeFeedListDisplayList = value ?? new List<BusFeedPoint>();
                OnPropertyChanged(nameof(RouteFeedListDisplayList));
            }
        }

        public BusFeedPoint RouteFeedPoint
        {
            get { return routeFeedPoint; }
            set
            {
                if (routeFeedPoint == value)
                    return;
                routeFeedPoint = value;
                OnPropertyChanged(nameof(RouteFeedPoint));
            }
        }

        public string RouteFeedPointText
        {
            get { return routeFeedPointText; }
            set
            {
                if (routeFeedPointText == value)
                    return;
                routeFeedPointText = value;
                OnPropertyChanged(nameof(RouteFeedPointText));
            }
        }

        /// <summary>
        /// Sends the chosen feed point (a BusFeedPoint) when the function offers it.
        /// </summary>
        public void Send(object feedPoint)
        {
            var control = EventAssignerControl;
            if (control == null || !(feedPoint is BusFeedPoint busFeedPoint) || !RouteFeedListDisplayList.Contains(busFeedPoint))
                return;
            control.Send(new BusFeedValueEventArgs(busFeedPoint));
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            if (prepareEventArgs is BusFeedPrepareEventArgs busFeedPrepare)
                RouteFeedListDisplayList = busFeedPrepare.AvailableFeedPoints == null ? new List<BusFeedPoint>() : busFeedPrepare.AvailableFeedPoints.ToList();
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is BusFeedValueEventArgs busFeed)
            {
                RouteFeedPoint = busFeed.BusFeedValue;
                RouteFeedPointText = busFeed.BusFeedValue.ToDescription();
            }
        }
    }
}
