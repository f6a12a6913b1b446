/*
 * Drives a two-row bitmap: the first row shows a selection or parameter name held in uriList[0],
 * and the second row shows legends or a live value held in uriList[1]. Four child controls created
 * in the constructor feed LED and text events that switch the rows to "Follow"/"Detail", to a "Q
 * <path>" query line, or to flip mode (pathCount). Every change goes through SelectDeployment,
 * which redraws both rows and calls CloneServer. ReplaceStub draws into three separate sections: a
 * top one and two side-by-side lower ones, using cell values derived from the bitmap metrics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Loads two-line PrepareDisplay.
    /// </summary>
    public class DeploymentFactoryStubLoader : SymbolServiceStubLoader
    {
        #region - fields etc -
        /// <summary>
        /// idMap (1) is used as the top section's first two cell values and as a margin;
        /// activeFilter (2) is subtracted from ProcessNetwork to get the section height.
        /// </summary>
        private const int idMap = 1;
        private const int activeFilter = 2;
        private const PathContextStubLoader.TextFileStubLoader logEnabled = PathContextStubLoader.TextFileStubLoader.parentVersion;
        private const PathContextStubLoader.TextFileStubLoader managerHandle = PathContextStubLoader.TextFileStubLoader.cancelInitialized;

        private readonly int cancelHandle;
        private readonly int idSet;
        private readonly int timerHandle;
        private readonly int currentMessage;
        private readonly int timerCount;
        private readonly int childWindow;
        private readonly int colorDisposed;
        private readonly int lineLength;
        private readonly int timerInitialized;
        private readonly int previousPath;

        /// <summary>
        /// Flip mode, true while the FlipToFader LED flashes; it is passed as the extra last
        /// argument when drawing the second row, and it gates UncheckView.
        /// </summary>
        private bool pathCount;
        /// <summary>
        /// Follow-detail mode, true while the ShowFollowDetail LED flashes; it replaces both rows
        /// with "Follow"/"Detail" and blanks ReplaceStub sections.
        /// </summary>
        private bool firstNode;

        private readonly GroupInfoStubLoader line;
        /// <summary>
        /// Query line "Q &lt;path&gt;", which is null until a QueriedPathLabel text value arrives.
        /// </summary>
        private string lockToken;
        /// <summary>
        /// True when the QueryState LED is anything but On; the first row then shows lockToken.
        /// </summary>
        private bool timerDisposed;
        private readonly int childData = idMap;
        private readonly int lastPath = idMap;
        /// <summary>
        /// Row texts: index 0 (cancelHandle) is the first row, and index 1 is the second row.
        /// </summary>
        private readonly string[] uriList = new string[2];
        private readonly AddinTokenStubLoader cancel;

        #endregion

        public DeploymentFactoryStubLoader(ComponentTableStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID, AddinTokenStubLoader categoryID, bool keywordsCount = true)
            : base(cancelInitialized, parentVersion, childUrl, userDataID, categoryID)
        {
            //# Set display default values:

            ObserveRecentlyMovedState = keywordsCount;

            cancelHandle = 0;
            idSet = categoryID.Bitmap.ProcessNetwork;
            // The two rows differ only in their second cell value: ProcessNetwork for the first
            // row and twice that for the second; for example, 16 and 32.
            timerHandle = idSet + categoryID.Bitmap.ProcessNetwork;
            currentMessage = categoryID.Bitmap.containerCollection;
            timerCount = categoryID.Bitmap.HideMethod;
            childWindow = categoryID.Bitmap.ProcessNetwork;

            // Section height is ProcessNetwork minus 2, and the lower sections start at
            // categoryEnabled minus that height, so for categoryEnabled 64 and ProcessNetwork 16
            // the height is 14 and the start is 50.
            previousPath = categoryID.Bitmap.ProcessNetwork - activeFilter;
            // The lower-left section's width is CheckMenuItem minus 2, and the lower-right section
            // starts at CheckMenuItem plus 1, which leaves a gap between the two.
            timerInitialized = categoryID.Bitmap.CheckMenuItem - idMap - idMap;

            colorDisposed = categoryID.Bitmap.CheckMenuItem + idMap;
            lineLength = categoryID.Bitmap.categoryEnabled - previousPath;

            cancel = categoryID;

            // chan2a, chan2c and chan2b are registered with urlList, like chan1a.
            EventAssignerControl chan1a = new EventAssignerControl(cancelInitialized + ".FlipToFader", parentVersion, childUrl, userDataID);
            chan1a.DisplayChanged += TestMemory;
            urlList.SortWindow(chan1a);

            EventAssignerControl chan2a = new EventAssignerControl(cancelInitialized + ".ShowFollowDetail", parentVersion, childUrl, userDataID);
            chan2a.DisplayChanged += ShowActivator;
            urlList.SortWindow(chan2a);
            EventAssignerControl chan2c = new EventAssignerControl(cancelInitialized + ".QueriedPathLabel", parentVersion, childUrl, userDataID);
            chan2c.DisplayChanged += UnregisterClient;
            urlList.SortWindow(chan2c);
            EventAssignerControl chan2b = new EventAssignerControl(cancelInitialized + ".QueryState", parentVersion, childUrl, userDataID);
            chan2b.DisplayChanged += ViewFunction;
            urlList.SortWindow(chan2b);

            // This control itself is registered last, after its four child controls.
            line = new GroupInfoStubLoader(this);
            urlList.SortWindow(this);
        }

        #region - state values -
        /// <summary><see paramref="cancelInitialized" /> should be a <see cref="LedValueEventArgs" /> with the query state.</summary>
        private void ViewFunction(object urlList, ValueEventArgs cancelInitialized)
        {
            LedValueEventArgs args = cancelInitialized as LedValueEventArgs;
            if (args == null)
            {
                return;
            }

            // Any status other than On, including Flashing, switches the first row to the query
            // line.
            timerDisposed = args.LedStatus != LedStatus.On;

            SelectDeployment();
        }

        /// <summary><see paramref="cancelInitialized"/> should be a <see cref="TextValueEventArgs"/> with the queried path.</summary>
        private void UnregisterClient(object urlList, ValueEventArgs cancelInitialized)
        {
            TextValueEventArgs args = cancelInitialized as TextValueEventArgs;
            if (args == null)
            {
                return;
            }

            // The query text is stored and shown at once only if timerDisposed is set; otherwise
            // it waits for the next query-state change.
            lockToken = string.Format("Q {0}", args.TxtValue);

            SelectDeployment();
        }

        /// <summary><see paramref="cancelInitialized" /> should be a <see cref="LedValueEventArgs" /> to display detail.</summary>
        private void ShowActivator(object urlList, ValueEventArgs cancelInitialized)
        {
            LedValueEventArgs args = cancelInitialized as LedValueEventArgs;
            if (args == null)
            {
                return;
            }

            // Only Flashing enables follow-detail; On and Off both turn it off.
            firstNode = args.LedStatus == LedStatus.Flashing;

            SelectDeployment();
        }

        /// <summary>
        /// Stores a clone only when the value differs, then rebuilds the second row; because base
        /// is not called, the surface filter and lock in SymbolServiceStubLoader.PublishClient are
        /// skipped, and that class's timer replay also lands here.
        /// </summary>
        public override void PublishClient(PrepareEventArgs urlList)
        {
            if (uriID == null || !uriID.Equals(urlList))
            {
                uriID = (PrepareEventArgs)urlList.Clone();
            }
            IncreaseActivator(urlList);
        }

        /// <summary>Sets the text to show.</summary>
        /// <param name="urlList">DisplayValueEvent from connected package.</param>
        public void UncheckView(PrepareEventArgs urlList)
        {
            if (uriID == null || !uriID.Equals(urlList))
            {
                uriID = (PrepareEventArgs)urlList.Clone();
            }

            // The clone is kept always, but the row is redrawn only in flip mode.
            if (pathCount)
            {
                IncreaseActivator(urlList);
            }
        }

        /// <summary>
        /// Builds the second-row text from the legends, or null when there are none, then redraws
        /// both rows.
        /// </summary>
        protected override void IncreaseActivator(PrepareEventArgs urlList)
        {
            if (urlList.Legends == null || urlList.Legends.Length < 1)
            {
                uriList[1] = null;
            }
            else
            {
                uriList[1] = AddAssembly(new List<string>(urlList.Legends), cancelHandle, timerHandle,
                                              currentMessage, childWindow, logEnabled, true);
            }
            SelectDeployment();
        }

        /// <summary>
        /// Draws the stored first row and the live display string in the second row; unlike
        /// SelectDeployment, this ignores the follow and query overrides.
        /// </summary>
        protected override void SaveProject(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion)
        {
            FormAttributeStubLoader first = propStoreMap.Bitmap;
            string second = urlList.FullDisplayString(cancelInitialized, parentVersion);

            // If either the bitmap or the display string is null, nothing is drawn and CloneServer
            // is not called.
            if (first == null || second == null)
            {
                return;
            }

            first.TestMethod(uriList[0],
                cancelHandle, idSet,
                currentMessage, childWindow,
                logEnabled, true,
                StringAlignment.Center, StringAlignment.Center,
                true);

            first.TestMethod(second,
                cancelHandle, timerHandle,
                currentMessage, childWindow,
                logEnabled, false,
                StringAlignment.Center, StringAlignment.Center,
                true, pathCount);

            propStoreMap.CloneServer();
        }

        #endregion
        #region - new values -

        /// <summary><paramref name="urlList" /> should be a <see cref="StringListValueEventArgs" /> with the set of currently-selected ids,
        ///           or a <see cref="TextValueEventArgs" /> with the name of a parameter.</summary>
        public void DeleteSelection(ValueEventArgs urlList)
        {
            StringListValueEventArgs cargs;
            TextValueEventArgs targs;

            // A selected-id list is joined with AddAssembly into the first-row cell; the list is
            // copied before the call.
            if ((cargs = urlList as StringListValueEventArgs) != null)
            {
                uriList[cancelHandle] = AddAssembly(new List<string>(cargs.StringListValue), cancelHandle, idSet,
                                              currentMessage, childWindow, logEnabled, true);
            }
            else if ((targs = urlList as TextValueEventArgs) != null)
            {
                // A temporary text value is ignored entirely, so the previous first row stays and
                // no redraw happens.
                if (targs is TempTextValueEventArgs)
                {
                    return;
                }
                uriList[cancelHandle] = targs.TxtValue;
            }
            else
            {
                // Any other value type clears the first row.
                uriList[cancelHandle] = null;
            }

            SelectDeployment();
        }

        /// <summary>Apply a param value to the display message.</summary>
        /// <param name="urlList">Which section of the display message to set.</param>
        /// <param name="cancelInitialized">If it's an empty StringListValueEventArgs (Count == 0), then reset the display message section.</param>
        public void ReplaceStub(EmulatorTableStubLoader.StoreTypeStubLoader urlList, ValueEventArgs cancelInitialized)
        {
            int cell;
            int row;
            int col;
            StringAlignment cellAlignment;
            string asmb;
            TextValueEventArgs tempTextArgs;
            StringListValueEventArgs stringListArgs;
            List<string> values;
            EmulatorTableStubLoader.StoreTypeStubLoader tempVariable = urlList;
            // Picks the section's cell: the top section spans CloneDevice from 1,1, while the two
            // lower sections share lineLength and timerInitialized, with the third placed at
            // colorDisposed and right-aligned (Far).
            switch (tempVariable)
            {
                case EmulatorTableStubLoader.StoreTypeStubLoader.urlList:
                    cell = childData;
                    row = lastPath;
                    col = cancel.CloneDevice;
                    cellAlignment = StringAlignment.Near;
                    break;
                case EmulatorTableStubLoader.StoreTypeStubLoader.cancelInitialized:
                    cell = childData;
                    row = lineLength;
                    col = timerInitialized;
                    cellAlignment = StringAlignment.Near;
                    break;
                case EmulatorTableStubLoader.StoreTypeStubLoader.parentVersion:
                    cell = colorDisposed;
                    row = lineLength;
                    col = timerInitialized;
                    cellAlignment = StringAlignment.Far;
                    break;
                // Any other section value throws, and nothing is drawn.
                default:
                    throw new ArgumentOutOfRangeException("location");
            }

            // In follow-detail mode every section is drawn as null whatever the value.
            if (firstNode)
            {
                asmb = null;
            }
            else
            {
                if ((tempTextArgs = cancelInitialized as TextValueEventArgs) != null)
                {
                    asmb = tempTextArgs.TxtValue;
                }
                else if ((stringListArgs = cancelInitialized as StringListValueEventArgs) != null)
                {
                    values = stringListArgs.StringListValue;
                    // A null or empty list yields null, which resets that section as described in
                    // the summary.
                    if (values == null || values.Count < 1)
                    {
                        asmb = null;
                    }
                    else
                    {
                        asmb = AddAssembly(new List<string>(values), cell, row,
                                            col, previousPath, PathContextStubLoader.TextFileStubLoader.cancelInitialized, false);
                    }
                }
                else
                {
                    // Unrecognised value types show "---" instead of being cleared.
                    asmb = "---";
                }
            }
            propStoreMap.Bitmap.TestMethod(asmb,
                cell, row,
                col, previousPath, PathContextStubLoader.TextFileStubLoader.cancelInitialized,
                false,
                cellAlignment, StringAlignment.Center,
                true);
            propStoreMap.CloneServer();
        }

        /// <summary>
        /// Handles FlipToFader; it redraws only when flip mode actually changes, so repeated
        /// identical LED states cost nothing.
        /// </summary>
        private void TestMemory(object urlList, ValueEventArgs cancelInitialized)
        {
            LedValueEventArgs memberList = cancelInitialized as LedValueEventArgs;
            if (memberList == null)
            {
                return;
            }

            bool lockCount = memberList.LedStatus == LedStatus.Flashing;
            if (lockCount != pathCount)
            {
                pathCount = lockCount;
                SelectDeployment();
            }
        }
        #endregion

        private void SelectDeployment()
        {
            // Precedence for the first row: query mode over follow-detail over the stored text;
            // the second row obeys follow-detail only.
            string firstLedRow = firstNode ? "Follow" : uriList[0];
            string second = firstNode ? "Detail" : uriList[1];
            firstLedRow = timerDisposed ? lockToken : firstLedRow;

            propStoreMap.Bitmap.TestMethod(firstLedRow,
                cancelHandle, idSet,
                currentMessage, childWindow,
                logEnabled, true,
                StringAlignment.Center, StringAlignment.Center,
                true);

            // Only the second row passes pathCount, so flip mode changes how that row is drawn and
            // not the first.
            propStoreMap.Bitmap.TestMethod(second,
                cancelHandle, timerHandle,
                currentMessage, childWindow,
                logEnabled, true,
                StringAlignment.Center, StringAlignment.Center,
                true,
                pathCount);

            propStoreMap.CloneServer();
        }
        /// <summary>
        /// Connector wrapper that passes package updates to its owner's UncheckView only in flip
        /// mode and ignores value updates.
        /// </summary>
        public class GroupInfoStubLoader : ConnectionConverterStubLoader
        {
            private readonly DeploymentFactoryStubLoader nextQuery;
            public GroupInfoStubLoader(DeploymentFactoryStubLoader urlList)
            {
                nextQuery = urlList;
            }
            #region Implementation of ConnectionConverterStubLoader

            /// <summary>
            /// pathCount is checked here and again inside UncheckView, so outside flip mode the
            /// update is not even cloned.
            /// </summary>
            public void PublishClient(PrepareEventArgs urlList)
            {
                if (nextQuery.pathCount)
                {
                    nextQuery.UncheckView(urlList);
                }
            }

            public void SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl)
            {
            }
            #endregion
        }
    }
}
