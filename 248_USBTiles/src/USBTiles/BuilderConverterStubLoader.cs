/*
 * Renders a package's value, its legends and an optional label into three areas of one bitmap.
 * Each area is described by four ints and a text style, which are passed to TestMethod together
 * with the text. The two interface methods draw the legend area and the value area. The label area
 * is drawn only when the constructor creates and registers a ".Label" control. That label's
 * PrepareChanged handler records the output validity, and its DisplayChanged handler draws values
 * only while that validity is Valid.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace USBTiles
{
    /// <summary>Displays a value in a bitmap.</summary>
    public class BuilderConverterStubLoader : WindowLoaderStubLoader, ConnectionConverterStubLoader
    {
        #region - fields etc -
        private static readonly SeverityTraceSource Categories = new SeverityTraceSource("EncoderLabelTileBitmapDisplayControl", true);

        /// <summary>
        /// Value area: the four ints and style that SplitAddin passes to TestMethod; only rootLock
        /// is not assigned in the constructor.
        /// </summary>
        protected readonly int rootLock;
        protected readonly int nextUserData;
        protected readonly int timerLength;
        protected readonly int namesCache;
        protected readonly PathContextStubLoader.TextFileStubLoader timerCollection;

        /// <summary>
        /// Legend area used by PublishClient; urlMap and childUserData both come from
        /// ProcessNetwork, and activeLine is not assigned in the constructor.
        /// </summary>
        protected readonly int activeLine;
        protected readonly int urlMap;
        protected readonly int currentPath;
        protected readonly int childUserData;
        protected readonly PathContextStubLoader.TextFileStubLoader rootContainer;
        /// <summary>
        /// Label area used by SortPackage; activeReason and urlPosition start the cell at 0 in
        /// their slots.
        /// </summary>
        protected readonly int activeReason;
        protected readonly int urlPosition;
        protected readonly int idHandle;
        protected readonly int outputEnabled;
        protected readonly PathContextStubLoader.TextFileStubLoader containerAvailable;
        protected readonly StringAlignment propStorePosition = StringAlignment.Near;

        /// <summary>
        /// Copy of keywordsCount; when false, PublishClient draws nothing, so legends never appear.
        /// </summary>
        private readonly bool outputCache;
        /// <summary>
        /// Validity from the label's last PrepareChanged; false until one reports Valid, so label
        /// values that arrive earlier are dropped.
        /// </summary>
        private bool lastVariable;
        #endregion

        public BuilderConverterStubLoader(ComponentTableStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID, AddinTokenStubLoader categoryID, bool keywordsCount = true, bool queryCache = false)
            : base(cancelInitialized, parentVersion, childUrl, userDataID, categoryID)
        {
            nextUserData = categoryID.Bitmap.HideMethod;
            timerLength = categoryID.Bitmap.containerCollection;
            namesCache = categoryID.Bitmap.HideMethod;
            timerCollection = PathContextStubLoader.TextFileStubLoader.userDataID;

            urlMap = categoryID.Bitmap.ProcessNetwork;
            currentPath = categoryID.Bitmap.containerCollection;
            childUserData = categoryID.Bitmap.ProcessNetwork;
            rootContainer = PathContextStubLoader.TextFileStubLoader.parentVersion;

            urlPosition = 0;
            idHandle = categoryID.Bitmap.containerCollection;
            // The last label-area int depends on keywordsCount: ProcessNetwork when legends are
            // shown, HideMethod when they are not.
            outputEnabled = keywordsCount ? categoryID.Bitmap.ProcessNetwork : categoryID.Bitmap.HideMethod;
            containerAvailable = PathContextStubLoader.TextFileStubLoader.parentVersion;

            outputCache = keywordsCount;

            // The label control is named after this control with ".Label" appended, and it is
            // registered with urlList so it receives its own events.
            if (queryCache)
            {
                // Enable prop validity display.
                EventAssignerControl label = new EventAssignerControl(cancelInitialized + ".Label", parentVersion, childUrl, userDataID);
                label.PrepareChanged += ShowDockingPane;
                label.DisplayChanged += ExitTextFile;
                urlList.SortWindow(label);
            }
        }

        #region - implement ConnectionConverterStubLoader -

        /// <summary>
        /// Draws the joined legends in the legend area and then calls CloneServer.
        /// </summary>
        void ConnectionConverterStubLoader.PublishClient(PrepareEventArgs urlList)
        {
            string text;

            if (outputCache)
            {
                // A null or empty legend array draws an empty string, which still overwrites the
                // old legend text instead of leaving it.
                if (urlList.Legends == null || urlList.Legends.Length < 1)
                {
                    text = string.Empty;
                }
                else
                {
                    text = AddAssembly(new List<string>(urlList.Legends), activeLine, urlMap, currentPath, childUserData,
                                   rootContainer, true);
                }

                propStoreMap.Bitmap.TestMethod(text, activeLine, urlMap,
                                           currentPath, childUserData, rootContainer,
                                           true, StringAlignment.Center, StringAlignment.Center,
                                           true);

                propStoreMap.CloneServer();
            }
        }

        /// <summary>
        /// Draws the full display string in the value area; the last bool argument (childUrl) is
        /// not used here.
        /// </summary>
        void ConnectionConverterStubLoader.SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl)
        {
            propStoreMap.Bitmap.TestMethod(urlList.FullDisplayString(cancelInitialized, parentVersion),
                    rootLock, nextUserData,
                    timerLength, namesCache,
                    timerCollection, false,
                    StringAlignment.Center, StringAlignment.Center,
                    true);

            propStoreMap.CloneServer();
        }
        #endregion

        #region - state values -
        /// <summary>
        /// Handles the label's PrepareChanged; only OutputValidity.Valid enables label values.
        /// </summary>
        private void ShowDockingPane(object urlList, PrepareEventArgs cancelInitialized)
        {
            lastVariable = cancelInitialized.OutputValid == OutputValidity.Valid;

            // On loss of validity the label area is redrawn with an empty string right away, not
            // left showing the old value.
            if (!lastVariable)
            {
                SortPackage(null);
            }
        }

        /// <summary>
        /// Handles the label's DisplayChanged, turning the value into a string list for
        /// SortPackage.
        /// </summary>
        private void ExitTextFile(object urlList, ValueEventArgs cancelInitialized)
        {
            // Always getting values, but only displays if valid.
            if (lastVariable)
            {
                List<string> values;
                TextValueEventArgs textValue = cancelInitialized as TextValueEventArgs;
                StringListValueEventArgs listValue = cancelInitialized as StringListValueEventArgs;
                if (textValue != null)
                {
                    values = new List<string> { textValue.TxtValue };
                }
                else if (listValue != null)
                {
                    values = listValue.StringListValue;
                }
                else
                {
                    values = null;
                    // Any other value type is logged as an error and draws an empty label, because
                    // values stays null.
                    Categories.TraceEvent(TraceEventType.Error, 0, "DisplayLabel can't display value of type {0}.", cancelInitialized.GetType());
                }
                SortPackage(values);
            }
        }
        #endregion

        /// <summary>
        /// A null list draws an empty string; otherwise AddAssembly joins the list for the label
        /// cell, and the second alignment comes from propStorePosition (Near).
        /// </summary>
        private void SortPackage(List<string> urlList)
        {
            string text = urlList != null ? AddAssembly(urlList, activeReason, urlPosition, idHandle,
                                            outputEnabled, containerAvailable, true) : string.Empty;
            propStoreMap.Bitmap.TestMethod(text, activeReason, urlPosition, idHandle, outputEnabled, containerAvailable, true, StringAlignment.Center, propStorePosition, true);
            propStoreMap.CloneServer();
        }
    }
}
