using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using Options;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.ScreenTopology
{
    public partial class ScreenTopologyManager
    {
        static ScreenTopologyManager theManager;
        readonly EnumSettingViewer<NetworkTypes.PhysicalModel> viewer;
        static readonly SeverityTraceSource logger = new SeverityTraceSource("ScreenTopologyManager", SourceLevels.Information);

        public ScreenTopologyManager()
        {
            // Only one instance is allowed. TheManager asserts that the constructor has already
            // run.
            PriroraAssert.Assert(theManager == null, "Trying to create multiple ScreenTopologyManager");
            viewer = PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer;
            // The layout is recalculated when the physical model changes, and on the screen events
            // handled in ScreenChanged.
            viewer.ValueChanged += this.PhysicalModelChanged;

            ScreenConfiguration.Instance.OnScreenChanged += ScreenChanged;

            theManager = this;
        }

        public static ScreenTopologyManager TheManager
        {
            get
            {
                PriroraAssert.Assert(theManager != null, "Trying to access ScreenTopologyManager before it has been constructed");
                return theManager;
            }
        }

        public bool IsDuplicationRequired()
        {
            return viewer.GetValue() == NetworkTypes.PhysicalModel.DUPLICATE;
        }

        /// <summary>
        /// Order for initial setup and conformity checking is based on left->right
        /// </summary>
        /// <param name="screens"></param>
        /// <returns></returns>
        static ScreenSettings[] OrderByPosition(IEnumerable<ScreenSettings> screens)
        {
            // Left to right in directX coords
            return screens.OrderBy(screen => screen.Bounds.X)
                          .ThenBy(screen => screen.Bounds.Y).ToArray();
        }

        // All screens in this pool must be in duplication mode
        private bool IsDuplicationModel(NetworkTypes.PhysicalModel type)
        {
            // Only DUPLICATE clones screens. Every other model extends them.
            if (type == NetworkTypes.PhysicalModel.DUPLICATE)
                return true;

            return false;
        }

        // Display
        private static void LogScreenOrder(ScreenSettings[] screenArray, string customTypeText)
        {
            logger.TraceEvent(TraceEventType.Information, 0, "Displaying " + customTypeText);
            foreach (var screen in screenArray)
            {
                logger.TraceEvent(TraceEventType.Information, 0, string.Format("Screen {0} at {1},{2}, size {3},{4}, DevId: ({5})", screen.Id, screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height, screen.DeviceId));
            }
        }

        private void UpdateScreenLayout()
        {
            // Screen layout is changed only on a console, never elsewhere.
            if (!ProcessUtil.IsOnAConsole)
            {
                logger.TraceEvent(TraceEventType.Verbose, 0, "Screen layout is not modified unless on a console");
                return;
            }

            var screens = ScreenConfiguration.Instance.GetScreens();
            var screenCount = screens.Count;
            // With fewer than two screens there is nothing to reorder or clone.
            if (screenCount < 2)
            {
                logger.TraceEvent(TraceEventType.Verbose, 0, string.Format("There are not enough screens to modify the layout ({0} screens)", screenCount));
                return;
            }

            // Current Screens
            logger.TraceEvent(TraceEventType.Information, 0, "Current screen layout");
            foreach (var screen in screens)
            {
                logger.TraceEvent(TraceEventType.Information, 0, string.Format("Screen {0}, {1}, pos:{2},{3} size:{4},{5}, DevId:{6}", screen.Id, screen.Id, screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height, screen.DeviceId));
            }

            // Put Screens in X order
            // Windows reports screen layouts in directX scheme (not GDI) so left to right for both orientations
            var viewerValue = PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue();
            // A null order leaves positions alone, but duplication or extension is still applied
            // below.
            var screenOrder =  SortVector(viewerValue);
            if (screenOrder != null)
            {
                var currentOrder = OrderByPosition(screens);

                LogScreenOrder(currentOrder, "Current screen order");

                // Correct order based on viewer
                var sourceOrder = OrderByScreenIds(screens, screenOrder);

                LogScreenOrder(sourceOrder, "Desired screen order");

                // Both arrays hold the same objects from screens, so this checks only whether the
                // order differs. Positions are rewritten only when it does.
                if (!currentOrder.SequenceEqual(sourceOrder))
                {
                    logger.TraceEvent(TraceEventType.Information, 0, "Reordering screen layout");
                    ScreenUtils.SetScreenPositionsInOrder(sourceOrder);
                }
            }

            // Duplication Mode
            var duplicate = IsDuplicationModel(viewerValue);
            // Cloning needs exactly two screens. A DUPLICATE model with three or more screens is
            // extended instead.
            var haveTwoScreens = screenCount == 2;
            logger.TraceEvent(TraceEventType.Information, 0, "Screen Duplication set to {0}, have two screens {1}", duplicate, haveTwoScreens);
            if (duplicate && haveTwoScreens)
                ScreenUtils.CloneScreens();
            else
                ScreenUtils.ExtendScreens();
        }

        private ScreenSettings[] OrderByScreenIds(List<ScreenSettings> screens, NetworkTypes.ScreenID[] screenOrder)
        {
            // OrderBy is stable, so screens missing from screenOrder keep their list order at the
            // end. For example, order [A,B] with screens [C,A,B] gives A,B,C.
            return screens.OrderBy(screen => ScreenOrderIndex(screenOrder, screen)).ToArray();
        }

        static int ScreenOrderIndex(NetworkTypes.ScreenID[] screenOrder, ScreenSettings screen)
        {
            // if there is an ID not in our sort list because e.g. the options change or we've got a weird environment where we are identifying screens we shouldn't
            // then we'll probably throw an exception later - but first sort the one we understand in a compatible way so that e.g. if a screen magically shows up in the
            // middle of our order it'll remain at least roughly where it should be anyway
            var indexOf = Array.IndexOf(screenOrder, screen.Id);
            // Unknown ids sort after every known id instead of before them.
            if (indexOf == -1)
                indexOf = screenOrder.Length;
            return indexOf;
        }

        private void PhysicalModelChanged(object sender, EventArgs e)
        {
            UpdateScreenLayout();
        }

        private void ScreenChanged(ScreenSettings lcurrentSettings, ScreenOperation operation)
        {
            // Removal and other operations leave the layout unchanged.
            switch (operation)
            {
                case ScreenOperation.Add:
                case ScreenOperation.Change:
                    UpdateScreenLayout();
                    break;
            }
        }
    }
}
