/*
 * Builds the data for a Lissajous graph prepare payload: two axis labels from the parent block's
 * format, and a first meter entry plus a point count from a child block's graph list. Only a
 * master-regularity instance asks the parent BitmapManager to call CopyBuilder once format info is
 * ready, and CopyBuilder resolves once and then again on every format change. ResolveSymbol writes
 * the four values under a lock and requests a new prepare, and CollatePrepareData copies them
 * under the same lock into a LissajousGraphPrepareEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileSet : DisableableAssignerFunction
    {
        // Fields
        private readonly BitmapManager parentNamesAndcurrentKeywords;
        /// <summary>
        /// Grouping-aware function whose slave blocks are searched for the single BitmapManager
        /// that supplies graph data.
        /// </summary>
        private readonly ProcessingBlockGroupingAwareFunction categoryDisposedAndcurrentKeywords;
        private string rootCategoryAndcurrentKeywords = string.Empty;
        private string parentDataAndcurrentKeywords = string.Empty;
        private MeterEntry currentAddressAndcurrentKeywords;
        /// <summary>
        /// Number of graph points; 0 means no graph data, and ResolveSymbol resets it to 0 before
        /// each lookup.
        /// </summary>
        private int nextNameAndcurrentKeywords;

        /// <summary>
        /// Index into the child's MeterGraphIDList, fixed at construction and 0 unless the caller
        /// passes another.
        /// </summary>
        private readonly int nameEnabledAndcurrentKeywords;

        /// <summary>
        /// Guards the two labels, the meter entry and the point count so a collation never sees a
        /// half-updated set.
        /// </summary>
        private readonly object sessionMapAndcurrentKeywords = new object();
        // Constructors
        public XmlFileSet(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, BitmapManager nodeLength, ProcessingBlockGroupingAwareFunction nextReason, int parentQuery = 0, DisplayAs previousOutput = DisplayAs.Scope) : base(queryHeader, currentKeywords, firstUserData, timerMap, previousOutput, null, InputValidity.ReadOnly, OutputValidity.ReadOnly, DisplayUnits.Created, LedColourType.Off)
        {
            parentNamesAndcurrentKeywords = nodeLength;
            categoryDisposedAndcurrentKeywords = nextReason;
            nameEnabledAndcurrentKeywords = parentQuery;
            // Only master instances register CopyBuilder, so for others the labels stay empty and
            // the point count stays 0.
            if (currentKeywords.IsMasterRegularity())
            {
                parentNamesAndcurrentKeywords.CallWhenFormatInfoReady(CopyBuilder);
            }

            SetInputValidity(InputValidity.Writeable, true);
        }



        // Methods

        private void CopyBuilder()
        {

            // This is called when we know whether the parent block supports format info or not.
            Debug.Assert(parentNamesAndcurrentKeywords.FormatInfo != null, "This function will always have a parent with a FormatInfo");
            // Resolves once right away so the values exist before any change event arrives; the
            // literal 0 converts implicitly to FormatChangeType, whose value ResolveSymbol never
            // reads.
            ResolveSymbol(0);
            // Debug.Assert is compiled out of release builds, so this check is what prevents
            // subscribing on a null FormatInfo.
            if (parentNamesAndcurrentKeywords.FormatInfo != null)
            {
                parentNamesAndcurrentKeywords.FormatInfo.FormatChangedEvent += ResolveSymbol;
            }
        }

        private void ResolveSymbol(FormatChangeType queryHeader)
        {
            lock (sessionMapAndcurrentKeywords)
            {
                // Default to no names.
                rootCategoryAndcurrentKeywords = string.Empty;
                parentDataAndcurrentKeywords = string.Empty;

                // ...and default to no graph data
                nextNameAndcurrentKeywords = 0;

                // Exactly one BitmapManager among the slave blocks is required; with none or
                // several, the values stay at their reset defaults and no error is traced.
                var valueIconSizeFuncCategory = categoryDisposedAndcurrentKeywords.GetSlaveBlocks().OfType<BitmapManager>().ToList();
                if (valueIconSizeFuncCategory.Count == 1)
                {
                    // Now ask the child block what names are available, and what data is available
                    var phaseScopeProcess = valueIconSizeFuncCategory[0].ExitProcess;
                    if (phaseScopeProcess != null)
                    {
                        //  Name query subject.
                        //
                        //  Only acquire the 2 names available if the parent
                        //  is able to supply this information.
                        List<FormatComponent> formatComponents = null;
                        if (parentNamesAndcurrentKeywords.FormatInfo != null && parentNamesAndcurrentKeywords.FormatInfo.GetFormat() != null)
                        {
                            formatComponents = parentNamesAndcurrentKeywords.FormatInfo.GetFormat().FormatComponents.ToList();
                        }

                        // The first component becomes the Y label and the second the X label:
                        // components labelled A and B give YLabel A and XLabel B, while a single
                        // component leaves XLabel empty.
                        if (formatComponents != null && formatComponents.Count >= 1)
                        {
                            parentDataAndcurrentKeywords = formatComponents[0].Label;
                            if (formatComponents.Count >= 2)
                            {
                                rootCategoryAndcurrentKeywords = formatComponents[1].Label;
                            }
                        }

                        //  Graph data size & pointer.
                        if (phaseScopeProcess.MeterGraphIDList != null &&
                            nameEnabledAndcurrentKeywords < phaseScopeProcess.MeterGraphIDList.Count)
                        {
                            var listenerSize = phaseScopeProcess.MeterGraphIDList[nameEnabledAndcurrentKeywords];
                            // The meter entry is not cleared in the reset above, so when this
                            // branch is skipped it keeps its previous value while the point count
                            // is 0.
                            currentAddressAndcurrentKeywords = listenerSize.GetFirstMeterEntry();
                            // Integer division: 8 meters give 4 points and 7 meters give 3.
                            nextNameAndcurrentKeywords = listenerSize.NumMeters / 2;
                        }
                        else
                        {
                            ((TraceSource)ImageTable.queryHeader).TraceEvent(TraceEventType.Error, 0, "LissajousGraphAssignerFunction.ProcessMasterFormatChange(): Unable to add graph source data.");
                        }
                    }
                }
            }

            // Runs outside the lock and on every call, including when no child block or graph data
            // was found.
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            // The object is created once and reused; later collations overwrite its four values.
            if (PrepareData == null)
            {
                //First collation, so create the prepare data object (but don't IncludeData - this gets done later).
                PrepareData = new LissajousGraphPrepareEventArgs();
            }

            //Safely update the prepare data, in case the data is being updated in another thread.
            var standardEventIconListSize = PrepareData as LissajousGraphPrepareEventArgs;
            lock (sessionMapAndcurrentKeywords)
            {
                standardEventIconListSize.XLabel = rootCategoryAndcurrentKeywords;
                standardEventIconListSize.YLabel = parentDataAndcurrentKeywords;
                standardEventIconListSize.FirstGraphMeterEntry = currentAddressAndcurrentKeywords;
                standardEventIconListSize.NumGraphPoints = nextNameAndcurrentKeywords;
            }

            base.CollatePrepareData();
        }

        protected override void Input(ValueEventArgs e)
        {
            ((TraceSource)ImageTable.queryHeader).TraceEvent(TraceEventType.Error,0,"LissajousPhaseScopeAssignerFunction.Input() called, but doesn't expect input");
        }
    }
}
