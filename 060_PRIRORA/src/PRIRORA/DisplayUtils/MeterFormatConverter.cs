using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Turns the meter sources of a prepare event into bars: one bar per source when they fit,
    /// otherwise grouped by position into mono, stereo, quad or surround bars.
    /// </summary>
    public static class MeterFormatConverter
    {
        /// <summary>
        /// A class that summarises all the info on an individual meterBar.
        /// </summary>
        public class SingleMeterBarInfo
        {
            #region Fields
            
            /// <summary>
            /// May be set after construction; FormatMono leaves it empty unless the bars are for
            /// the height layer.
            /// </summary>
            private string label;
            /// <summary>
            /// A bar can hold several entries, and one entry can sit in two bars when a source has
            /// an x position of exactly zero.
            /// </summary>
            private readonly List<MeterEntry> meterEntries = new List<MeterEntry>();
            #endregion
            #region Properties

            /// <summary>  
            /// The label that this meterBar has, to be displayed to the user.
            /// </summary>
            public string Label
            {
                get { return label; }
                set { label = value; }
            }

            /// <summary>  
            /// The list of sources for this meterBar.
            /// </summary>
            public List<MeterEntry> MeterEntries
            {
                get { return meterEntries; }
            }

            #endregion
        }

        #region Private methods

        /// <summary>
        /// Groups the sources into bars depending on how many bars the device can display. 
        /// </summary>
        /// <param name="sourceInfoList">list of source info. </param>
        /// <param name="maxBars">max display bars the device has. </param>
        /// <param name="useLargestPossibleFormat">if true, fewer sources than bars are still grouped by the largest fitting format. </param>
        /// <param name="isHeightLayer">if true, the height labels are used and the surround grouping is skipped. </param>
        /// <returns> list of MeterBar info. </returns>
        private static List<SingleMeterBarInfo> FormatSources(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList, int maxBars, bool useLargestPossibleFormat, bool isHeightLayer = false)
        {
            List<SingleMeterBarInfo> returnValue;

            int sourceCount = sourceInfoList.Count;

            // An exact fit always maps one to one, even when useLargestPossibleFormat is set; with
            // fewer sources than bars it does so only when that flag is false.
            if (sourceCount == maxBars ||
                (sourceCount < maxBars && !useLargestPossibleFormat))
            {
                returnValue = FormatOneToOne(sourceInfoList);
            }
            else if (maxBars >= 6 && !isHeightLayer)
            {
                // Surround always yields six bars, so for example eight display bars still show
                // six.
                returnValue = FormatSurround(sourceInfoList);
            }
            else if (maxBars >= 4)
            {
                returnValue = FormatQuad(sourceInfoList, isHeightLayer);
            }
            else if (maxBars >= 2)
            {
                returnValue = FormatStereo(sourceInfoList, isHeightLayer);
            }
            else
            {
                // Reached when maxBars is 1 or less, including zero or negative values, and still
                // returns one bar.
                returnValue = FormatMono(sourceInfoList, isHeightLayer);
            }
            return returnValue;
        }

        /// <summary>   
        /// Returns one MeterBar info for each source provided, labelled with the source's label.
        /// </summary>
        /// <param name="sourceInfoList">list of source information. </param>
        /// <returns> list of MeterBar info. </returns>
        private static List<SingleMeterBarInfo> FormatOneToOne(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList)
        {
            var returnList = new List<SingleMeterBarInfo>();
            foreach (var sourceInfo in sourceInfoList)
            {
                var bar = new SingleMeterBarInfo { Label = sourceInfo.FormattingInfo.Label };
                bar.MeterEntries.Add(sourceInfo.MeterEntry);
                returnList.Add(bar);
            } 
            return returnList;
        }

    /// <summary>   
    /// Returns a single MeterBar info with all sources provided.
    /// </summary>
    /// <param name="sourceInfoList">list of source information. </param>
    /// <param name="isHeightLayer">bool to determine the label, used by <see cref="FormatSources"/></param>
    /// <returns> list of MeterBar info. </returns>
    private static List<SingleMeterBarInfo> FormatMono(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList, bool isHeightLayer = false)
        {
            // Outside the height layer the single bar has no label.
            var bar = new SingleMeterBarInfo { Label = isHeightLayer ? "T" : String.Empty };
            foreach (var sourceInfo in sourceInfoList)
            {
                bar.MeterEntries.Add(sourceInfo.MeterEntry);
            }
            return new List<SingleMeterBarInfo> {bar};
        }

    /// <summary>   
    /// Returns two MeterBar info. The first holds the sources with an x position of zero and less, and the second those with an x position of zero and greater. 
    /// </summary>
    /// <param name="sourceInfoList">list of source information. </param>
    /// <param name="isHeightLayer">Bool to determine the labels. It changes from L and R to Lt and Rt. This is used by <see cref="FormatSources"/></param>
    /// <returns> list of MeterBar info. </returns>
    private static List<SingleMeterBarInfo> FormatStereo(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList, bool isHeightLayer = false)
        {
            var returnList = new List<SingleMeterBarInfo>();

            var leftBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Lt" : "L" };
            returnList.Add(leftBar);

            var rightBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Rt" : "R" };
            returnList.Add(rightBar);

            foreach (var sourceInfo in sourceInfoList)
            {
                // Both tests are inclusive, so a centred source with XPos 0 feeds both the left
                // and the right bar.
                if (sourceInfo.FormattingInfo.XPos <= 0)
                    leftBar.MeterEntries.Add(sourceInfo.MeterEntry);
                if (sourceInfo.FormattingInfo.XPos >= 0)
                    rightBar.MeterEntries.Add(sourceInfo.MeterEntry);
            }
            return returnList;
        }

    /// <summary>   
    /// Returns four MeterBar info: left front, right front, left rear and right rear.    
    /// </summary>
    /// <param name="sourceInfoList">list of source information. </param>
        /// <param name="isHeightLayer">Bool to determine what the label will be. It changes from L R Ls Rs to Ltf Rtf Ltr Rtr. This argument is used by <see cref="FormatSources"/></param>
        /// <returns> list of MeterBar info. </returns>
    private static List<SingleMeterBarInfo> FormatQuad(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList, bool isHeightLayer = false)
        {
            var returnList = new List<SingleMeterBarInfo>();

            var leftFrontBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Ltf" : "L" };
            returnList.Add(leftFrontBar);

            var rightFrontBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Rtf" : "R" };
            returnList.Add(rightFrontBar);

            var leftRearBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Ltr" : "Ls" };
            returnList.Add(leftRearBar);

            var rightRearBar = new SingleMeterBarInfo { Label = isHeightLayer ? "Rtr" : "Rs" };
            returnList.Add(rightRearBar);

            foreach (var sourceInfo in sourceInfoList)
            {
                var info = sourceInfo.FormattingInfo;
                // Only YPos exactly 0 counts as front; any other value, positive or negative, goes
                // to the rear bars.
                var yZero = info.YPos == 0;
                if (info.XPos <= 0)
                    (yZero ? leftFrontBar : leftRearBar).MeterEntries.Add(sourceInfo.MeterEntry);
                if (info.XPos >= 0)
                    (yZero ? rightFrontBar : rightRearBar).MeterEntries.Add(sourceInfo.MeterEntry);
            }

            return returnList;
        }

    /// <summary>   
    /// Returns six MeterBar info: left, right, centre, LFE, left surround and right surround.
    /// </summary>
    /// <param name="sourceInfoList">list of source information. </param>
    /// <returns> list of MeterBar info. </returns>
    private static List<SingleMeterBarInfo> FormatSurround(List<MeterPrepareEventArgs.SourceInfo> sourceInfoList)
        {
            var returnList = new List<SingleMeterBarInfo>();

            var leftBar = new SingleMeterBarInfo { Label = "L" };
            returnList.Add(leftBar);

            var rightBar = new SingleMeterBarInfo { Label = "R" };
            returnList.Add(rightBar);

            var centreBar = new SingleMeterBarInfo { Label = "C" };
            returnList.Add(centreBar);

            var lfeBar = new SingleMeterBarInfo { Label = "LF" };
            returnList.Add(lfeBar);

            var leftSurroundBar = new SingleMeterBarInfo { Label = "Ls" };
            returnList.Add(leftSurroundBar);

            var rightSurroundBar = new SingleMeterBarInfo { Label = "Rs" };
            returnList.Add(rightSurroundBar);

            foreach (var sourceInfo in sourceInfoList)
            {
                var info = sourceInfo.FormattingInfo;
                // Sub components go to the LF bar whatever their position; components of any other
                // type than Sub or Xyz are placed in no bar.
                if (info.ComponentType == FormatComponentType.Sub)
                {
                    lfeBar.MeterEntries.Add(sourceInfo.MeterEntry);
                }
                else if (info.ComponentType == FormatComponentType.Xyz)
                {
                    if (info.YPos == 0)
                    {
                        // On the front row a centred source gets its own bar, unlike the rear row
                        // where XPos 0 feeds both surround bars.
                        if (info.XPos < 0)
                        {
                            leftBar.MeterEntries.Add(sourceInfo.MeterEntry);
                        }
                        else if (info.XPos > 0)
                        {
                            rightBar.MeterEntries.Add(sourceInfo.MeterEntry);
                        }
                        else
                        {
                            centreBar.MeterEntries.Add(sourceInfo.MeterEntry);
                        }
                    }
                    else
                    {
                        if (info.XPos <= 0)
                            leftSurroundBar.MeterEntries.Add(sourceInfo.MeterEntry);
                        if (info.XPos >= 0)
                            rightSurroundBar.MeterEntries.Add(sourceInfo.MeterEntry);
                    }
                }
            }
            return returnList;
        }
        #endregion

        #region Public static methods

        /// <summary>
        /// Groups the sources contained in the prepareEventArgs into the bars the device can display.
        /// Sources with a z position above zero go to the secondary bars when the device has any.
        /// </summary>
        /// <param name="prepareEventArgs"></param>
        /// <param name="maxDisplayBars">The maximum number of bars the device can display.</param>
        /// <param name="maxSecondaryDisplayBars">Set this to 0 if the device cannot display a secondary set of bars.</param>
        /// <param name="displayBars">Out bars to be displayed on the primary bar display. These are in the output order, i.e from left most to right most</param>
        /// <param name="secondaryDisplayBars">Out bars to be on the secondary bar display. These are in the output order, i.e from left most to right most</param>
        /// <param name="useLargestPossibleFormat">If true, will force output to use the formatter corresponding to the highest resolution that is only limited by the cap of maxDisplayBars</param>
        public static void ProcessPrepareData(
            PrepareEventArgs prepareEventArgs, 
            int maxDisplayBars, 
            int maxSecondaryDisplayBars, 
            out List<SingleMeterBarInfo> displayBars,
            out List<SingleMeterBarInfo> secondaryDisplayBars, 
            bool useLargestPossibleFormat = false)
        {
            // Both outputs start null so that any path that does not assign them still reaches the
            // null-coalescing defaults at the end.
            displayBars = null;
            secondaryDisplayBars = null;

            var args = prepareEventArgs as MeterPrepareEventArgs;
            if (args == null)
            {
                // The assert is the only report; execution carries on and the caller receives
                // empty lists rather than an exception.
                PriroraAssert.Assert(false, "MeterFormatConverter.ProcessPrepareData given invalid prepare data of type " + prepareEventArgs.GetType());
            }
            else
            {
                // Uses <= here, while FormatSources treats an exact fit separately, so with the
                // flag false every source gets its own bar on the primary display and nothing
                // reaches the secondary one.
                if (args.SourceInfoList.Count <= maxDisplayBars && !useLargestPossibleFormat)
                {
                    displayBars = FormatOneToOne(args.SourceInfoList.ToList());
                }
                else if (maxSecondaryDisplayBars > 0)
                {
                    var primarySourceInfo = new List<MeterPrepareEventArgs.SourceInfo>();
                    var secondarySourceInfo = new List<MeterPrepareEventArgs.SourceInfo>();

                    foreach (var sourceInfo in args.SourceInfoList)
                    {
                        // Anything above zero in the zPos goes to the secondary bars
                        if (sourceInfo.FormattingInfo.ZPos > 0)
                            secondarySourceInfo.Add(sourceInfo);
                        else
                            primarySourceInfo.Add(sourceInfo);
                    }
                    displayBars = FormatSources(primarySourceInfo, maxDisplayBars, useLargestPossibleFormat);
                    // The secondary set is formatted as a height layer, which changes labels and
                    // rules out the surround grouping.
                    secondaryDisplayBars = FormatSources(secondarySourceInfo, maxSecondaryDisplayBars, useLargestPossibleFormat, true);
                }
                else
                {
                    displayBars = FormatSources(args.SourceInfoList.ToList(), maxDisplayBars, useLargestPossibleFormat);
                }
            }

            // Callers always get non-null lists, empty when there is nothing to show.
            displayBars = displayBars ?? new List<SingleMeterBarInfo>();
            secondaryDisplayBars = secondaryDisplayBars ?? new List<SingleMeterBarInfo>();
        }

        /// <summary>
        /// Single-display form: passing 0 secondary bars keeps height sources in the primary
        /// grouping, and the secondary output is discarded.
        /// </summary>
        public static List<SingleMeterBarInfo> ProcessPrepareData(int maxDisplayBars, PrepareEventArgs prepareEventArgs, bool useLargestPossibleFormat = false)
        {
            List<SingleMeterBarInfo> displayBars;
            List<SingleMeterBarInfo> secondaryDisplayBars;
            ProcessPrepareData(prepareEventArgs, maxDisplayBars, 0,  out displayBars, out secondaryDisplayBars, useLargestPossibleFormat);
            return displayBars;
        }

        #endregion
    }
}
