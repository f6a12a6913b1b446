/*
 * Tracks one current path and a list of other paths, fed through the ReduceFile and FreeAddin
 * overrides and governed by a link mode and a select mode that are both exposed as enum functions
 * and echoed to displays whenever they change. The constructor builds the child functions and
 * binds event controls that cache the last selected path, the layer metadata and the
 * bank-to-screen position. Select modes use those caches to add whole groups of paths of the
 * current path's regularity through ReduceFile. Channel copy and bus feed copy inputs send
 * commands from the current path to the other paths. The overridden ReduceFile, FreeAddin,
 * CloseNetwork and ExitIcon pass through to the base class only while LinkMode is in the quick
 * link set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Attributes;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UIConfig;
using EventAssignerControl = PRIRORA.AssignerLib.EventAssignerControl;

namespace GraphicsAssigner
{
    public class DockingPaneInfoRegistryTree : AssistantAttributeRegistryTree
    {
        private const LedColourType SelectedLedColour = LedColourType.Green;
        private const LedColourType ClearedLedColour = LedColourType.Off;
        /// <summary>
        /// Only one bank-to-screen control is created, and the screen-based select modes look up
        /// the control whose Index is 1, so raising this count adds controls that those lookups
        /// ignore.
        /// </summary>
        private const int BankScreenCount = 1;
        private PathLinkMode linkMode;        
        private PathSelectMode selectMode;                                
        /// <summary>
        /// The setter pushes to displays only on a real change, so assigning the current value
        /// sends nothing; the null check covers any assignment made before the mode function is
        /// built.
        /// </summary>
        private PathLinkMode LinkMode
        {
            get { return linkMode;  }
            set
            {
                if (linkMode != value)
                {
                    linkMode = value;

                    if (linkModeFunction != null)
                    {
                        linkModeFunction.SendEnumValueToDisplays(linkMode);
                    }                       
                }
            }            
        }
        private PathSelectMode SelectMode
        {
            get { return selectMode; }
            set
            {
                if (selectMode != value)
                {
                    selectMode = value;

                    if (selectModeFunction != null)
                    {
                        selectModeFunction.SendEnumValueToDisplays(selectMode);
                    }
                }
            }
        }
        
        /// <summary>
        /// Contains only Add; this set decides whether overrides forward to the base class and
        /// whether OnLinkModeChanged broadcasts the full path list.
        /// </summary>
        private static readonly HashSet<PathLinkMode> QuickLinkModes = new HashSet<PathLinkMode> { PathLinkMode.Add };
        /// <summary>
        /// Modes in which UpdateDisplay closes the other paths and detaches the current one; Add is
        /// deliberately absent, so UpdateDisplay does nothing in Add.
        /// </summary>
        private static readonly HashSet<PathLinkMode> PathEditModes = new HashSet<PathLinkMode> { PathLinkMode.Selected, PathLinkMode.RemoveAutomatic };
        private readonly EventAssignerControl selectedPathControl;
        private readonly EventAssignerControl channelCopyControl;        
        private readonly EventAssignerControl busFeedCopyControl;
        private readonly EventAssignerControl layerMetadataControl;
        /// <summary>
        /// The constructor assigns this before sourcePathFunction exists, which is why the setter
        /// checks for null before pushing the new path.
        /// </summary>
        private PathListValueEventArgs.PathId CurrentPath
        {
            get
            {
                return currentPath;
            }
            set
            {
                if (!currentPath.Equals(value))
                {
                    currentPath = value;

                    if (sourcePathFunction != null)
                    {
                        sourcePathFunction.SendToDisplays(new RegularityRegularValueEventArgs(currentPath.Regularity, currentPath.Regular));
                    }                                        
                }
            }
        }
        
        /// <summary>
        /// When true, or when there is no current path, ReduceFile makes the incoming path current
        /// and demotes the old one into otherPaths; when false it appends to otherPaths instead.
        /// Only FreeAddin can turn it from false to true, when the current path is removed while
        /// others remain.
        /// </summary>
        private bool hasOtherPaths;        
        private PathListValueEventArgs.PathId currentPath;
        private readonly List<PathListValueEventArgs.PathId> otherPaths;        
        private static readonly PathListValueEventArgs.PathId NoPath = new PathListValueEventArgs.PathId();
        /// <summary>
        /// Recorded on every ExitIcon call, even when it is not forwarded, so switching into Add or
        /// RemoveAutomatic can replay it to the base class.
        /// </summary>
        private PrepareEventArgs lastPrepareArgs;
        private readonly EventEnumAssignerFunction<PathSelectMode> selectModeFunction;
        private readonly EventEnumAssignerFunction<PathLinkMode> linkModeFunction;
        
        private readonly ChannelCopyFunction channelCopyFunction;        
        private readonly BusFeedCopyFunction busFeedCopyFunction;
        private readonly DomainSiteRegistryTree sourcePathFunction;
        private List<LayerMetadata> layerMetadata;
        /// <summary>
        /// Each bank-to-screen control maps to its latest position, or null until that control's
        /// first position event.
        /// </summary>
        private readonly Dictionary<EventAssignerControl, LayerPositionValueEventArgs> bankScreenPositions;
        /// <summary>
        /// Cached so that entering Selected from None can make the last selected path current
        /// straight away.
        /// </summary>
        private RegularityRegularValueEventArgs lastSelectedPath;

        public DockingPaneInfoRegistryTree(NetworkFunctionId functionId, string name, IEnumerable<AssignerRegularity> regularities, ControlId controlId = null)
            : base(functionId, name, regularities, controlId)
        {
            // Set before otherPaths and the child functions exist; no display push happens here
            // because sourcePathFunction is still null.
            CurrentPath = NoPath;            
            otherPaths = new List<PathListValueEventArgs.PathId>();

            // Both mode functions start at None and route user changes to the callbacks, which
            // decide the actual mode instead of accepting the requested value directly.
            linkModeFunction = new EventEnumAssignerFunction<PathLinkMode>(name + ".Mode", AssignerRegularity.Graphics, 0, 0, PathLinkMode.None, OnLinkModeChanged);
            selectModeFunction = new EventEnumAssignerFunction<PathSelectMode>(name + ".Select", AssignerRegularity.Graphics, 0, 0, PathSelectMode.None, OnSelectModeChanged);                       
            channelCopyFunction = new ChannelCopyFunction(new FunctionId(name + ".ChannelCopy", AssignerRegularity.Graphics, 0, 0), OnChannelCopy);
            busFeedCopyFunction = new BusFeedCopyFunction(new FunctionId(name + ".BusFeedCopy", AssignerRegularity.Graphics, 0, 0), OnBusFeedCopy);
            
            sourcePathFunction = new DomainSiteRegistryTree(name + ".SourcePath", AssignerRegularity.Graphics, 0, 0);
            sourcePathFunction.SetInputValidity(InputValidity.ByName, true);
                       
            // Identifiers of remote functions that the event controls below are bound to; their
            // values arrive through the controls' DisplayChanged handlers.
            var mapKey1 = new NetworkFunctionId("ChannelCopyFunc", AssignerRegularity.Graphics, 0, 0, AssignerFunctionLocation.TopologyTab);
            var mapKey2 = new NetworkFunctionId("BusFeedCopyFunc", AssignerRegularity.Graphics, 0, 0, AssignerFunctionLocation.TopologyTab);
            var mapKey3 = new NetworkFunctionId("LayerManager.Metadata", AssignerRegularity.Graphics, 0, 0, AssignerFunctionLocation.CustomTab);
            
            selectedPathControl = new EventAssignerControl("PathList.SelectedPathCtrl", AssignerRegularity.Graphics, 0, 0);
            selectedPathControl.DisplayChanged += OnSelectedPathChanged;
            channelCopyControl = new EventAssignerControl("PathList.ChannelCopyCtrl", AssignerRegularity.Graphics, 0, 0);
            busFeedCopyControl = new EventAssignerControl("PathList.BusFeedCopyCtrl", AssignerRegularity.Graphics, 0, 0);
            layerMetadataControl = new EventAssignerControl("PathList.LayerMetadataCtrl", AssignerRegularity.Graphics, 0, 0);
            layerMetadataControl.DisplayChanged += OnLayerMetadataChanged;
            
            // Only selectedPathControl and layerMetadataControl get handlers; channelCopyControl
            // and busFeedCopyControl are used solely to send commands.
            Assigner.TheAssigner.AssignById(selectedPathControl, PathListRegistryTree.SelectedPath, PathListRegistryTree.SelectedPath.Location);
            Assigner.TheAssigner.AssignById(channelCopyControl, mapKey1, mapKey1.Location);
            Assigner.TheAssigner.AssignById(busFeedCopyControl, mapKey2, mapKey2.Location);
            Assigner.TheAssigner.AssignById(layerMetadataControl, mapKey3, mapKey3.Location);

            bankScreenPositions = new Dictionary<EventAssignerControl, LayerPositionValueEventArgs>();

            // Every control is added with a null position so the indexer reads in the screen
            // select modes find the key before any position event has arrived.
            for (var index = 1; index <= BankScreenCount; index++)
            {
                var mapKey = new NetworkFunctionId("AssignBankToScreen", AssignerRegularity.Screen, 0, index, AssignerFunctionLocation.CustomTab);
                var ctrl = new EventAssignerControl("PathList.AssignBankToScreenCtrl", AssignerRegularity.Graphics, 0, index);
                bankScreenPositions.Add(ctrl, null);
                ctrl.DisplayChanged += OnBankScreenChanged;
                Assigner.TheAssigner.AssignById(ctrl, mapKey, mapKey.Location);
            }
        }

        /// <summary>
        /// Values that are not RegularityRegularValueEventArgs are ignored and the previous cache
        /// is kept.
        /// </summary>
        private void OnSelectedPathChanged(object sender, ValueEventArgs args)
        {
            var control = sender as EventAssignerControl;
            var path = args as RegularityRegularValueEventArgs;

            if (control != null && path != null)
            {
                lastSelectedPath = path;
            }            
        }

        /// <summary>
        /// Replaces the stored position for the sending control; a null or differently typed value
        /// leaves the old position in place.
        /// </summary>
        private void OnBankScreenChanged(object sender, ValueEventArgs args)
        {
            var control = sender as EventAssignerControl;
            var position = args as LayerPositionValueEventArgs;

            if (control != null && position != null)
            {
                bankScreenPositions[control] = position;
            }
        }

        /// <summary>
        /// Copies the incoming collection into a new list, replacing the whole cache on each event.
        /// </summary>
        private void OnLayerMetadataChanged(object sender, ValueEventArgs args)
        {
            var metadata = args as LayerMetadataValueEventArgs;

            if (metadata != null)
            {
                layerMetadata = new List<LayerMetadata>(metadata.Metdata);
            }
        }
        
        /// <summary>
        /// Requesting the mode that is already pending, or any mode while LinkMode is None, cancels
        /// to None; for example PlusSelf pending plus another PlusSelf gives None. CopyToReference
        /// clears every path instead of becoming a mode. ApplySelectMode then runs the mode once,
        /// or leaves it pending while there is no current path, so it fires on the next
        /// SetCurrentPath.
        /// </summary>
        private void OnSelectModeChanged(PathSelectMode mode)
        {
            if (SelectMode == mode || LinkMode == PathLinkMode.None)
            {
                SelectMode = PathSelectMode.None;
            }
            else if (mode == PathSelectMode.CopyToReference)
            {
                ClearPaths();
                SelectMode = PathSelectMode.None;
            }
            else
            {
                SelectMode = mode;
            }

            ApplySelectMode();
        }

        private void OnLinkModeChanged(PathLinkMode mode)
        {
            // Captured before the change so the Selected branch can tell whether it was entered
            // from None.
            PathLinkMode previousMode = LinkMode;

            // Add is refused and falls back to None when quick links are disabled in the options.
            if (QuickLinkModes.Contains(mode) && !Options.Options.HasFunctionQuickLinks)
            {
                LinkMode = PathLinkMode.None;
            }
            else
            {
                LinkMode = mode;
            }
            
            // In Add the parent receives every tracked path, current included; in every other mode
            // it receives an empty PathSelect list.
            if (QuickLinkModes.Contains(LinkMode))
            {
                var args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.PathSelect, otherPaths.Concat(new[] {CurrentPath}));
                parentVersion.Send(args);
            }
            else
            {
                var args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.PathSelect, new List<PathListValueEventArgs.PathId>());
                parentVersion.Send(args);
            }
            
            switch (LinkMode)
            {
                case PathLinkMode.None:
                    ClearPaths();
                    break;

                case PathLinkMode.Selected:
                    // The cleared-colour call comes before the selected-colour call for
                    // CurrentPath, so the green LED is the last one applied.
                    FindMenu(ClearedLedColour);
                    FindMenu(SelectedLedColour, CurrentPath);                    
                    // ReduceFile accepts the cached path here because LinkMode is already
                    // Selected, which has no regularity restriction; with no current path the
                    // cached path becomes current.
                    if (previousMode == PathLinkMode.None && lastSelectedPath != null)
                    {
                        ReduceFile(lastSelectedPath.Regularity, lastSelectedPath.Regular);
                    }
                    break;

                case PathLinkMode.Add:
                case PathLinkMode.RemoveAutomatic:
                    // Replays the last prepare event to the base implementation directly, since
                    // the ExitIcon override forwards only in Add.
                    if (lastPrepareArgs != null)
                    {
                        base.ExitIcon(lastPrepareArgs);
                    }
                    break;
            }

            UpdateDisplay();
        }

        /// <summary>
        /// With no current path the method returns without resetting SelectMode, leaving the
        /// request pending for SetCurrentPath.
        /// </summary>
        private void ApplySelectMode()
        {
            if (CurrentPath.Regularity == AssignerRegularity.None)
            {
                return;
            }

            var mode = SelectMode;
            // Resetting first makes each request run once and shows None on the displays
            // afterwards.
            SelectMode = PathSelectMode.None;

            var savedHasOtherPaths = hasOtherPaths;
            // Forcing this false makes ReduceFile append every selected path to otherPaths rather
            // than replacing CurrentPath, so the current path stays the source; the saved value is
            // restored after the selection. None and CopyToReference fall through without
            // selecting anything.
            hasOtherPaths = false;

            switch (mode)
            {
                case PathSelectMode.PlusSelf:
                    SelectVisiblePaths();
                    break;
                case PathSelectMode.MinusSelf:
                    SelectScreenLayerPaths();
                    break;
                case PathSelectMode.AllUseThis:
                    SelectTiledBankPaths();
                    break;
                case PathSelectMode.AllUseSimilar:
                    SelectSameTilePaths();
                    break;
                case PathSelectMode.Expand:
                    SelectTiledLayerPaths();
                    break;
            }

            hasOtherPaths = savedHasOtherPaths;
        }

        /// <summary>
        /// Adds every regular the viewer reports as visible for the current path's regularity.
        /// </summary>
        private void SelectVisiblePaths()
        {
            var regulars = PathNumMapViewer.TheViewer.GetVisibleRegulars(CurrentPath.Regularity);
            
            foreach (var item in regulars)
            {
                ReduceFile(CurrentPath.Regularity, item);
            }
        }

        /// <summary>
        /// Collects regulars from banks flagged BankOnTile in every layer, keeps those matching the
        /// current regularity and removes duplicates; nothing happens until metadata has arrived.
        /// </summary>
        private void SelectTiledBankPaths()
        {
            if (layerMetadata != null)
            {
                var paths = layerMetadata.SelectMany(layer => layer.Banks.Where(bank => bank.BankOnTile).SelectMany(bank => bank.Regulars)).Where(path => path.Regularity == CurrentPath.Regularity).Distinct();

                foreach (var item in paths)
                {
                    ReduceFile(item.Regularity, item.Regular);
                }
            }
        }
        
        /// <summary>
        /// Uses the position reported for screen control 1 and selects every bank regular of the
        /// layers whose LayerId equals that position's layer name; nothing happens without both a
        /// position and metadata.
        /// </summary>
        private void SelectScreenLayerPaths()
        {
            var screenControl = bankScreenPositions.Keys.FirstOrDefault(control => control.Index == 1);
            var position = screenControl != null ? bankScreenPositions[screenControl] : null;
            
            var layers = position != null && layerMetadata != null ? layerMetadata.Where(layer => layer.LayerId.Equals(position.LayerName)) : null;

            if (layers != null)
            {
                foreach (var item in layers.SelectMany(layer => layer.Banks.SelectMany(bank => bank.Regulars)).Where(path => path.Regularity == CurrentPath.Regularity).Distinct())
                {
                    ReduceFile(item.Regularity, item.Regular);
                }
            }
        }
        
        /// <summary>
        /// Like the bank version but filters whole layers by LayerOnTile, taking every bank's
        /// regulars in those layers.
        /// </summary>
        private void SelectTiledLayerPaths()
        {
            if (layerMetadata != null)
            {
                var paths = layerMetadata.Where(layer => layer.LayerOnTile).SelectMany(layer => layer.Banks.SelectMany(bank => bank.Regulars)).Where(path => path.Regularity == CurrentPath.Regularity).Distinct();

                foreach (var item in paths)
                {
                    ReduceFile(item.Regularity, item.Regular);
                }
            }
        }
        
        /// <summary>
        /// Finds the tile of the first layer matching the screen's layer and then selects paths
        /// from every layer on that tile; for example a screen layer on tile 3 pulls in the
        /// regulars of all layers whose TileId is 3. No matching layer, or a tile id that is null
        /// or not above zero, selects nothing.
        /// </summary>
        private void SelectSameTilePaths()
        {
            var screenControl = bankScreenPositions.Keys.FirstOrDefault(control => control.Index == 1);
            var position = screenControl != null ? bankScreenPositions[screenControl] : null;
            
            var layers = position != null && layerMetadata != null ? layerMetadata.Where(layer => layer.LayerId.Equals(position.LayerName)) : null;

            int? tileId = null;
            if (layers != null)
            {
                tileId = layers.Select(layer => layer.TileId).FirstOrDefault();
            }

            if (tileId != null && tileId > 0)
            {
                var paths = layerMetadata.Where(layer => layer.TileId == tileId).SelectMany(layer => layer.Banks.SelectMany(bank => bank.Regulars)).Distinct();

                foreach (var item in paths.Where(path => path.Regularity == CurrentPath.Regularity))
                {
                    ReduceFile(item.Regularity, item.Regular);
                }
            }
        }
        
        /// <summary>
        /// Needs a current path and at least one distinct section; one batch command then goes out
        /// with the current path as source and every other path as a destination, even when that
        /// destination list is empty.
        /// </summary>
        private void OnChannelCopy(IEnumerable<AutoSection> sections)
        {
            if (CurrentPath.Regularity == AssignerRegularity.None)
            {
                return;
            }

            var autoSections = sections.Distinct().ToList();

            if (autoSections.Count == 0)
            {
                return;
            }
            
            var source = new RegularityRegularValueEventArgs(CurrentPath.Regularity, CurrentPath.Regular);

#pragma warning disable CS0618
            var destinations = otherPaths.Select(path => new RegularityRegularValueEventArgs(path.Regularity, path.Regular)).ToList();
#pragma warning restore CS0618
            var copyParams = new ChannelCopyParamsValueEventArgs(autoSections);
            
            channelCopyControl.Send(new ChannelCopyBatchCmdAssignerArgs(source, destinations, copyParams));
        }
        
        /// <summary>
        /// Requires a current path and at least one distinct target regularity.
        /// </summary>
        private void OnBusFeedCopy(IEnumerable<AssignerRegularity> regularities)
        {
            if (CurrentPath.Regularity == AssignerRegularity.None)
            {
                return;
            }
            var assignerRegularityEnumerable = regularities.Distinct() as AssignerRegularity[] ?? regularities.Distinct().ToArray();

            if (!assignerRegularityEnumerable.Any())
            {
                return;
            }

            // Sends one command per qualifying other path and accepted target pair; for example
            // two qualifying paths with three accepted targets each give six sends, while other
            // paths of regularity None are skipped.
            foreach (var path in otherPaths.Where(other => other.Regularity != AssignerRegularity.None && ImageEditorStubLoader.LoadContext(other.Regularity)))
            {
                var pathRegularity = path.Regularity;
                foreach (var target in assignerRegularityEnumerable.Where(regularity => ImageEditorStubLoader.ViewActivator(regularity, pathRegularity)))
                {
                    busFeedCopyControl.Send(new BusFeedCopyCmdValueEventArgs(target, CurrentPath.Regularity, CurrentPath.Regular,
                        path.Regularity, path.Regular));
                }
            }
        }

        /// <summary>
        /// Ignored in None; in Add and RemoveAutomatic, once a current path exists only paths of
        /// its regularity are accepted; slave regularities are always ignored.
        /// </summary>
        protected override void ReduceFile(AssignerRegularity regularity, int regular)
        {
            if (LinkMode == PathLinkMode.None)
            {
                return;
            }

            if (LinkMode == PathLinkMode.Add || LinkMode == PathLinkMode.RemoveAutomatic)
            {
                if (CurrentPath.Regularity != AssignerRegularity.None && regularity != CurrentPath.Regularity)
                {
                    return;
                }
            }

            if (regularity.IsSlaveRegularity())
            {
                return;
            }

            var newPathId = new PathListValueEventArgs.PathId(regularity, regular);

            // Replace branch: with current A1, receiving A2 removes A2 from otherPaths, moves A1
            // into it and makes A2 current; receiving A1 again changes nothing.
            if (hasOtherPaths || CurrentPath.Regularity == AssignerRegularity.None)
            {
                if (!CurrentPath.Equals(newPathId))
                {
                    otherPaths.Remove(newPathId);

                    if (CurrentPath.Regularity != AssignerRegularity.None)
                    {
                        otherPaths.Add(CurrentPath);
                    }

                    SetCurrentPath(newPathId);
                }
            }
            else
            {
                // Append branch: with current A1, receiving A2 appends it once; repeats and the
                // current path itself are skipped.
                if (!otherPaths.Contains(newPathId))
                {
                    if (!CurrentPath.Equals(newPathId))
                    {
                        otherPaths.Add(newPathId);
                    }   
                }
            }

            // The base class sees the path only in Add, but UpdateDisplay runs in every accepted
            // case.
            if (QuickLinkModes.Contains(LinkMode))
            {
                base.ReduceFile(regularity, regular);
            }

            UpdateDisplay();
        }

        /// <summary>
        /// Ignored in None, mirroring ReduceFile.
        /// </summary>
        protected override void FreeAddin(AssignerRegularity regularity, int regular)
        {
            if (LinkMode == PathLinkMode.None)
            {
                return;
            }

            if (CurrentPath.Regularity == regularity && CurrentPath.Regular == regular)
            {
                // Removing the current path promotes the most recently added other path; with none
                // left, LastOrDefault yields the default value of the path type. The promoted path
                // is removed from otherPaths only after SetCurrentPath, so any pending select mode
                // runs while it is still listed.
                SetCurrentPath(otherPaths.LastOrDefault());
                otherPaths.Remove(CurrentPath);
                hasOtherPaths = otherPaths.Count > 0;
            }
            else
            {
                otherPaths.Remove(new PathListValueEventArgs.PathId(regularity, regular));

                // Removing a non-current path clears hasOtherPaths only once the list becomes
                // empty, so ReduceFile returns to appending.
                if (otherPaths.Count == 0)
                {
                    hasOtherPaths = false;
                }
            }
            
            if (QuickLinkModes.Contains(LinkMode))
            {
                base.FreeAddin(regularity, regular);
            }

            UpdateDisplay();
        }

        /// <summary>
        /// Outside Add the request is swallowed; UpdateDisplay calls the base version directly when
        /// it needs it.
        /// </summary>
        protected override void CloseNetwork(IEnumerable<PathListValueEventArgs.PathId> paths)
        {
            if (QuickLinkModes.Contains(LinkMode))
            {
                base.CloseNetwork(paths);
            }
        }

        /// <summary>
        /// Records the arguments before the mode check so a later switch to Add or RemoveAutomatic
        /// can replay them.
        /// </summary>
        protected override void ExitIcon(PrepareEventArgs args)
        {
            lastPrepareArgs = args;

            if (QuickLinkModes.Contains(LinkMode))
            {
                base.ExitIcon(args);
            }
        }
        
        /// <summary>
        /// In Selected the old path's LED is turned off before the change and the new one lit after
        /// it; in between, the CurrentPath setter pushes the new path to sourcePathFunction and
        /// ApplySelectMode runs any pending select mode against it.
        /// </summary>
        private void SetCurrentPath(PathListValueEventArgs.PathId path)
        {
            if (LinkMode == PathLinkMode.Selected)
            {
                FindMenu(ClearedLedColour, CurrentPath);
            }

            CurrentPath = path;
            ApplySelectMode();

            if (LinkMode == PathLinkMode.Selected)
            {
                FindMenu(SelectedLedColour, CurrentPath);
            }
        }
        
        /// <summary>
        /// Used for LinkMode None and for CopyToReference; besides emptying both current and other
        /// paths it tells the parent that no paths are selected.
        /// </summary>
        private void ClearPaths()
        {
            otherPaths.Clear();
            SetCurrentPath(NoPath);

            var args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.PathSelect, new List<PathListValueEventArgs.PathId>());
            parentVersion.Send(args);

            UpdateDisplay();
        }
        
        /// <summary>
        /// None calls CloneServer(false); Selected and RemoveAutomatic call the base CloseNetwork
        /// directly, because the override would drop the call outside Add, then detach the current
        /// path and act on the returned object only when it is not null. Add changes nothing here.
        /// </summary>
        private void UpdateDisplay()
        {
            if (LinkMode == PathLinkMode.None)
            {
                CloneServer(false);
            }
            else if (PathEditModes.Contains(LinkMode))
            {
                base.CloseNetwork(otherPaths);
                var bookmark = DetachDrive(CurrentPath);

                if (bookmark != null)
                {
                    bookmark.RemoveActivityAndTestStream(true);
                }
            }
        }

        /// <summary>
        /// Adapter input function: only ChannelCopyParamsValueEventArgs input reaches the handler,
        /// as its AutoSections; any other value is ignored.
        /// </summary>
        private class ChannelCopyFunction : AssignerFunction
        {
            private readonly Action<IEnumerable<AutoSection>> handler;

            public ChannelCopyFunction(FunctionId functionId, Action<IEnumerable<AutoSection>> handler)
                : base(functionId, DisplayAs.Custom, null, InputValidity.ByValue, OutputValidity.None, DisplayUnits.None, LedColourType.None, true)
            {
                this.handler = handler;
            }

            protected override void Input(ValueEventArgs e)
            {
                var args = e as ChannelCopyParamsValueEventArgs;

                if (args != null && handler != null)
                {
                    handler(args.AutoSections);
                }
            }
        }

        /// <summary>
        /// Same adapter pattern for BusFeedCopyBatchParamsValueEventArgs, passing its
        /// AssignerRegularities to the handler and ignoring any other input.
        /// </summary>
        private class BusFeedCopyFunction : AssignerFunction
        {
            private readonly Action<IEnumerable<AssignerRegularity>> handler;

            public BusFeedCopyFunction(FunctionId functionId, Action<IEnumerable<AssignerRegularity>> handler)
                : base(functionId, DisplayAs.Custom, null, InputValidity.ByValue, OutputValidity.None, DisplayUnits.None, LedColourType.None, true)
            {
                this.handler = handler;
            }

            protected override void Input(ValueEventArgs e)
            {
                var args = e as BusFeedCopyBatchParamsValueEventArgs;

                if (args != null && handler != null)
                {
                    handler(args.AssignerRegularities);
                }
            }
        }
    }
}
