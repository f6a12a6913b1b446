/*
 * Holds the feed-point setting of an FFT overlay source as an enum function that defaults to
 * PreFilter, and reports each change to the ImageConverter it was built with.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    ///<summary>Encapsulates the properties of an EnumGenericAssignerFunction for a FftShowOverlayFunction setting.</summary>
    internal class DatabaseContext : EnumGenericFunction<FftOverlayPathFeedPoint>
    {
        /// <summary>
        /// Receives ExtractAddin each time UpdateHardware runs; SelectionProvider passes itself
        /// here.
        /// </summary>
        private readonly ImageConverter valuesToken;
        /// <summary>
        /// Switch labels for each feed point, short form first. SelectionProvider.OrderCondition
        /// creates switches only for the feed points listed here.
        /// </summary>
        public static readonly Dictionary<FftOverlayPathFeedPoint, string[]> uriCount = new Dictionary<FftOverlayPathFeedPoint, string[]> {
            { 
                FftOverlayPathFeedPoint.PreEq,
                new[] { "PreE", "Pre EQ" }
            },
            { 
                FftOverlayPathFeedPoint.PostEq,
                new[] { "PosE", "Post EQ" }
            },
            { 
                FftOverlayPathFeedPoint.PreFilter,
                new[] { "PreF", "Pre Filter" }
            },
            { 
                FftOverlayPathFeedPoint.PostFilter,
                new[] { "PosF", "Post Filter" }
            }
        };
        private const FftOverlayPathFeedPoint rootFilter = FftOverlayPathFeedPoint.PreFilter;
        /// <summary>
        /// Initial value handed to the base constructor, which makes PreFilter the default feed
        /// point.
        /// </summary>
        private static readonly EnumValueEventArgs<FftOverlayPathFeedPoint> syncObjectEnabled =
            EnumValueEventArgs<FftOverlayPathFeedPoint>.GetEnumValueEventArgs(FftOverlayPathFeedPoint.PreFilter);
        public DatabaseContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ImageConverter activeNames) : base(syncObjectEnabled, null, false)
        {
            valuesToken = activeNames;
            this.SetFunctions(new EnumGenericAssignerFunction<FftOverlayPathFeedPoint>(nameToken, reasonCount, syncObjectLength, activeKeywords, PRIRORA.DisplayUtils.StandardLegends.InLegends, this), new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)), new LinkToMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// On a feed-point change, SelectionProvider's ExtractAddin re-reads the input route for
        /// the new point.
        /// </summary>
        protected override void UpdateHardware()
        {
            valuesToken.ExtractAddin();
        }
    }
}
