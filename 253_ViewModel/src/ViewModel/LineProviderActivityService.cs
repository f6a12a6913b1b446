/*
 * Builds one menu tree of monitor functions, with a branch for each main monitor instance followed
 * by a branch for each studio monitor instance. The tree is built lazily on the first read of
 * MonitorFunctionsBranch, inside a lock. It is kept in versionToken and returned on every later
 * read, because nothing shown here resets it. Main monitor branches get cut, dim, external source,
 * insert and alternate items. Studio monitor branches get cut, dim, talkback, solo and a banked
 * source selector. The two banked builders both split 24 sources into four groups of six.
 */
using System.Linq.Expressions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Provides activity-filtered MenuListNodes containing monitor functions only.
    /// </summary>
    internal sealed class LineProviderActivityService : DriveActivityService
    {
        // Locker objects
        private readonly object propStoreCollection = new object();
        /// <summary>
        /// Stays null until the first read of MonitorFunctionsBranch, then holds the built tree.
        /// </summary>
        private MenuListNode versionToken;

        public LineProviderActivityService()
        {
        }

        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // Holding the lock across the null check and the build means concurrent first
                // readers build the tree only once and all get the same instance.
                lock (propStoreCollection)
                {
                    if (versionToken == null)
                    {
                        SearchMemory();
                    }

                    return versionToken;
                }
            }
        }

        /// <summary>
        /// Builds the node for one external input: first an item that selects the input itself,
        /// then four banks of six items that pick numbered sources 1 to 24 on it. The function
        /// names embed both the input number and the source number. Example: logCount 1, i = 2
        /// gives low 13 and high 18, a bank labelled "Ext1: 13-18", and items named
        /// "MonitorSectionExternal1Select.13" through ".18".
        /// </summary>
        private MenuListNode ReplaceBitmap(string categoryHeader, int containerInstance, int logCount)
        {
            MenuListNode extRoot = FormatToolbox("Ext" + logCount);
            SoftKeyFunctionMenuItem extLine = new SoftKeyFunctionMenuItem("External " + logCount,
                "MonitorSectionMainMonitorSource.Ext" + logCount, AssignerRegularity.MainMonitor, containerInstance, 0,
                AssignerFunctionLocation.Client, true, null, null, categoryHeader + ": Ext" + logCount);
            extRoot.AddChild(new FunctionMenuListNode(extLine));
            for (int i = 0; i < 4; i++)
            {
                // With i running 0 to 3, low takes the values 1, 7, 13 and 19, and each bank spans
                // low to low + 5.
                int low = i * 6 + 1;
                int high = low + 5;
                MenuListNode quaternaryMenu = FormatToolbox("Ext" + logCount + ": " + low + "-" + high);
                for (int regular = low; regular <= high; ++regular)
                {
                    SoftKeyFunctionMenuItem extNLine = new SoftKeyFunctionMenuItem("Ext" + logCount + ": " + regular,
                        "MonitorSectionExternal" + logCount + "Select." + regular, AssignerRegularity.MainMonitor,
                        containerInstance, 0, AssignerFunctionLocation.Client, true, null, null,
                        categoryHeader + ": Ext" + logCount + "-" + regular);
                    quaternaryMenu.AddChild(new FunctionMenuListNode(extNLine));
                }

                extRoot.AddChild(quaternaryMenu);
            }

            return extRoot;
        }

        /// <summary>
        /// Uses the same four-by-six banking as ReplaceBitmap for studio monitor sources 1 to 24.
        /// Here the branch header is passed as the eighth constructor argument, not as the tenth
        /// with two nulls before it.
        /// </summary>
        private MenuListNode RebuildLine(string categoryHeader, int containerInstance)
        {
            MenuListNode sourcesRoot = FormatToolbox("Source");
            for (int i = 0; i < 4; i++)
            {
                int low = i * 6 + 1;
                int high = low + 5;
                MenuListNode quaternaryMenu = FormatToolbox("Source: " + low + "-" + high);
                for (int regular = low; regular <= high; ++regular)
                {
                    SoftKeyFunctionMenuItem selectLine = new SoftKeyFunctionMenuItem("Source: " + regular,
                        "StudioMonitorMonitorSourceSelect." + regular, AssignerRegularity.StudioMonitor,
                        containerInstance, 0, AssignerFunctionLocation.Client, true, categoryHeader);
                    quaternaryMenu.AddChild(new FunctionMenuListNode(selectLine));
                }

                sourcesRoot.AddChild(quaternaryMenu);
            }

            return sourcesRoot;
        }

        /// <summary>
        /// Builds all main monitor branches before any studio monitor branch, so main monitors
        /// always come first in the tree. The null check repeats the one in the getter.
        /// </summary>
        private void SearchMemory()
        {
            if (versionToken == null)
            {
                versionToken = FormatToolbox("Monitor Functions");

                // Each main monitor branch gets Cut and Dim, then the Ext1 and Ext2 nodes, then
                // Insert A, Insert B, Alt Return and Alt Input, in that order.
                foreach (int currentRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MainMonitor))
                {
                    string categoryHeader = "Main Monitor " + currentRegular;
                    MenuListNode secondaryDivider = FormatToolbox(categoryHeader);

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut",
                        "MonitorSectionMainCutState", AssignerRegularity.MainMonitor, currentRegular,
                        0,
                        AssignerFunctionLocation.Client, true, categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(cutItem));


                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState",
                        AssignerRegularity.MainMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(dimItem));

                    // The last argument selects the external input number used in the node label,
                    // item captions and function names.
                    secondaryDivider.AddChild(ReplaceBitmap(categoryHeader, currentRegular, 1));
                    secondaryDivider.AddChild(ReplaceBitmap(categoryHeader, currentRegular, 2));

                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert A",
                        "MonitorSectionMainInsertA", AssignerRegularity.MainMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, null, null, categoryHeader + ": InsertA");
                    secondaryDivider.AddChild(new FunctionMenuListNode(insertAItem));

                    SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("Insert B",
                        "MonitorSectionMainInsertB",
                        AssignerRegularity.MainMonitor, currentRegular, 0, AssignerFunctionLocation.Client, true, null,
                        null,
                        categoryHeader + ": InsertB");
                    secondaryDivider.AddChild(new FunctionMenuListNode(insertBItem));


                    SoftKeyFunctionMenuItem altReturnItem = new SoftKeyFunctionMenuItem("Alt Return",
                        "MonitorSectionAltStereoReturn", AssignerRegularity.MainMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true,
                        null, null, categoryHeader + ": AltReturn");
                    secondaryDivider.AddChild(new FunctionMenuListNode(altReturnItem));


                    SoftKeyFunctionMenuItem altInputItem = new SoftKeyFunctionMenuItem("Alt Input",
                        "MonitorSectionAltMonitor", AssignerRegularity.MainMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, null, null, categoryHeader + ": AltInput");
                    secondaryDivider.AddChild(new FunctionMenuListNode(altInputItem));


                    versionToken.AddChild(secondaryDivider);
                }

                // Each studio monitor branch gets Cut, Dim, Talkback and Solo, then its banked
                // Source node.
                foreach (int currentRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMonitor))
                {
                    string categoryHeader = "Studio Monitor " + currentRegular;
                    MenuListNode secondaryDivider = FormatToolbox(categoryHeader);

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut",
                        "StudioMonitorCutState",
                        AssignerRegularity.StudioMonitor, currentRegular, 0, AssignerFunctionLocation.Client, true,
                        categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(cutItem));


                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState",
                        AssignerRegularity.StudioMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(dimItem));


                    SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem("Talkback",
                        "StudioMonitorTalkbackState", AssignerRegularity.StudioMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(talkbackItem));


                    SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState",
                        AssignerRegularity.StudioMonitor, currentRegular, 0,
                        AssignerFunctionLocation.Client, true, categoryHeader);
                    secondaryDivider.AddChild(new FunctionMenuListNode(soloItem));

                    secondaryDivider.AddChild(RebuildLine(categoryHeader, currentRegular));

                    versionToken.AddChild(secondaryDivider);
                }
            }
        }
    }
}
