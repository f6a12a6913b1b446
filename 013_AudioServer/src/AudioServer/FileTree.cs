/*
 * Holds the chosen overlay feed point as an enum value that defaults to PreF. It is shown to
 * assigners as a switch control, stored with the showfile and linked across master and slave
 * groups. The static legend table gives the text for each feed point switch. Hardware updates are
 * handed back to the owning layout.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class FileTree : EnumGenericFunction<FftOverlayPathFeedPoint>
    {
        private readonly EditorLayout owner;
        private const FftOverlayPathFeedPoint DefaultFeedPoint = FftOverlayPathFeedPoint.PreF;

        public FileTree(string name, AssignerRegularity regularity, int regular, int subIndex, EditorLayout owner)
            : base(DefaultValue)
        {
            this.owner = owner;
            SetFunctions(
                new EnumGenericAssignerFunction<FftOverlayPathFeedPoint>(name, regularity, regular, subIndex, StandardLegends.InLegends, this,
                    DisplayAs.SwitchControl),
                new ShowfileStorageGenericStorage(this),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly EnumValueEventArgs<FftOverlayPathFeedPoint> DefaultValue = new EnumValueEventArgs<FftOverlayPathFeedPoint>(FftOverlayPathFeedPoint.PreF);

        /// <summary>
        /// Maps each feed point to a short and a long legend. CreateFeedPointSwitches builds no
        /// switch for a feed point that is missing from this table.
        /// </summary>
        public static readonly Dictionary<FftOverlayPathFeedPoint, string[]> urlPosition = new Dictionary<FftOverlayPathFeedPoint, string[]>()
                                               {
                                                   {FftOverlayPathFeedPoint.PreE, new string[]{"PreE", "Pre EQ"}},
                                                   {FftOverlayPathFeedPoint.PosE, new string[]{"PosE", "Post EQ"}},
                                                   {FftOverlayPathFeedPoint.PreF, new string[]{"PreF", "Pre Filter"}},
                                                   {FftOverlayPathFeedPoint.PosF, new string[]{"PosF", "Post Filter"}}
                                               };

        protected override void UpdateHardware()
        {
            // The owner is a MenuItemConverter, which recomputes its input routes from the newly
            // chosen feed point.
            owner.UncheckAction();
        }
    }
}
