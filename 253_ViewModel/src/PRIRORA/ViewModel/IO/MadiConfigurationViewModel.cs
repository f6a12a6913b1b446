/*
 * Supplies the single shared view model for MADI bulk I/O configuration. On construction it
 * registers every buffer card as a child, and for each network model it reports which cards and
 * grouped cards are available. Card availability is a leading slice of MadiBufferCardViewModel.All
 * chosen by model; models without an entry log a warning and yield an empty sequence.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.IO
{
    public sealed class MadiConfigurationViewModel : BulkIoConfigurationViewModel
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("MadiConfigurationViewModel");

        public static MadiConfigurationViewModel Instance { get; } =
            new MadiConfigurationViewModel();

        /// <summary>
        /// Private, so Instance is the only object of this type.
        /// </summary>
        private MadiConfigurationViewModel() : base(true)
        {
            AddChildren(MadiBufferCardViewModel.All.Cast<UIFramework.ViewModel>());
            FinishInit();
        }

        public override string Classification => "MADI";

        protected override IEnumerable<MadiPortRangeViewModel> GetAvailableCards(
            NetworkTypes.Model model)
        {
            // Each supported model gets the first N cards in All order: for example, K300 takes 3
            // and gets the first three cards, while d21o0 gets every card.
            switch (model)
            {
                case NetworkTypes.Model.O16_O32:
                    return MadiBufferCardViewModel.All.Take(1);
                case NetworkTypes.Model.O48o2:
                case NetworkTypes.Model.o8:
                case NetworkTypes.Model.Oo96:
                    return MadiBufferCardViewModel.All.Take(2);
                case NetworkTypes.Model.O16o2:
                case NetworkTypes.Model.K300:
                    return MadiBufferCardViewModel.All.Take(3);
                case NetworkTypes.Model.d21o0:
                    return MadiBufferCardViewModel.All;
                default:
                    s_trace.TraceEvent(TraceEventType.Warning, 0,
                                       "Unsupported model \"{0}\"", model);
                    return Enumerable.Empty<MadiPortRangeViewModel>();
            }
        }

        protected override IEnumerable<GroupedMadiBufferCardViewModel>
            GetAvailableGroupedCards(NetworkTypes.Model model)
        {
            // Only d21o0 has grouped cards; every other model logs a warning and gets none, even a
            // model that has plain cards above.
            if (model == NetworkTypes.Model.d21o0)
                return MadiBufferCardViewModel.AllGrouped;

            s_trace.TraceEvent(TraceEventType.Warning, 0,
                               "Unsupported model \"{0}\"", model);
            return Enumerable.Empty<GroupedMadiBufferCardViewModel>();
        }
    }
}
