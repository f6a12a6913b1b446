/*
 * Wires the small-screen path display together. A DomainToken output named "FocusPathDisplayed" is
 * on when focus lock mode is on together with either the fader lock state or setup mode. A
 * GroupLoader follows the master selected path while that output is off and the focus fader path
 * while it is on. An automatic control assigned to the GroupLoader's Id hands each chosen path to
 * OnPathSelected. OnPathSelected passes the path to an ActionManager, which shows the path number
 * text, and to a BookmarkTree, which shows the regularity label.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class ConnectionOptions
    {
        #region private fields

        /// <summary>
        /// GroupLoader class
        /// </summary>
        private readonly GroupLoader pathSelector;

        /// <summary>
        /// ActionManager class
        /// </summary>
        private readonly ActionManager pathNumber;

        /// <summary>
        /// BookmarkTree class
        /// </summary>
        private readonly BookmarkTree regularityLabel;

        #endregion

        #region constructor
        /// <summary>
        /// Constructs the UI control
        /// </summary>
        public ConnectionOptions()
        {
            // locking UI control
            NetworkFunctionId lockFocus = new NetworkFunctionId("FocusLockMode",
																AssignerRegularity.Master,
																0, 0,
																AssignerFunctionLocation.Running_on_main_console);
            NetworkFunctionId focusFaderLock = new NetworkFunctionId("FocusFaderLockState",
																	 AssignerRegularity.Master,
																	 0, 0,
																	 AssignerFunctionLocation.Running_on_main_console);
            NetworkFunctionId setupModeOn = new NetworkFunctionId("SelectFocusFaderSetupModeOn",
                                                                  AssignerRegularity.Master,
                                                                  0, 0,
                                                                  AssignerFunctionLocation.Running_on_main_console);

            // The instance is not stored. Only its function ID matters, because the GroupLoader
            // below assigns its selector input to "FocusPathDisplayed" at the surface location.
            new DomainToken("FocusPathDisplayed", lockFocus, focusFaderLock, setupModeOn);
            // mimic master fader path at master console, focus fader path at slave consoles
            pathSelector = new GroupLoader("SmallScreenSelectedPath", new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Running_on_main_console), new NetworkFunctionId("FocusFaderPath", AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Running_on_main_console), new NetworkFunctionId("FocusPathDisplayed", AssignerRegularity.Master, 0, 0, AssignerFunctionLocation.Running_on_surface));

            // "{0}" shows the display number as a bare integer, so display number 7 shows as "7".
            // "-" is shown when the viewer returns -1 for the selected path.
            pathNumber = new ActionManager("SmallScreenPathShortFormatRegular", "{0}", "-");

            // false makes the label use the short Label() text rather than LongLabel().
            regularityLabel = new BookmarkTree("SmallScreenPathShortFormatRegularity", false);


            // UI Control - path selector
            AutoEventAssignerControl t = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            // The control follows the GroupLoader's output, so each path the GroupLoader switches
            // to or updates arrives in OnPathSelected.
            t.DisplayChanged += OnPathSelected;
            Assigner.TheAssigner.AssignById(t, pathSelector.Id, AssignerFunctionLocation.Running_on_surface);
        }
        #endregion

        #region Logging
        public static readonly SeverityTraceSource queryID = new SeverityTraceSource("SmallScreenPathSelectorAssigner", SourceLevels.Information, true, false);
        #endregion

        private void OnPathSelected(object sender, ValueEventArgs e)
        {
            queryID.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
            // Only path events are handled; any other ValueEventArgs type passes through the
            // handler with no effect.
            RegularityRegularValueEventArgs re = e as RegularityRegularValueEventArgs;
            if (re != null)
            {
                // ActionManager republishes only when the looked-up display number differs from
                // the last one it showed.
                pathNumber.ExtractClient(re.Regularity, re.Regular);
                // The setter publishes only when the regularity changes, so a new path on the same
                // regularity leaves the label alone.
                regularityLabel.DisposeToolbox = re.Regularity;
            }
        }
    }
}
