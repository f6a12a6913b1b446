/*
 * Builds a fixed, static set of MADI expansion card view models, one for each number in the
 * PerMadiCard regular range, once in the static constructor, and also exposes them as two groups
 * of two cards. Each card gets four redundant port pairs and a default name of "MADI" followed by
 * the host name of its group-card number. For several MADI-only hardware models the display name
 * becomes just "MADI"; other models use the base class's naming.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.Madi;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.SystemCapabilities;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// Corresponds to each of the 4 MADI expansion card cages in MADI Extreme
    /// </summary>
    public sealed class MadiBufferCardViewModel : MadiPortRangeViewModel
    {
        #region Constants

        private const string ProtocolName = "MADI";
        private const int MadiCardsPerGroup = 2;

        #endregion

        #region Constructor

        static MadiBufferCardViewModel()
        {
            int lower = AssignerRegularityHelper.Min(AssignerRegularity.PerMadiCard);
            int higher = AssignerRegularityHelper.Max(AssignerRegularity.PerMadiCard);

            // The range is inclusive, so the count is higher - lower + 1; for example, bounds 1
            // and 4 give cards 1, 2, 3 and 4.
            All = Enumerable.Range(lower, higher - lower + 1).Select(number =>
            {
                {
                    // Closure variables.
                    var cardNumber = number;

                    // The default name is produced by the builder when it is called, not stored at
                    // construction.
                    return new MadiBufferCardViewModel((short)cardNumber, () => BuildDefaultName(cardNumber));
                }
            }).ToArray();

            // Group 1 holds the first two cards of All and group 2 the next two; any cards after
            // the fourth belong to no group.
            AllGrouped = new[]
            {
                new GroupedMadiBufferCardViewModel(1, All.Take(MadiCardsPerGroup)),
                new GroupedMadiBufferCardViewModel(2, All.Skip(MadiCardsPerGroup).Take(MadiCardsPerGroup)),
            };
        }

        private MadiBufferCardViewModel(short number, Func<string> defaultNameBuilder = null)
            : base(number, AssignerRegularity.PerMadiCard, defaultNameBuilder)
        {
            // Every card is built with four redundant port pairs.
            BuildRedundantPortPairs(4);
        }

        private static string BuildDefaultName(int cardNumber)
        {
            // The card number must lie within the PerMadiCard regular range for the group mapping
            // below.
            PriroraAssert.Assert(AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerMadiCard, cardNumber));

            var name = new StringBuilder(ProtocolName);
            name.Append(" ");
            // The PerMadiCard number is first converted to its group-card number, and that number
            // selects the host name.
            name.Append(GroupedMadiBufferCardHelper.GetHostName(GroupedMadiBufferCardHelper.PerMadiCardToGroupCardNumber(cardNumber)));

            return name.ToString();
        }

        #endregion
        #region Properties

        public static MadiBufferCardViewModel[] All
        {
            get;
            private set;
        }

        public static GroupedMadiBufferCardViewModel[] AllGrouped
        {
            get;
            private set;
        }

        public override string Classification
        {
            get
            {
                return ProtocolName;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// For the listed MADI-only models the label is ignored and the name is just "MADI"; every
        /// other model falls back to the base class's naming from the label.
        /// </summary>
        protected override string BuildDisplayName(string label)
        {
            switch (ModelViewModel.Instance.Current)
            {
                case Model.Stagebox_MADI_Receiver:
                case Model.Stagebox_MADI_Transmitter:
                case Model.MADI_Bridge:
                case Model.MADI_Bridge_Redundant:
                case Model.MADI_Stagebox:
                case Model.MADI_Stagebox_Redundant:
                case Model.MADI_Router:
                case Model.MADI_Router_Redundant:
                case Model.MADI_Interface:
                    return Classification;

                default:
                    return base.BuildDisplayName(label);
            }
        }
        #endregion
    }
}
