using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using Options;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Routing and copying assigner function module that communicates with the Graphics
    /// </summary>
    public class PathListLinkingAndCopyingFunctions : PathListSwitchFunctions
    {
        /// <summary>
        /// Switch colour of the current path in source path mode
        /// </summary>
        private const LedColourType SelectedSourcePathColour = LedColourType.Green;

        /// <summary>
        /// Switch colour of the paths in source path mode
        /// </summary>
        private const LedColourType SourcePathColour = LedColourType.NotSet;

        /// <summary>
        /// Switch colour of the current path in the routing modes
        /// </summary>
        private const LedColourType SelectedRoutePathColour = LedColourType.Green;

        /// <summary>
        /// Switch colour of the paths in the routing modes
        /// </summary>
        private const LedColourType RoutePathColour = LedColourType.NotSet;

        /// <summary>
        /// Number of layers whose bank to screen assignment is tracked
        /// </summary>
        private const int LayerCount = 1;

        /// <summary>
        /// Control that is assigned to a suspend link function
        /// Receive PrepareEventArgs: validity and colour of the suspend link function
        /// Receive ValueEventArgs: values that are re-sent to the displays of the suspend link function
        /// Send SwitchValueEventArgs: Suspend button press
        /// </summary>
        private EventAssignerControl _suspendLink_ctrl;

        /// <summary>
        /// Assigner function that detects when the suspend link switch has been pressed
        /// </summary>
        private EventTriggerSwitchAssignerFunction _suspendLink_func;

        /// <summary>
        /// Control assigned to the master selected path function
        /// Receive RegularityRegularValueEventArgs: the selected path
        /// Send RegularityRegularValueEventArgs: the current path
        /// </summary>
        private EventAssignerControl _selectedPath_ctrl;

        /// <summary>
        /// Signal control that is used to trigger an autosection copy to another path (see DSP7 autosections)
        /// Send ChannelCopyBatchCmdAssignerArgs: Command an autosection copy from the current path to the other paths
        /// </summary>
        private EventAssignerControl _autoSectionCopy_ctrl;

        /// <summary>
        /// Signal control that is used to ask for bus feeds to be copied to another path
        /// Send BusFeedCopyCmdValueEventArgs: Command a bus feed copy
        /// </summary>
        private EventAssignerControl _busFeedCopy_ctrl;

        /// <summary>
        /// Signal control that learns about layer manager metadata
        /// Receive LayerMetadataValueEventArgs: the layer metadata
        /// </summary>
        private EventAssignerControl _layerMetadata_ctrl;

        /// <summary>
        /// Assigner control that supplies the path mode (select, etc.) to this module
        /// </summary>
        private EventEnumAssignerFunction<PathSelectMode> _pathSelectMode_func;

        /// <summary>
        /// Assigner control that supplies the path link mode (source, route, etc.) to this module
        /// </summary>
        private EventEnumAssignerFunction<PathLinkMode> _pathLinkMode_func;

        /// <summary>
        /// Assigner function that receives auto-section copy requests
        /// </summary>
        private ChannelCopyReceiverFunction _shareLineProperty_func;

        /// <summary>
        /// Assigner function that receives bus feed copy requests
        /// </summary>
        private BusFeedCopyReceiverFunction _shareGroup_func;

        /// <summary>
        /// Assigner control for the source path function
        /// </summary>
        private SelectedRegularityRegularFunction _sourcePath_func;

        /// <summary>
        /// Whether or not a newly added path becomes the current path
        /// </summary>
        private bool m_chainSourcesTogether;

        /// <summary>
        /// Paths (other than the current path) that copies and routes are applied to
        /// </summary>
        private readonly List<PathListValueEventArgs.PathId> _nextCopyIds;

        /// <summary>
        /// Last prepare data received for the switches
        /// </summary>
        private PrepareEventArgs _savedPreparedSwitchStatus;

        /// <summary>
        /// Last known layer manager metadata
        /// </summary>
        private List<LayerMetadata> _activeLayerMetadata;

        /// <summary>
        /// Latest layer position received from each bank to screen assignment control
        /// </summary>
        private readonly Dictionary<EventAssignerControl, LayerPositionValueEventArgs> _layerScreenAssignMap;

        /// <summary>
        /// Last path received from the selected path control
        /// </summary>
        private RegularityRegularValueEventArgs _controlSelected;

        /// <summary>
        /// Gets the FunctionId of the source path function. This is used by other move objects
        /// (that want to select a source path without the need for an additional function)
        /// </summary>
        public FunctionId SourcePathFunctionId => _sourcePath_func.Id;

        /// <summary>
        /// Hash-set of path linking modes that suspend link function is active in
        /// </summary>
        private static readonly HashSet<PathLinkMode> s_suspendLinkModes =
            new HashSet<PathLinkMode>() { PathLinkMode.Copy, PathLinkMode.QuickLink, PathLinkMode.LinkFastSetup };

        /// <summary>
        /// Hash-set of path linking modes that multi-select mode is active in
        /// </summary>
        private static readonly HashSet<PathLinkMode> s_multiSelectModes =
            new HashSet<PathLinkMode>() { PathLinkMode.Copy };

        /// <summary>
        /// Hash-set of path linking modes that copying is active in
        /// </summary>
        private static readonly HashSet<PathLinkMode> s_copyModes =
            new HashSet<PathLinkMode>() { PathLinkMode.Copy };

        /// <summary>
        /// Hash-set of path linking modes that perform routing of a path
        /// </summary>
        private static readonly HashSet<PathLinkMode> s_routeModes =
            new HashSet<PathLinkMode>() { PathLinkMode.QuickLink, PathLinkMode.LinkFastSetup };

        /// <summary>
        /// Hash-set of path linking modes that send the current path to the selected path control even when it is cleared
        /// </summary>
        private static readonly HashSet<PathLinkMode> s_visibleRouteModes =
            new HashSet<PathLinkMode>() { PathLinkMode.QuickLink, PathLinkMode.LinkFastSetup };

        /// <summary>
        /// Path id that means no path
        /// </summary>
        private static readonly PathListValueEventArgs.PathId s_defaultPathId = default(PathListValueEventArgs.PathId);

        /// <summary>
        /// Current path linking mode
        /// </summary>
        private PathLinkMode m_eLinkMode = PathLinkMode.Disabled;

        /// <summary>
        /// Gets or sets the mode to be used when the GUI list decomposed path list is selected
        /// </summary>
        private PathLinkMode  LinkMode
        {
            get => m_eLinkMode;
            set
            {
                // The mode is echoed to the mode displays only when it changes. The null check
                // covers the constructor, which sets the current path before the mode functions
                // exist.
                if (m_eLinkMode != value)
                {
                    m_eLinkMode = value;

                    _pathLinkMode_func?.SendEnumValueToDisplays(m_eLinkMode);
                }
            }
        }

        /// <summary>
        /// Current path selection mode
        /// </summary>
        private  PathSelectMode m_eSelectMode = PathSelectMode.None;

        /// <summary>
        /// Gets or sets whether or not multi-select mode is active
        /// </summary>
        private  PathSelectMode SelectMode
        {
            get => m_eSelectMode;
            set
            {
                if (m_eSelectMode != value)
                {
                    m_eSelectMode = value;

                    _pathSelectMode_func?.SendEnumValueToDisplays(m_eSelectMode);
                }
            }
        }

        /// <summary>
        /// Current path
        /// </summary>
        private  PathListValueEventArgs.PathId m_currentPathId;

        /// <summary>
        /// Gets or sets the current path to be shared by all control in the chain
        /// </summary>
        private  PathListValueEventArgs.PathId CurrentPathId
        {
            get => m_currentPathId;
            set
            {
                // Only a real change is sent on, so setting the same path twice does not send it
                // to the displays again.
                if (!m_currentPathId.Equals(value))
                {
                    m_currentPathId = value;

                    RegularityRegularValueEventArgs regularityRegularValue =
                        new RegularityRegularValueEventArgs(m_currentPathId.Regularity, m_currentPathId.Regular);

                    _sourcePath_func?.SendToDisplays(regularityRegularValue);

                    // The current path goes back to the selected path control only in linking
                    // modes. A cleared path is sent only in routing modes, so source path mode
                    // never pushes an empty selection.
                    if (s_suspendLinkModes.Contains(m_eLinkMode))
                    {
                        if (!m_currentPathId.Equals(s_defaultPathId) || s_visibleRouteModes.Contains(m_eLinkMode))
                        {
                            _selectedPath_ctrl?.Send(regularityRegularValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function Id which can be assigned by other objects so that they
        /// can route to a suspend link function
        /// </summary>
        /// <param name="suspendFunctionId"></param>
        public void AssignToSuspendLinkFunction(NetworkFunctionId suspendFunctionId)
        {
            Assigner.TheAssigner.AssignById(_suspendLink_ctrl, suspendFunctionId);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="linkingPathListFunctionId"></param>
        /// <param name="switchFunctionName">Prefix of the names of the functions this module creates</param>
        /// <param name="supportedRegularities"></param>
        /// <param name="linkingPathListControlId"></param>
        public PathListLinkingAndCopyingFunctions(
            NetworkFunctionId linkingPathListFunctionId, 
            string switchFunctionName, 
            IEnumerable<AssignerRegularity> supportedRegularities,
            ControlId linkingPathListControlId = null)
            : base(linkingPathListFunctionId, switchFunctionName, supportedRegularities, linkingPathListControlId)
        {
            // This runs before the functions and controls are created. The setter's
            // null-conditional calls make it a no-op apart from storing the id.
            CurrentPathId = s_defaultPathId;

            // The other paths must be kept separate from the current path. Routing and copying
            // both read the current path as the source and this list as the targets.
            _nextCopyIds = new List<PathListValueEventArgs.PathId>();


            //
            // Path link mode
            //

            _pathLinkMode_func = new EventEnumAssignerFunction<PathLinkMode>(
                switchFunctionName + ".Mode", AssignerRegularity.PerConsole, 0, 0, PathLinkMode.Disabled, ChangeLinkMode);


            //
            // Path select mode
            //

            _pathSelectMode_func = new EventEnumAssignerFunction<PathSelectMode>(
                switchFunctionName + ".Select", AssignerRegularity.PerConsole, 0, 0, PathSelectMode.None, ChangeSelectMode);


            //
            // Shared line property function
            //

            _shareLineProperty_func = new ChannelCopyReceiverFunction(
                new FunctionId(switchFunctionName + ".ChannelCopy", AssignerRegularity.PerConsole, 0, 0), CopyAutoSections);


            //
            // Shared group function 
            //

            _shareGroup_func = new BusFeedCopyReceiverFunction(
                new FunctionId(switchFunctionName + ".BusFeedCopy", AssignerRegularity.PerConsole, 0, 0), CopyBusFeeds);


            //
            // Source path function
            //

            _sourcePath_func = new SelectedRegularityRegularFunction(switchFunctionName + ".SourcePath", AssignerRegularity.PerConsole);
            _sourcePath_func.SetInputValidity(InputValidity.InputValid);


            //
            // Suspend link function
            //

            _suspendLink_func = new EventTriggerSwitchAssignerFunction(
                switchFunctionName + ".SuspendLink", AssignerRegularity.PerConsole, 0, 0,
                new[] { "Susp", "Suspend Link" },
                CommandSuspendLink,
                null, null, LedStatus.Off);
            _suspendLink_func.SetInputValidity(InputValidity.InputValid);
            _suspendLink_func.SetOutputValidity(OutputValidity.OutputValid);


            //
            // Function Ids
            //

            NetworkFunctionId shareLinegFuncId =
                new NetworkFunctionId("ChannelCopyFunc",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            NetworkFunctionId shareGfuncId =
                new NetworkFunctionId("BusFeedCopyFunc",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            NetworkFunctionId layerMetadataFuncId =
                new NetworkFunctionId("LayerManager.Metadata", 
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            //
            // Controls for above functions
            //

            _selectedPath_ctrl = new EventAssignerControl("PathList.SelectedPathCtrl", AssignerRegularity.PerConsole, 0, 0);
            _selectedPath_ctrl.DisplayChanged += SendSelectedPath;

            _autoSectionCopy_ctrl = new EventAssignerControl("PathList.ChannelCopyCtrl", AssignerRegularity.PerConsole, 0, 0);

            _busFeedCopy_ctrl = new EventAssignerControl("PathList.BusFeedCopyCtrl", AssignerRegularity.PerConsole, 0, 0);

            _layerMetadata_ctrl = new EventAssignerControl("PathList.LayerMetadataCtrl", AssignerRegularity.PerConsole, 0, 0);
            _layerMetadata_ctrl.DisplayChanged += ProcessLayerMetadata;

            _suspendLink_ctrl = new EventAssignerControl("PathList.SuspendLinkCtrl", AssignerRegularity.PerConsole, 0, 0);
            _suspendLink_ctrl.PrepareChanged += PrepareSuspendLinkFunctionFromControl;
            _suspendLink_ctrl.DisplayChanged += SendSuspendLinkFunction;


            //
            // Assign function <-> controls
            //

            Assigner.TheAssigner.AssignById(_selectedPath_ctrl, MasterSelectedPath.FunctionId);

            Assigner.TheAssigner.AssignById(_autoSectionCopy_ctrl, shareLinegFuncId);

            Assigner.TheAssigner.AssignById(_busFeedCopy_ctrl, shareGfuncId);

            Assigner.TheAssigner.AssignById(_layerMetadata_ctrl, layerMetadataFuncId);

            // The suspend link control starts unassigned
            Assigner.TheAssigner.Assign(_suspendLink_ctrl, Assigner.TheAssigner.NoFunction);


            //
            // Layer assignment controls
            //
            _layerScreenAssignMap = new Dictionary<EventAssignerControl, LayerPositionValueEventArgs>();
            // LayerCount is 1, so only layer 1 is tracked. Each control starts with a null
            // position until its first update arrives.
            for (int iLayer = 1; iLayer <= LayerCount; ++iLayer)
            {
                NetworkFunctionId assignId = new NetworkFunctionId("AssignBankToScreen",
                    AssignerRegularity.PerScreen, 0, iLayer, AssignerFunctionLocation.Here);

                EventAssignerControl assignControl = 
                    new EventAssignerControl("PathList.AssignBankToScreenCtrl", AssignerRegularity.PerConsole, 0, iLayer);

                _layerScreenAssignMap.Add(assignControl, null);

                assignControl.DisplayChanged += UpdateBankToScreenMap;

                Assigner.TheAssigner.AssignById(assignControl, assignId);
            }


            //
            // Client events
            //

            Singleton<Project>.Instance.Client.CommandModeChanged += ClientCommandModeChanged;
        }

        /// <summary>
        /// React to client command mode being changed (reset mode to Off)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientCommandModeChanged(object sender, CommandModeChangedEventArgs e)
        {
            // Going online turns linking off, and Off then clears every path.
            if (e.NewMode == CommandMode.Idle)
            {
                ChangeLinkMode(PathLinkMode.Disabled);
            }
        }

        /// <summary>
        /// Suspend link switch has been pressed, send the press to the assigned suspend link function
        /// </summary>
        private void CommandSuspendLink()
        {
            _suspendLink_ctrl.Send(SwitchValueEventArgs.Press);
        }

        /// <summary>
        /// Suspend link function has been triggered, re-send to displays
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="e"></param>
        private void SendSuspendLinkFunction(object objSender, ValueEventArgs e)
        {
            _suspendLink_func.SendToDisplays(e);
        }

        /// <summary>
        /// Preparing GUI, Routing and Copy function
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="e"></param>
        private void PrepareSuspendLinkFunctionFromControl(object objSender, PrepareEventArgs e)
        {
            _suspendLink_func.SetInputValidity(e.InputValid);
            _suspendLink_func.SetOutputValidity(e.OutputValid);
            _suspendLink_func.SetBaseColour(e.BaseColour);
        }

        /// <summary>
        /// Selected source control changed
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="e"></param>
        private void SendSelectedPath(object objSender, ValueEventArgs e)
        {
            // Only path values from a control are stored. The stored path seeds the first path
            // when a copy mode starts.
            if (objSender is EventAssignerControl)
            {
                if (e is RegularityRegularValueEventArgs selectedRegularity)
                {
                    _controlSelected = selectedRegularity;
                }
            }
        }

        /// <summary>
        /// Layer/screen controller changed
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="e"></param>
        private void UpdateBankToScreenMap(object objSender, ValueEventArgs e)
        {
            EventAssignerControl layerCtrl = objSender as EventAssignerControl;
            
            if (layerCtrl != null)
            {
                LayerPositionValueEventArgs assignPositionScreen = e as LayerPositionValueEventArgs;

                if (assignPositionScreen != null)
                {
                    _layerScreenAssignMap[layerCtrl] = assignPositionScreen;
                }
            }
        }

        /// <summary>
        /// Layer manager metadata has changed
        /// </summary>
        /// <param name="objSender"></param>
        /// <param name="e"></param>
        private void ProcessLayerMetadata(object objSender, ValueEventArgs e)
        {
            LayerMetadataValueEventArgs layerMetadata = e as LayerMetadataValueEventArgs;

            if (layerMetadata != null)
            {
                // The metadata is copied into a new list. Bank and layer gathering read this list
                // and do nothing until one has arrived.
                _activeLayerMetadata = new List<LayerMetadata>(layerMetadata.Metdata);
            }
        }

        /// <summary>
        /// Change multi-select mode
        /// </summary>
        /// <param name="eSelectMode"></param>
        private void ChangeSelectMode(PathSelectMode eSelectMode)
        {
            // Choosing the active select mode again toggles it off. While linking is Off, select
            // mode is always forced Off.
            if (SelectMode == eSelectMode || LinkMode == PathLinkMode.Disabled)
            {
                SelectMode = PathSelectMode.None;
            }
            else if (eSelectMode == PathSelectMode.Unknown)
            {
                // Choosing On clears all paths and leaves select mode Off. It is a one-shot clear
                // and is never held as a mode.
                ClearPathList();

                SelectMode = PathSelectMode.None;
            }
            else
            {
                SelectMode = eSelectMode;
            }

            // A mode of Off, or a cleared list with no current path, makes RebuildMultiSelect
            // return without adding anything.
            RebuildMultiSelect();
        }

        /// <summary>
        /// Changes the link mode (routing, copying, etc.)
        /// </summary>
        /// <param name="eLinkMode"></param>
        private void ChangeLinkMode(PathLinkMode eLinkMode)
        {
            if (eLinkMode == LinkMode)
            {
                return;
            }

            PathLinkMode ePreviousMode = LinkMode;

            // Routing modes need the quick links option. Without it a request for a routing mode
            // turns linking off instead of keeping the previous mode.
            if (s_routeModes.Contains(eLinkMode) && !Options.Options.HasFunctionQuickLinks)
            {
                LinkMode = PathLinkMode.Disabled;
            }
            else
            {
                LinkMode = eLinkMode;
            }

            // This uses the mode actually set, not the one requested, because the request may have
            // been turned into Off above. Routing modes repopulate the GUI list with the other
            // paths followed by the current path, and every other mode empties it.
            if (s_routeModes.Contains(LinkMode))
            {
                // Re-construct the path list from the other paths and the current path
                ActionPathListValueEventArgs pathCtrlValue = new ActionPathListValueEventArgs(
                    ActionPathListValueEventArgs.ValueAction.Replace, _nextCopyIds.Concat(new PathListValueEventArgs.PathId[] { CurrentPathId }).ToList());

                m_pathListControl.Send(pathCtrlValue);
            }
            else
            {
                // Clear path list
                ActionPathListValueEventArgs pathCtrlValue = new ActionPathListValueEventArgs(
                    ActionPathListValueEventArgs.ValueAction.Replace, new List<PathListValueEventArgs.PathId>());

                m_pathListControl.Send(pathCtrlValue);
            }

            // Chaining is reset on every mode change, so the next added path joins the other paths
            // unless there is no current path yet.
            m_chainSourcesTogether = false;


            switch (LinkMode)
            {
                case PathLinkMode.Disabled:
                    ClearPathList();
                    break;

                case PathLinkMode.Copy:
                    SetSwitchColour(SourcePathColour);
                    SetSwitchColour(SelectedSourcePathColour, CurrentPathId);
                    break;

                case PathLinkMode.QuickLink:
                case PathLinkMode.LinkFastSetup:
                    // In routing modes the last prepare data is applied again, because
                    // PrepareSwitchesFromControl only stores it while linking is not routing.
                    if (_savedPreparedSwitchStatus != null)
                    {
                        base.PrepareSwitchesFromControl(_savedPreparedSwitchStatus);
                    }

                    SetSwitchColour(RoutePathColour);
                    SetSwitchColour(SelectedRoutePathColour, CurrentPathId);
                    break;
            }

            // When linking starts in a copy mode, the path last seen on the selected path control
            // becomes the first path. It becomes current because no current path is set at that
            // point.
            if (ePreviousMode == PathLinkMode.Disabled && _controlSelected != null && 
                s_copyModes.Contains(LinkMode))
            {
                RequestAddPath(_controlSelected.Regularity, _controlSelected.Regular);
            }

            // The switches are refreshed after the colours are set, so the state shown matches the
            // new mode and the new path set.
            RefreshState();
        }        

        /// <summary>
        /// Regenerate the list of source (controlled by the link mode for routing and the select mode for single path)
        /// </summary>
        private void RebuildMultiSelect()
        {
            // Page, bank and layer gathering all filter by the current path's regularity, so there
            // is nothing to gather without a current path.
            if (CurrentPathId.Regularity == AssignerRegularity.NotSet)
            {
                return;
            }

            // Select mode is cleared before gathering, because each gathered path goes through
            // RequestAddPath, which could otherwise rebuild again through ReceivePathId.
            PathSelectMode pathSelect = SelectMode;
            SelectMode = PathSelectMode.None;

            // Chaining is switched off while gathering so that every gathered path joins the other
            // paths instead of replacing the current path one after another. The saved value is
            // put back afterwards.
            bool bMultiSelectRestore = m_chainSourcesTogether;
            m_chainSourcesTogether = false;

            switch (pathSelect)
            {
                // Gather all paths on the page
                case PathSelectMode.PathsAll:
                    AddPagePaths();
                    break;

                // Gather all paths of the banks on the tile
                case PathSelectMode.BanksLocal:
                    AddBankPaths();
                    break;

                // Gather all paths of the layers on the tile
                case PathSelectMode.LayersLocal:
                    AddLayerPaths();
                    break;
            }

            m_chainSourcesTogether = bMultiSelectRestore;
        }

        /// <summary>
        /// The select mode is page level, include all controlled path lines in our list
        /// </summary>
        private void AddPagePaths()
        {
            IEnumerable<int> currentPaths = PathNumMapViewer.TheViewer.GetVisibleRegulars(CurrentPathId.Regularity);

            foreach (int iRegular in currentPaths)
            {
                RequestAddPath(CurrentPathId.Regularity, iRegular);
            }
        }

        /// <summary>
        /// The select mode is layer level, include the paths of all layers on the tile
        /// </summary>
        private void AddLayerPaths()
        {
            if (_activeLayerMetadata != null)
            {
                IEnumerable<RegularAndRegularity> layerRegularAndRegulars = _activeLayerMetadata
                    .Where(x => x.LayerOnTile)
                    .SelectMany(m => m.Banks
                        .SelectMany(n => n.Regulars));

                IEnumerable<RegularAndRegularity> validSources = layerRegularAndRegulars
                    .Where(IsLayerPathOfCurrentRegularity)
                    .Distinct();

                foreach (RegularAndRegularity source in validSources)
                {
                    RequestAddPath(source.Regularity, source.Regular);
                }
            }
        }

        /// <summary>
        /// Include the paths of all banks on the tile
        /// </summary>
        private void AddBankPaths()
        {
            if (_activeLayerMetadata != null)
            {
                IEnumerable<RegularAndRegularity> layerRegularAndRegulars = _activeLayerMetadata
                    .SelectMany(m => m.Banks
                        .Where(n => n.BankOnTile)
                        .SelectMany(n => n.Regulars));

                IEnumerable<RegularAndRegularity> validCopyTargets = layerRegularAndRegulars
                    .Where(IsBankPathOfCurrentRegularity)
                    .Distinct();

                foreach (RegularAndRegularity source in validCopyTargets)
                {
                    RequestAddPath(source.Regularity, source.Regular);
                }
            }
        }

        /// <summary>
        /// Send an autosection copy command from the current path to the other paths
        /// </summary>
        /// <param name="autoSections"></param>
        private void CopyAutoSections(IEnumerable<AutoSection> autoSections)
        {
            // Without a current path there is no source to copy from. Duplicate autosections are
            // dropped before sending.
            if (CurrentPathId.Regularity == AssignerRegularity.NotSet)
            {
                return;
            }

            // No point sending the autosection copy command if we have no autosection data so just exit
            List<AutoSection> autoSectionList = autoSections.Distinct().ToList();
            // An empty autosection set sends nothing. An empty target list still sends one
            // command.
            if (autoSectionList.Count == 0)
            {
                return;
            }

            RegularityRegularValueEventArgs source = new RegularityRegularValueEventArgs(CurrentPathId.Regularity, CurrentPathId.Regular);

            List<RegularityRegularValueEventArgs> sources = _nextCopyIds
                .Select(x => new RegularityRegularValueEventArgs(x.Regularity, x.Regular))
                .ToList();

            ChannelCopyParamsValueEventArgs autoSectionValue = new ChannelCopyParamsValueEventArgs(autoSectionList);

            _autoSectionCopy_ctrl.Send(new ChannelCopyBatchCmdAssignerArgs(source, sources, autoSectionValue));
        }

        /// <summary>
        /// Send bus feed copy commands from the current path to each of the other bus paths
        /// </summary>
        /// <param name="assignerRegularities"></param>
        private void CopyBusFeeds(IEnumerable<AssignerRegularity> assignerRegularities)
        {
            // Without a current path there is no source for the feeds.
            if (CurrentPathId.Regularity == AssignerRegularity.NotSet)
            {
                return;
            }

            // Nothing to do
            AssignerRegularity[] aClickedRegularity = assignerRegularities.Distinct().ToArray();
            if (aClickedRegularity.Length == 0)
            {
                return;
            }

            // Only other paths whose regularity is a bus routing destination receive feeds. The
            // current path is never a target.
            IEnumerable<PathListValueEventArgs.PathId> valueParams = _nextCopyIds.Where(x => x.Regularity != AssignerRegularity.NotSet && PathRegularityConfig.IsBusRoutingDest(x.Regularity));

            // Issue the bus feed copy command for each of the bus paths we have
            foreach (PathListValueEventArgs.PathId valueParam in valueParams)
            {
                AssignerRegularity targetRegularity = valueParam.Regularity;

                // For each target, only the clicked regularities that have crosspoint control to
                // that bus are sent. One command is sent per target and regularity pair, so 2
                // buses and 3 matching regularities give 6 commands.
                IEnumerable<AssignerRegularity> toCopy = aClickedRegularity.Where(x => PathRegularityConfig.HasCrosspointControlToBusRegularity(x, targetRegularity));

                foreach (AssignerRegularity subPathRegulariy in toCopy)
                {
                    _busFeedCopy_ctrl.Send(new BusFeedCopyCmdValueEventArgs(subPathRegulariy, CurrentPathId.Regularity, CurrentPathId.Regular, valueParam.Regularity, valueParam.Regular));
                }
            }
        }

        /// <summary>
        /// A decomposed path list wants a path adding
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        protected override void RequestAddPath(AssignerRegularity regularity, int regular)
        {
            // If we are switched off OR
            if (LinkMode == PathLinkMode.Disabled ||

                // OR we are routing
                (LinkMode == PathLinkMode.LinkFastSetup || LinkMode == PathLinkMode.QuickLink) && 

                // AND CurrentPathId is valid
                CurrentPathId.Regularity != AssignerRegularity.NotSet && 
                
                // AND the CurrentPathId does not match the regularity
                regularity != CurrentPathId.Regularity)

            {
                // Don't trigger an update for an incompatible regularity
                return;
            }

            // Slave regularities pass the mode check but are never added as paths.
            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                // Nothing more to do
                return;
            }

            PathListValueEventArgs.PathId id = 
                new PathListValueEventArgs.PathId(regularity, regular);

            // Two ways in: with chaining on, the old current path is pushed onto the other paths
            // and the new one becomes current (taken out of the other paths; the current path
            // itself is left as it is); with no current path, the first path added simply
            // becomes current. Otherwise the path only joins the other paths, skipping duplicates
            // and the current path itself.
            if (m_chainSourcesTogether || CurrentPathId.Regularity == AssignerRegularity.NotSet)
            {
                if (!CurrentPathId.Equals(id))
                {
                    _nextCopyIds.Remove(id);

                    if (CurrentPathId.Regularity != AssignerRegularity.NotSet)
                    {
                        _nextCopyIds.Add(CurrentPathId);
                    }

                    ReceivePathId(id);
                }
            }
            else if (!_nextCopyIds.Contains(id))
            {
                if (!CurrentPathId.Equals(id))
                {
                    _nextCopyIds.Add(id);
                }
            }

            // The base path list is only told about additions while routing. In source path mode
            // the list is held only here.
            if (s_routeModes.Contains(LinkMode))
            {
                base.RequestAddPath(regularity, regular);
            }

            RefreshState();
        }

        /// <summary>
        /// A decomposed path list wants a path removing
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        protected override void RequestRemovePath(AssignerRegularity regularity, int regular)
        {
            // With linking off the lists are already empty, so there is nothing to remove.
            if (LinkMode == PathLinkMode.Disabled)
            {
                return;
            }

            if (CurrentPathId.Regularity == regularity && 
                CurrentPathId.Regular == regular)
            {
                // The last other path is promoted to current before being removed from the list,
                // so the list never holds the current path. With an empty list LastOrDefault
                // yields the default id, which leaves no current path.
                ReceivePathId(_nextCopyIds.LastOrDefault());

                _nextCopyIds.Remove(CurrentPathId);

                // Chaining stays on only while other paths remain to be promoted by a later
                // removal.
                m_chainSourcesTogether = _nextCopyIds.Count > 0;
            }
            else
            {
                // Removing a path that is not in the list has no effect.
                _nextCopyIds.Remove(new PathListValueEventArgs.PathId(regularity, regular));

                if (_nextCopyIds.Count == 0)
                {
                    m_chainSourcesTogether = false;
                }
            }

            if (s_routeModes.Contains(LinkMode))
            {
                base.RequestRemovePath(regularity, regular);
            }

            RefreshState();
        }

        /// <summary>
        /// We just got all the items of a path list from GUI and so we display our selected paths
        /// </summary>
        /// <param name="activePathIds"></param>
        protected override void UpdateSwitchesFromControl(IEnumerable<PathListValueEventArgs.PathId> activePathIds)
        {
            // Outside routing modes, GUI list updates are ignored so they do not overwrite the
            // switches driven by RefreshState.
            if (s_routeModes.Contains(LinkMode))
            {
                base.UpdateSwitchesFromControl(activePathIds);
            }
        }

        /// <summary>
        /// We just got the prepare data of a path list from GUI, keep it and apply it when routing
        /// </summary>
        /// <param name="prepareData"></param>
        protected override void PrepareSwitchesFromControl(PrepareEventArgs prepareData)
        {
            // The data is always stored, so it can be reapplied when a routing mode is entered
            // later.
            _savedPreparedSwitchStatus = prepareData;

            if (s_routeModes.Contains(LinkMode))
            {
                base.PrepareSwitchesFromControl(prepareData);
            }
        }

        /// <summary>
        /// Set the path id as the one that we select from a decomposed path list
        /// </summary>
        /// <param name="id"></param>
        private void ReceivePathId(PathListValueEventArgs.PathId id)
        {
            // First repaint the old path
            if (LinkMode == PathLinkMode.Copy)
            {
                // The old current path is first painted back to the normal colour for the mode,
                // and only then is the new one highlighted.
                SetSwitchColour(SourcePathColour, CurrentPathId);
            }
            else if (LinkMode == PathLinkMode.QuickLink || LinkMode == PathLinkMode.LinkFastSetup)
            {
                SetSwitchColour(RoutePathColour, CurrentPathId);
            }

            CurrentPathId = id;

            // Rebuilding uses the new path's regularity for page, bank and layer gathering.
            RebuildMultiSelect();

            // Temporary feedback of new path
            if (LinkMode == PathLinkMode.Copy)
            {
                SetSwitchColour(SelectedSourcePathColour, CurrentPathId);
            }
            else if (LinkMode == PathLinkMode.QuickLink || LinkMode == PathLinkMode.LinkFastSetup)
            {
                SetSwitchColour(SelectedRoutePathColour, CurrentPathId);
            }
        }

        /// <summary>
        /// Clear the current path and all other paths
        /// </summary>
        private void ClearPathList()
        {
            _nextCopyIds.Clear();

            // The list is emptied first, so receiving the default id leaves no paths at all.
            ReceivePathId(s_defaultPathId);

            ActionPathListValueEventArgs pathCtrlValue = new ActionPathListValueEventArgs(
                ActionPathListValueEventArgs.ValueAction.Replace, new List<PathListValueEventArgs.PathId>());

            m_pathListControl.Send(pathCtrlValue);

            RefreshState();
        }

        /// <summary>
        /// Refresh the enabled / single colour from the current multi-select state
        /// </summary>
        private void RefreshState()
        {
            // When linking is off, every switch shows unselected.
            if (LinkMode == PathLinkMode.Disabled)
            {
                SetSwitchState(false);
                return;
            }

            if (s_multiSelectModes.Contains(LinkMode))
            {
                // In source path mode the switches show the other paths plus the current path. The
                // current path is set separately because the list never contains it.
                base.UpdateSwitchesFromControl(_nextCopyIds);

                SwitchFunctionForPath(CurrentPathId)?.SetSwitchState(true);
            }
        }

        /// <summary>
        /// Filter for bank paths that have the regularity of the current path
        /// </summary>
        /// <param name="regularAndRegular"></param>
        /// <returns></returns>
        private bool IsBankPathOfCurrentRegularity(RegularAndRegularity regularAndRegular)
        {
            return regularAndRegular.Regularity == CurrentPathId.Regularity;
        }

        /// <summary>
        /// Filter for layer paths that have the regularity of the current path
        /// </summary>
        /// <param name="regularAndRegular"></param>
        /// <returns></returns>
        private bool IsLayerPathOfCurrentRegularity(RegularAndRegularity regularAndRegular)
        {
            return regularAndRegular.Regularity == CurrentPathId.Regularity;
        }

        /// <summary>
        /// Assigner function that detects an autosection packet
        /// </summary>
        private class ChannelCopyReceiverFunction : AssignerFunction
        {
            /// <summary>
            /// Delegate function to be called upon detecting an autosection packet
            /// </summary>
            private readonly Action<IEnumerable<AutoSection>> m_copyChannelDelegate;

            /// <summary>
            /// See <see cref="AssignerFunction"/> constructor
            /// </summary>
            /// <param name="functionId"></param>
            /// <param name="copyChannelDelegate"></param>
            public ChannelCopyReceiverFunction(FunctionId functionId, 
                Action<IEnumerable<AutoSection>> copyChannelDelegate) 
                : base(functionId, DisplayAs.DisplayAsNothing)
            {
                m_copyChannelDelegate = copyChannelDelegate;
            }

            protected override void Input(ValueEventArgs e)
            {
                ChannelCopyParamsValueEventArgs channelCopyValue = e as ChannelCopyParamsValueEventArgs;

                // Packets of any other type are ignored.
                if (channelCopyValue != null && m_copyChannelDelegate != null)
                {
                    m_copyChannelDelegate(channelCopyValue.AutoSections);
                }
            }
        }

        /// <summary>
        /// Assigner function that detects a bus feed copy packet
        /// </summary>
        private class BusFeedCopyReceiverFunction : AssignerFunction
        {
            /// <summary>
            /// Delegate function to be called upon detecting a bus feed copy packet
            /// </summary>
            private readonly Action<IEnumerable<AssignerRegularity>> m_copyFmValue;

            /// <summary>
            /// See <see cref="AssignerFunction"/> constructor
            /// </summary>
            /// <param name="functionId"></param>
            /// <param name="copyFmDelegate"></param>
            public BusFeedCopyReceiverFunction(FunctionId functionId,
                Action<IEnumerable<AssignerRegularity>> copyFmDelegate)
                : base(functionId, DisplayAs.DisplayAsNothing)
            {
                m_copyFmValue = copyFmDelegate;
            }

            protected override void Input(ValueEventArgs e)
            {
                BusFeedCopyBatchParamsValueEventArgs copyFmValue = e as BusFeedCopyBatchParamsValueEventArgs;

                // Packets of any other type are ignored.
                if (copyFmValue != null && m_copyFmValue != null)
                {
                    m_copyFmValue(copyFmValue.AssignerRegularities);
                }
            }
        }
    }
}
