/*
 * Drives a two-text tile display from assigner events. The constructor wires four named
 * EventAssignerControl instances to handlers that store LED states and texts in fields. Each
 * handler then calls CopyProject, which picks the two strings and writes them with SortContext
 * before ClearTextFile. addressCount[0] is filled by ViewTeltanex and addressCount[1] by
 * UncheckActivity from the legends; the follow-detail and query-state flags override those strings
 * at draw time. UncheckActivity, ConnectStub, ViewTeltanex and SaveProject do nothing unless the
 * test-mode singleton reports allAvailable. Prepare arguments are cloned into uriAvailable for
 * later reuse, and the nested WindowConverterPaneSite forwards prepares only while idAvailable is
 * set.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace USBTiles
{
    public class IconEditorPaneSite : IconScopePaneSite
    {
        #region Variables
        #region Screen
        private const int previousCaption = 0;
        private const int colorID = 8;
        private const int previousNode = 16;
        private const int queryList = 48;
        #endregion

        #region Device

        private const int dataHeader = 16;
        private const int parentNode = 8;
        private const int outputList = 2;
        /// <summary>
        /// previousCaption (0) and syncObjectInstance (1) also serve as indexes into addressCount,
        /// so addressCount[0] is the first text and addressCount[1] the second.
        /// </summary>
        private const int syncObjectInstance = 1;

        #endregion

        private const int urlDisposed = 25;
        private const int nameInstance = 1;
        private const int firstCategory = 26;
        private const int idPosition = 22;

        private const int fontLength = 6;
        private const PageDesignerPaneSite.MemoryConverterPaneSite lastWrapper = PageDesignerPaneSite.MemoryConverterPaneSite.idInstance;
        private const PageDesignerPaneSite.MemoryConverterPaneSite cancelMap = PageDesignerPaneSite.MemoryConverterPaneSite.sessionPosition;

        /// <summary>
        /// Set from the FlipToFader control's LED state. It is passed to SortContext with the
        /// second text, and it gates ChangeFile and the nested site's forwarding.
        /// </summary>
        private bool idAvailable;
        /// <summary>
        /// When true, CopyProject shows "Follow" and "Detail" instead of the cached texts, and
        /// SaveProject writes null.
        /// </summary>
        private bool outputHeader;
        private readonly WindowConverterPaneSite uriCache;

        /// <summary>
        /// Holds two cached strings, indexed by previousCaption (0) and syncObjectInstance (1); a
        /// null entry is passed to SortContext unchanged.
        /// </summary>
        private readonly String[] addressCount = new String[2];
        /// <summary>
        /// Holds the last QueriedPathLabel text with "Q " in front; it replaces the first text
        /// while parentHandler is true.
        /// </summary>
        private string sessionList;
        private bool parentHandler;
        #endregion

        public IconEditorPaneSite(ResourceTreePaneSite childHandler, String sessionPosition, AssignerRegularity idInstance,
                                 int userDataAvailable,
                                 int containerInstance, ImageTreePaneSite nameHandle)
            : base(sessionPosition, idInstance, userDataAvailable, containerInstance, nameHandle)

        {
            // The FlipToFader control is registered through childHandler.OpenRegistry, while the
            // other three are bound by name through the shared Assigner.
            EventAssignerControl cHandler = new EventAssignerControl(sessionPosition + ".FlipToFader", idInstance, userDataAvailable,
                                                                  containerInstance);
            cHandler.DisplayChanged += JoinPlugin;
            childHandler.OpenRegistry(cHandler);

            EventAssignerControl ShowFollow = new EventAssignerControl(sessionPosition + ".ShowFollowDetail", idInstance,
                                                               userDataAvailable,
                                                               containerInstance);
            ShowFollow.DisplayChanged += IncreaseStub;
            Assigner.TheAssigner.AssignByName(ShowFollow, "TileShowFollowDetailFn", idInstance,
                                              userDataAvailable,
                                              containerInstance, AssignerFunctionLocation.networkAvailable);



            EventAssignerControl AFollowText = new EventAssignerControl(sessionPosition + ".QueriedPathLabel", idInstance,
                                                               userDataAvailable, containerInstance);
            AFollowText.DisplayChanged += SortMethod;
            // Uses groupAvailable with 0 and 0 instead of this site's idInstance,
            // userDataAvailable and containerInstance.
            Assigner.TheAssigner.AssignByName(AFollowText, "QueryManager.QueriedPathLabelFunc",
                                              AssignerRegularity.groupAvailable, 0, 0, AssignerFunctionLocation.networkAvailable);


            EventAssignerControl aFollow = new EventAssignerControl(sessionPosition + ".QueryState", idInstance,
                                                              userDataAvailable,
                                                              containerInstance);
            aFollow.DisplayChanged += PrintActivator;
            // Passes 0 as the container value while keeping idInstance and userDataAvailable.
            Assigner.TheAssigner.AssignByName(aFollow, "FlipAndFollowGroupAssigner.QueryStateFunc",
                                              idInstance, userDataAvailable, 0, AssignerFunctionLocation.networkAvailable);


            // The site registers itself last, after uriCache and every handler are in place.
            uriCache = new WindowConverterPaneSite(this);
            childHandler.OpenRegistry(this);
        }

        private void PrintActivator(object childHandler, ValueEventArgs sessionPosition)
        {
            LedValueEventArgs eHandler = sessionPosition as LedValueEventArgs;
            if (eHandler == null) return;
            // Any LED state other than offAvailable counts as on, so sessionList replaces the
            // first text in CopyProject.
            parentHandler = eHandler.LedStatus != LedStatus.offAvailable;
            CopyProject();
        }

        private void SortMethod(object childHandler, ValueEventArgs sessionPosition)
        {
            TextValueEventArgs eHandler = sessionPosition as TextValueEventArgs;
            if (eHandler == null) return;
            // For TxtValue "abc" this stores "Q abc", which only shows while parentHandler is
            // true.
            sessionList = String.Format("Q {0}", eHandler.TxtValue);
            CopyProject();
        }

        private void IncreaseStub(object childHandler, ValueEventArgs sessionPosition)
        {
            LedValueEventArgs eHandler = sessionPosition as LedValueEventArgs;
            if (eHandler == null) return;
            // Sets the follow-detail flag and redraws so the change shows at once.
            outputHeader = eHandler.LedStatus == LedStatus.networkList;
            CopyProject();
        }

        #region Overrides
        /// <summary>
        /// Replaces the base locking version without calling it. It clones the args only when they
        /// differ from the cached copy, so uriAvailable is a snapshot the caller can't alter, then
        /// rebuilds the legend text. When the base timer fires, it reaches this override with the
        /// cached args.
        /// </summary>
        public override void GeneratePlugin(PrepareEventArgs childHandler) {
            if (uriAvailable == null || !uriAvailable.Equals(childHandler))
            {
                uriAvailable = childHandler.Clone() as PrepareEventArgs;
            }
            UncheckActivity(childHandler);
        }

        /// <summary>
        /// Caches the args the same way as GeneratePlugin, but only rebuilds the legend text while
        /// idAvailable is set, so the args are kept even when nothing is redrawn.
        /// </summary>
        public void ChangeFile(PrepareEventArgs childHandler)
        {
            if (uriAvailable == null || !uriAvailable.Equals(childHandler))
            {
                uriAvailable = childHandler.Clone() as PrepareEventArgs;
            }
            if (idAvailable)
            {
                UncheckActivity(childHandler);
            }
        }
        #endregion

        #region Abstract Overrides
        protected override void UncheckActivity(PrepareEventArgs childHandler) {
            // Outside the allAvailable test mode the legends are ignored and addressCount keeps
            // its old value.
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.allAvailable) return;

            // A null or empty legend list clears the second text; Count < 1 is the empty check
            // because syncObjectInstance is 1.
            if (childHandler.Legends == null || childHandler.Legends.Count < syncObjectInstance) {
                addressCount[syncObjectInstance] = null;
            } else {
                // Copies the legends into a new list before calling ExitComponent and stores the
                // result as the second text.
                addressCount[syncObjectInstance] = ExitComponent(new List<string>(childHandler.Legends), previousCaption, previousNode, queryList,
                                         colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true);
            }
            CopyProject();
        }

        /// <summary>
        /// Draws the cached first text and the formatted value directly, bypassing CopyProject, so
        /// the Follow/Detail and query-label overrides don't apply here. It draws nothing until
        /// GeneratePlugin or ChangeFile has cached uriAvailable.
        /// </summary>
        protected override void ConnectStub(ValueDisplayStringGenerator childHandler,
                                          RealValueEventArgs sessionPosition) {
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.allAvailable) return;
            if (uriAvailable == null) return;

            NetworkListPaneSite newModel = categoryInstance.Bitmap;

            String newValue = childHandler.FullDisplayString(sessionPosition, uriAvailable, null);

            if ((newModel == null) || (newValue == null)) {
                return;
            }

            newModel.SortContext(addressCount[previousCaption], previousCaption, colorID, queryList,
                                             colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true,
                                             StringAlignment.Center, true, false, false);

            // The formatted value takes the second text's place with the same 16 and idAvailable
            // arguments as in CopyProject, but the seventh argument here is false where
            // CopyProject passes true.
            newModel.SortContext(newValue, previousCaption, previousNode, queryList,
                                             colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, false,
                                             StringAlignment.Center, true, idAvailable, false);

            categoryInstance.ClearTextFile();
        }
        #endregion
        #region other function
        /// <summary>
        /// Sets the first text from the incoming value. A string list goes through ExitComponent,
        /// plain text is stored as is, and any other argument type clears it.
        /// </summary>
        public void ViewTeltanex(ValueEventArgs childHandler) {
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.allAvailable) return;

            StringListValueEventArgs lEventArgs = childHandler as StringListValueEventArgs;
            if (lEventArgs != null) {
                addressCount[previousCaption] = ExitComponent(new List<string>(lEventArgs.StringListValue),
                                                                previousCaption,
                    colorID, queryList,
                                                 colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true);
            } else {
                TextValueEventArgs eEventArgs = childHandler as TextValueEventArgs;
                if (eEventArgs != null) {
                    // A TempTextValueEventArgs leaves the first text and the display unchanged,
                    // since it returns before the redraw.
                    if (eEventArgs is TempTextValueEventArgs) {
                        return;
                    }
                    addressCount[previousCaption] = eEventArgs.TxtValue;
                } else {
                    addressCount[previousCaption] = null;
                }
            }
            CopyProject();
        }

        /// <summary>
        /// Writes one value at a position chosen by the layout: childHandler uses (1, 1, 48)
        /// near-aligned, sessionPosition uses (1, 26, 22) near-aligned, and idInstance uses (25,
        /// 26, 22) far-aligned. The same three numbers go to ExitComponent when a string list is
        /// formatted.
        /// </summary>
        public void SaveProject(StoreDesignerPaneSite.DockingPaneLayoutPaneSite childHandler, ValueEventArgs sessionPosition) {
            if (Singleton<BitmapStreamPaneSite>.Instance.IncreaseSymbol != TileTestModeType.allAvailable) return;

            int hString, colRow, colCol;
            StringAlignment alignMem;
            switch (childHandler) {
                case StoreDesignerPaneSite.DockingPaneLayoutPaneSite.childHandler:
                    hString = syncObjectInstance;
                        colRow = syncObjectInstance;
                         colCol = queryList;
                    alignMem = StringAlignment.Near;
                    break;
                case StoreDesignerPaneSite.DockingPaneLayoutPaneSite.sessionPosition:
                    hString = syncObjectInstance;
                        colRow = firstCategory;
                         colCol = idPosition;
                    alignMem = StringAlignment.Near;
                    break;
                case StoreDesignerPaneSite.DockingPaneLayoutPaneSite.idInstance:
                    hString = urlDisposed;
                        colRow = firstCategory;
                         colCol = idPosition;
                    alignMem = StringAlignment.Far;
                    break;
                default:
                    // Any other layout value throws, so a new enum member needs a case here.
                    throw new ArgumentOutOfRangeException("location");
            }

            string newValue;
            // While follow-detail is on, null is written at this position whatever the argument.
            if (outputHeader) { 
                newValue = null;
            }
            else {
                TextValueEventArgs sEventArgs = sessionPosition as TextValueEventArgs;
                if (sEventArgs != null) {
                    newValue = sEventArgs.TxtValue;
                } else {
                    StringListValueEventArgs msLEventArgs = sessionPosition as StringListValueEventArgs;
                    if (msLEventArgs != null) {
                        List<string> msLargs = msLEventArgs.StringListValue;
                        // previousCaption is 0 here, so this is the empty-list check; an empty or
                        // null list writes null instead of calling ExitComponent.
                        if ((msLargs == null) || (msLargs.Count == previousCaption)) {
                            newValue = null;
                        } else {
                            newValue = ExitComponent(
                                new List<string>(msLargs),
                                                 hString, colRow,
                                                 colCol, fontLength,
                                                 PageDesignerPaneSite.MemoryConverterPaneSite.
                                                     sessionPosition, false);
                        }
                    } else {
                        // An argument that is neither text nor a string list writes "---".
                        newValue = "---";
                    }
                }
            }
            categoryInstance.Bitmap.SortContext(newValue,
                                          hString, colRow,
                                          colCol, fontLength,
                                          PageDesignerPaneSite.MemoryConverterPaneSite.sessionPosition,
                                          false, alignMem, true,
                                          false, false);
            categoryInstance.ClearTextFile();
        }

        private void JoinPlugin(object childHandler, ValueEventArgs sessionPosition) {
            LedValueEventArgs eHandler = sessionPosition as LedValueEventArgs;
            if (eHandler == null) return;
            bool nMem = eHandler.LedStatus == LedStatus.
                networkList;
            // Redraws only when the flag actually changes, so repeated identical LED events cause
            // no redraw.
            if (nMem != idAvailable) {
                idAvailable = nMem;
                CopyProject();
            }
        }

        private void CopyProject() {
            // Picks the texts in priority order: parentHandler wins for the first text, then
            // outputHeader, then addressCount. For example, with outputHeader and parentHandler
            // both true, the first text is sessionList and the second is "Detail".
            String sList = outputHeader ? "Follow" : addressCount[previousCaption];
            String stPath = outputHeader ? "Detail" : addressCount[syncObjectInstance];
            sList = parentHandler ? sessionList : sList;
            categoryInstance.Bitmap.SortContext(sList,
                                  previousCaption, colorID,
                                  queryList,
                                  colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true,
                                   StringAlignment.Center, true, false,
                                   false);
            // Differs from the first call only in the text, 16 in place of 8, and the idAvailable
            // flag.
            categoryInstance.Bitmap.SortContext(stPath,
                                 previousCaption, previousNode,
                                 queryList,
                                 colorID, PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, true,
                                  StringAlignment.Center, true,
                                  idAvailable, false);
            categoryInstance.ClearTextFile();                        
        }
        #endregion

        /// <summary>
        /// Keeps a back-reference to the owning site and forwards prepare events to its ChangeFile.
        /// </summary>
        public class WindowConverterPaneSite : SelectionInfoPaneSite {
            private readonly IconEditorPaneSite queryCache;

        #region Constructor
            public WindowConverterPaneSite(IconEditorPaneSite childHandler) {
                queryCache = childHandler;
            }
        #endregion

            #region Site Interface
            public void GeneratePlugin(PrepareEventArgs childHandler) {
                // ChangeFile is skipped while idAvailable is false, so in that state the args are
                // not cached either.
                if (queryCache.idAvailable)
                {
                    queryCache.ChangeFile(childHandler);
                }
            }

            public void TestDockingPane(ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition,
                                        bool idInstance) {
            }
            #endregion
        }
    }
}
