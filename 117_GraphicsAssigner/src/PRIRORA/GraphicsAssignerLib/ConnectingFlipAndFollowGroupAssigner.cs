/*
 * Binds a set of view-state controls to network functions according to where the associated screen
 * app's server sits, and picks the function that the selected-FX-slot control follows from the FX
 * rack and insert-details visibility. The constructor and SetAssociatedAppServerLocation both go
 * through ApplyAppServerLocation, which rebinds every location-dependent control and then calls
 * UpdateFollowDetailVisible. The only state shared between the two paths is
 * m_associatedScreenAppServerLocation. Any control that has no meaning at the current location is
 * bound to the shared no-function id rather than left with its old binding.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    public class ConnectingFlipAndFollowGroupAssigner : FlipAndFollowGroupAssigner
    {
        /// <summary>
        /// Runs ApplyAppServerLocation while the location is still null, so every flag in
        /// AssignAppLocationFunctions is false and each control it touches starts out bound to
        /// s_noFunction.
        /// </summary>
        protected ConnectingFlipAndFollowGroupAssigner(int tileId, int stripOffset, int bayRegular, IHandlesQueryEvents queryInterface, bool spillable = false)
            : base(tileId, stripOffset, bayRegular, queryInterface, spillable)
        {
            ApplyAppServerLocation();
        }

        /// <summary>
        /// One shared id reused for every control that should follow nothing at the current
        /// location.
        /// </summary>
        private static readonly NetworkFunctionId s_noFunction = new NetworkFunctionId(CommonFunctionIds.NoFunctionId);

        /// <summary>
        /// Derives three location flags once, then gives each control either a specific function or
        /// s_noFunction, so that a location change replaces earlier bindings instead of adding to
        /// them.
        /// </summary>
        private void AssignAppLocationFunctions()
        {
            var associatedScreenAppServerLocation = m_associatedScreenAppServerLocation;
            var appLocationAvailable = associatedScreenAppServerLocation.HasValue;

            // Stays default when no location is known. This is harmless because every branch that
            // passes appLocation also requires appLocationAvailable.
            AssignerFunctionLocation appLocation = default(AssignerFunctionLocation);
            if (appLocationAvailable)
                ServerLocationHelper.ToAssignerFunctionLocation(associatedScreenAppServerLocation.Value, out appLocation);

            // FrontPanel and EffectsMenu are matched directly. The channel-view flag needs both a
            // successful conversion to a control location and that control location being a
            // channel-view one.
            bool isInlineServerLocation = appLocationAvailable && (associatedScreenAppServerLocation.Value == ServerLocation.FrontPanel);
            bool isChannelViewLocation = appLocationAvailable && ServerLocationHelper.ToAssignerControlLocation(associatedScreenAppServerLocation.Value, out AssignerControlLocation channelViewCtrlLoc) && AssignerControlLocationHelper.IsAChannelViewLocation(channelViewCtrlLoc);
            bool isRecordingServerLocation = appLocationAvailable && (associatedScreenAppServerLocation.Value == ServerLocation.EffectsMenu);

            // IsFlipped
            NetworkFunctionId channelViewActiveRegularSelectFn = (isInlineServerLocation) ? new NetworkFunctionId("ScreenPageRootItem.ChannelView", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                (isChannelViewLocation) ? new NetworkFunctionId("App.Visible", AssignerRegularity.PerConsole, 0, 0, appLocation) :
                s_noFunction;
            // The inline location uses a local function at Here. A channel-view location instead
            // follows App.Visible at the app's own location.
            Assigner.TheAssigner.AssignById(m_channelViewActiveControl, channelViewActiveRegularSelectFn);

            // IsFollowMode
            NetworkFunctionId followModeRegularSelectFn = (appLocationAvailable) ? new NetworkFunctionId("CombinedFollowChannel", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                s_noFunction;
            // Unlike the other bindings, follow mode depends only on some location being known,
            // whatever its kind.
            Assigner.TheAssigner.AssignById(m_followChannelModeControl, followModeRegularSelectFn);

            // IsQueryMode
            if (Options.Options.HasScreenQuery)
            {
                NetworkFunctionId queryViewActiveRegularSelectFn = (isInlineServerLocation || isChannelViewLocation) ? new NetworkFunctionId("ScreenPageRootItem.ScreenQuery", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                    s_noFunction;
                Assigner.TheAssigner.AssignById(m_screenQueryViewActiveControl, queryViewActiveRegularSelectFn);
            }

            // IsTalkbackGroupsMode
            if (Options.Options.HasTalkbackGroups)
            {
                NetworkFunctionId talkbackViewActiveRegularSelectFn = (isInlineServerLocation || isChannelViewLocation) ? new NetworkFunctionId("ScreenPageFullSetupItemTalkbackGroups", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                    s_noFunction;
                Assigner.TheAssigner.AssignById(m_talkbackGroupsViewActiveControl, talkbackViewActiveRegularSelectFn);
            }

            // FxRackVisible
            NetworkFunctionId fxRackVisibleRegularSelectFn = (isInlineServerLocation || isRecordingServerLocation) ? new NetworkFunctionId("FXPopup.Visible", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0, appLocation) :
                s_noFunction;
            Assigner.TheAssigner.AssignById(m_fxRackVisibleControl, fxRackVisibleRegularSelectFn);

            // MatrixVisible
            if (Options.Options.HasMatrices)
            {
                NetworkFunctionId matrixVisibleRegularSelectFn = (isInlineServerLocation) ? new NetworkFunctionId("Matrix.Visible", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0, appLocation) :
                    s_noFunction;
                Assigner.TheAssigner.AssignById(m_matrixVisibleControl, matrixVisibleRegularSelectFn);
            }

            // DetailsInsertPageSelected
            NetworkFunctionId followModeOnStatusSelectFn = (isInlineServerLocation || isChannelViewLocation) ? new NetworkFunctionId("Bay.SelectInsert", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                s_noFunction;
            Assigner.TheAssigner.AssignById(m_detailsInsertPageSelectedControl, followModeOnStatusSelectFn);

            // ChannelPopupVisible
            NetworkFunctionId channelPopupVisibleRegularSelectFn = (isInlineServerLocation || isChannelViewLocation) ? new NetworkFunctionId(new FunctionId("ChannelPopup.Visible", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0), location: appLocation) :
                s_noFunction;
            Assigner.TheAssigner.AssignById(m_channelPopupVisibleControl, channelPopupVisibleRegularSelectFn);

            // SelectedPath
            NetworkFunctionId selectedPathRegularSelectFn = (isInlineServerLocation || isChannelViewLocation) ? new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here) :
                s_noFunction;
            Assigner.TheAssigner.AssignById(m_selectedPathControl, selectedPathRegularSelectFn);

            // The matrix bank and every crosspoint control are active only for the inline
            // location. For example, EffectsMenu binds them all to s_noFunction.
            if (Options.Options.HasMatrices)
            {
                bool isActive = isInlineServerLocation;

                NetworkFunctionId matrixBankRegularSelectFn = (isActive) ? new NetworkFunctionId("MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0, appLocation) : 
                    s_noFunction;
                Assigner.TheAssigner.AssignById(m_matrixBankToScreenControl, matrixBankRegularSelectFn);
                // Each per-matrix regular must have an entry in m_matrixSelectedCrosspointControl.
                // A missing one raises the assert and that regular is skipped, and the loop goes
                // on to the next one.
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMatrix))
                {
                    if (m_matrixSelectedCrosspointControl.TryGetValue(regular, out EventAssignerControl ctrl))
                    {
                        NetworkFunctionId matrixCrosspointRegularSelectFn = (isActive) ? new NetworkFunctionId("MatrixSelectedCrosspoint", AssignerRegularity.PerMatrix, regular, 0, appLocation) : 
                            s_noFunction;
                        Assigner.TheAssigner.AssignById(ctrl, matrixCrosspointRegularSelectFn);
                    }
                    else
                    {
                        PriroraAssert.Assert(false, "ConnectingFlipAndFollowGroupAssigner failed to find m_matrixSelectedCrosspointControl entry for regular " + regular);
                    }
                }
            }
        }

        /// <summary>
        /// Null means no associated app location, which is the state during construction.
        /// </summary>
        private ServerLocation? m_associatedScreenAppServerLocation;

        /// <summary>
        /// Rebinds only on a real change, so setting the same value again, including null to null,
        /// does no work.
        /// </summary>
        protected void SetAssociatedAppServerLocation(ServerLocation? associatedScreenAppServerLocation)
        {
            if (associatedScreenAppServerLocation != m_associatedScreenAppServerLocation)
            {
                m_associatedScreenAppServerLocation = associatedScreenAppServerLocation;
                ApplyAppServerLocation();
            }
        }

        /// <summary>
        /// Rebinds the location-dependent controls first, then calls UpdateFollowDetailVisible.
        /// </summary>
        protected void ApplyAppServerLocation()
        {
            AssignAppLocationFunctions();
            UpdateFollowDetailVisible();
        }

        /// <summary>
        /// The base handler runs before the slot function is chosen. The rack takes precedence: if
        /// both flags are true, the FXSlots function wins and insert details are ignored.
        /// </summary>
        protected override void OnFxDetailsVisibilityChanged(bool fxRackVisible, bool insertDetailsVisible)
        {
            base.OnFxDetailsVisibilityChanged(fxRackVisible, insertDetailsVisible);

            NetworkFunctionId fxSelectFn;
            if (fxRackVisible)
            {
                fxSelectFn = new NetworkFunctionId("FXSlots.SelectedRegular", AssignerRegularity.PerConsole | AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            }
            else if (insertDetailsVisible)
            {
                // Empty unless separate channel views are enabled and a location is known that
                // converts to a control location; then the channel view location name is appended,
                // so each channel view selects its own insert helper function rather than a shared one.
                var serverSuffix = string.Empty; // need to select by actual location for if displaying all channel views
                if (Options.Options.HasSeparateChannelViews && m_associatedScreenAppServerLocation.HasValue)
                {
                    if (ServerLocationHelper.ToAssignerControlLocation(m_associatedScreenAppServerLocation.Value, out AssignerControlLocation channelViewLocation))
                        serverSuffix = channelViewLocation.ToString();
                }
                // Uses regular 1 where the other bindings use 0. An empty suffix gives
                // "BayInsertedRackSlotHelper.Fn", while a suffix S gives
                // "BayInsertedRackSlotHelperS.Fn".
                fxSelectFn = new NetworkFunctionId("BayInsertedRackSlotHelper" + serverSuffix + ".Fn", AssignerRegularity.PerConsole, 1, 0, AssignerFunctionLocation.Here);
            }
            else
            {
                // With neither the rack nor insert details visible, the slot control follows no
                // function.
                fxSelectFn = new NetworkFunctionId(CommonFunctionIds.NoFunctionId);
            }

            // Reassigns on every visibility callback, even when the chosen function is the same as
            // before.
            Assigner.TheAssigner.AssignById(m_selectedFxSlotCtrl, fxSelectFn);
        }
    }
}
