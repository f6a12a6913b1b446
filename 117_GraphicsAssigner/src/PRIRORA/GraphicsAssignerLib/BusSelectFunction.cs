using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PRIRORA.GraphicsAssignerLib
{
    using PathNumMapViewerControl = RalneRen.Platform.PathNumberMapViewer.PathNumMapViewerControl;
    using SymbolSetDriveConverter = GraphicsAssigner.BusSelectSwitchFunction;

    /// <summary>
    /// Selection function for a bus path: holds the current regularity and regular, lights the
    /// matching select switch and asks each registered pager to bring the new path into view.
    /// </summary>
    public class BusSelectFunction : RegularityRegularGenericFunction
    {
        private static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("BusSelectFunction");
        /// <summary>
        /// The empty address, targetted when the function is off.
        /// </summary>
        private static readonly RegularAndRegularity s_Empty = RegularAndRegularity.Empty;
        private readonly AssignerRegularity[] m_ValidBusRegularities;
        private readonly AssignerRegularity m_SelectionRegularity;
        private readonly PathNumMapViewerControl m_PathNumMapViewer = null;
        private RegularAndRegularity m_CurrentBusSelectAssignment = s_Empty;
        private readonly Dictionary<RegularAndRegularity, SymbolSetDriveConverter> m_SelectSwitches = new Dictionary<RegularAndRegularity, SymbolSetDriveConverter>();
        private readonly List<PagingFunction> m_Pagers = new List<PagingFunction>();

        #region Iniialisation code
        public BusSelectFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, AssignerRegularity[] validBusRegularities, string selectSwitchFunctionsName = null)
            : base(new RegularityRegularValueEventArgs(validBusRegularities[0], AssignerRegularityHelper.Min(validBusRegularities[0])),
                  validBusRegularities.Concat(new[] { s_Empty.Regularity }))
        {
            // This check runs after the base constructor has already read validBusRegularities[0],
            // so a null or empty array fails there first.
            PriroraAssert.Assert(validBusRegularities != null && validBusRegularities.Length != 0);
            // First, create the encoder and the decoder
            SetFunctions(
                new RegularityRegularGenericAssignerFunction(name, regularity, regular, index, legends, this, DisplayAs.DisplayAsRegularityAndRegular),
                // Show files should contain the last Bus selection. But we want to clear the value when an empty showfile is loaded, and we have to clear
                // again when this speedy state is rebuilt. Fortunately loading a showfile only sets the default function to StartupControl, not to a value
                // and sends it, and rebuilding the speedy state does not clear anything (it just resends the last value for any function with loaded data).
                new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                // Don't show anything, because then the encoder would only fill in its own position unless it is the current one, which we don't want.
                new NoGenericGrouping(this)
                );
            m_ValidBusRegularities = validBusRegularities;
            // The first valid regularity is the one used for path number map lookups and for the
            // value picked from the first visible path.
            m_SelectionRegularity = m_ValidBusRegularities[0];
            m_CurrentBusSelectAssignment = s_Empty;

            // Second, create the SelectSwitchFunctions we were asked for
            if (!string.IsNullOrEmpty(selectSwitchFunctionsName))
            {
                foreach (AssignerRegularity validBusRegularity in validBusRegularities)
                {
                    foreach (int rid in AssignerRegularityHelper.AllRegulars(validBusRegularity))
                    {
                        // One switch per regular of every valid regularity; a duplicate address
                        // would make Add throw.
                        m_SelectSwitches.Add(new RegularAndRegularity(validBusRegularity, rid), new SymbolSetDriveConverter(selectSwitchFunctionsName, validBusRegularity, rid, 0, this));
                    }
                }
            }

            // Runs before the map viewer is hooked up, so the switches are lit from the starting
            // value, which is always the empty address.
            RefreshHardware();

            // Third, for interconnection options, register for the relevant PathNumberMapViewer
            m_PathNumMapViewer = RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetMapViewerControl(m_SelectionRegularity);
            if (m_PathNumMapViewer != null)
            {
                m_PathNumMapViewer.ValueChanged += OnPathNumMapChanged;
                // Called once by hand so a map that already has visible paths selects its first
                // one straight away.
                OnPathNumMapChanged(this, EventArgs.Empty);
            }
        }
        #endregion Initialisation code

        #region public API :)
        public RegularityRegularValueEventArgs CurrentSelection { get { return CurrentRegularityRegularValue; } }
        #endregion public API

        #region Event handling
        /// <summary>
        /// Starts true so the first non-empty map picks a path; it goes back to true whenever the
        /// map empties.
        /// </summary>
        private bool m_PathNumMapViewerEmpty = true;

        private void OnPathNumMapChanged(object sender, EventArgs e)
        {
            if (m_PathNumMapViewer == null)
            {
                PriroraAssert.Assert(false, "BusSelectFunction.PrimaryBusRegularityPathNumMapChanged called on object which doesn't support Path number maps.");
                return;
            }
            var resIDs = m_PathNumMapViewer.VisibleDisplayNumbers;
            // An empty map leaves the selection as it is and only arms a new pick for when paths
            // show up again.
            if (resIDs.Count == 0)
            {
                m_PathNumMapViewerEmpty = true;
                return;
            }
            // Only the change from empty to non-empty selects a path, so later map changes never
            // override a choice made by the user.
            if (m_PathNumMapViewerEmpty)
            {
                // With display numbers, for example [3, 7], this looks up the regular shown as
                // display 3.
                int requestedRegular = m_PathNumMapViewer.DisplayToRegular[resIDs[0]];
                // Hack, but should work.
                SetValue(new RegularityRegularValueEventArgs(m_SelectionRegularity, requestedRegular), false);
                m_PathNumMapViewerEmpty = false;
            }
        }

        /// <summary>
        /// Called when the current value changes; applies the current selection.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Called when one of my SelectSwitchFunctions receives a value and calls BusSelectFunction.SetValue()
            // Hence update my EncoderDecoder control
            var sv = CurrentRegularityRegularValue;
            // Invalid values are logged and dropped in ChangeSelection, so the stored selection
            // and the lit switch can differ.
            ChangeSelection(sv.Regularity, sv.Regular);
        }

        /// <summary>
        /// When a showfile is being cleared and the default value is requested, use the first visible path instead.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            ValueEventArgs val = requestedVal;
            var gs = base.GenericStorage as ShowfileStorageGenericStorage;

            // Only while a showfile is being cleared, and only when the default itself is asked
            // for; every other value passes through unchanged.
            if (gs != null && gs.ShowfileClearing && m_PathNumMapViewer != null && requestedVal.Equals(InitValue))
            {   // We were trying to load out Empty default from the showfile - maybe the file is empty instead.
                var resIDs = m_PathNumMapViewer.VisibleDisplayNumbers;
                // If nothing is visible, the default is left as it is.
                if (resIDs.Count > 0)   // Certainly ought to be true given that we allowed InitValue and not s_Empty.
                {
                    int requestedRegular = m_PathNumMapViewer.DisplayToRegular[resIDs[0]];
                    val = new RegularityRegularValueEventArgs(m_SelectionRegularity, requestedRegular);
                }
            }
            return val;
        }

        /// <summary>
        /// Called (during construction) by a partner function, to be stored for later use
        /// </summary>
        /// <param name="newPagingFunction"></param>
        public void RegisterPagingFunction(PagingFunction newPagingFunction)
        {
            m_Pagers.Add(newPagingFunction);
        }
        #endregion Event handling

        /// <summary>
        /// Changes the path by altering the m_CurrentBusSelectAssignment (and clearing old switch)
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        private void ChangeSelection(AssignerRegularity regularity, int regular)
        {
            // The empty regularity is always allowed even though it is not in the valid list, so
            // the function can be switched off.
            if (regularity != s_Empty.Regularity && !m_ValidBusRegularities.Contains(regularity))
            {
                s_Logger.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regularity {0}.", regularity);
                return;
            }
            // The regular must lie in the range given by the helper for its regularity.
            if (regular < AssignerRegularityHelper.Min(regularity) || regular > AssignerRegularityHelper.Max(regularity))
            {
                s_Logger.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regular {0} for regularity {1}.", regular, regularity);
                return;
            }
            // If we have changed then send the old switch 0 and the new switch 1 to re-light the new and old select functions.
            RegularAndRegularity oldAddr = m_CurrentBusSelectAssignment;
            var newAddr = new RegularAndRegularity(regularity, regular);
            // The new address has to be stored before the switches are refreshed, because each
            // switch lights by comparing itself against CurrentSelection.
            m_CurrentBusSelectAssignment = newAddr;

            SymbolSetDriveConverter select;
            // The old switch is refreshed too, so it reads the new selection and turns off.
            if (m_SelectSwitches.TryGetValue(oldAddr, out select))
            {
                select.ToggleBitmap();
            }
            if (m_SelectSwitches.TryGetValue(newAddr, out select))
            {
                select.ToggleBitmap();
            }

            // Then tell my partner PagingFunction (Encoder limit changes are handled by the encoder-decoder control)
            if (newAddr.Regularity != AssignerRegularity.NotSet)
            {
                foreach (PagingFunction pf in m_Pagers)
                {
                    pf.EnsureVisible(newAddr.Regularity, newAddr.Regular);
                }
            }
        }
    }
}
