/*
 * Builds menu trees of soft-key functions for two option views.
 * TeltanexServiceViewOptions.IncreaseNode assembles a fixed automation tree from hard-coded
 * commands and from every pairing of an automation block with a mode. DeviceInfoViewOptions builds
 * an event-select branch from the labels of an inner DockingPaneEditorViewOptions. It creates that
 * branch lazily on first read under a lock and drops it when the inner options report a change. It
 * then forwards that change through its own UpdatedChangedEvent so listeners can read the branch
 * again.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using System;
using System.Collections.Generic;

namespace ViewModel
{
    internal sealed class TeltanexServiceViewOptions : XmlFileViewOptions
    {
        public TeltanexServiceViewOptions() : base()
        {
        }

        internal MenuListNode IncreaseNode()
        {
            // Root node returned to the caller; the two blocks below attach its Global commands
            // and Modes children in that order.
            MenuListNode actionSettings = SaveClient("Dynamic Automation");

            {
                var commands = SaveClient("Global commands");
                actionSettings.AddChild(commands);

                {
                    // Every command is a Regular soft key with zero for both numeric arguments,
                    // placed at ClickMixer except the two store-mix commands, which use TopRow.
                    var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "PressHold.AutomationEnable", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(autoEnable));

                    var newMix = new SoftKeyFunctionMenuItem("New Mix", "PressHold.AutomationNewMix", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(newMix));

                    var autoglide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(autoglide));

                    var allReplay = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(allReplay));

                    var storeMix = new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.TopRow, false);
                    commands.AddChild(new FunctionMenuListNode(storeMix));

                    var storeMixAs = new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.TopRow, false);
                    commands.AddChild(new FunctionMenuListNode(storeMixAs));

                    var setSectionStart = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(setSectionStart));

                    var clearSectionStart = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(clearSectionStart));

                    var writeOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false);
                    commands.AddChild(new FunctionMenuListNode(writeOnTouch));
                }
            }

            {
                var modes = SaveClient("Modes");
                actionSettings.AddChild(modes);

                // Each of these eight blocks becomes one submenu under Modes, in this order.
                var hasSnapping = new[]
                {
                    AutoBlock.Dynamics1,
                    AutoBlock.Input,
                    AutoBlock.Filters,
                    AutoBlock.Dynamics2,
                    AutoBlock.Sends,
                    AutoBlock.Gate,
                    AutoBlock.FaderPan,
                    AutoBlock.Buss,
                };

                var modeTypes = new[]
                {
                    AutomationMode.Manual,
                    AutomationMode.Read,
                    AutomationMode.Write,
                    AutomationMode.TouchLatch,
                    AutomationMode.TouchNoLatch,
                    AutomationMode.SnapRollback
                };

                foreach (var mode in hasSnapping)
                {
                    var modeName = mode.ToDescription();
                    var modeBlock = SaveClient(modeName);
                    // The block's description also serves as the group for every item in its
                    // submenu.
                    string group = modeName;

                    foreach (var modeType in modeTypes)
                    {
                        {
                            // The function string joins enum member names, not descriptions: block
                            // Input with mode Read gives AutomationModeInput.Read.
                            var modeItem = new SoftKeyFunctionMenuItem(modeType.ToDescription(), $"AutomationMode{mode}.{modeType}", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false, group);
                            modeBlock.AddChild(new FunctionMenuListNode(modeItem));
                        }
                    }
                    // Added after the mode loop, so each block submenu ends with seven items: the
                    // six modes, then this entry, whose function for Gate is
                    // AutomationModeGate.Snap/Rollback.
                    var snapRollbackItem = new SoftKeyFunctionMenuItem("Snap/Rollback", $"AutomationMode{mode}.Snap/Rollback", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.ClickMixer, false, group);
                    modeBlock.AddChild(new FunctionMenuListNode(snapRollbackItem));

                    // Attached only after its items are filled, so Modes never holds a partly
                    // built block.
                    modes.AddChild(modeBlock);
                }
            }

            return actionSettings;
        }
    }

    internal class DeviceInfoViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// The inner options own the labels; their change event is routed through IncreaseStore so
        /// the cached branch is dropped before listeners are told.
        /// </summary>
        public DeviceInfoViewOptions()
        {
            _metaMergedOptions = new DockingPaneEditorViewOptions();
            _metaMergedOptions.UpdatedChangedEvent += IncreaseStore;
        }

        public MenuListNode EventSelectBranch
        {
            get
            {
                lock (_readActiveObject)
                {
                    // When the inner options hold no labels, CloseTemplate leaves the field null
                    // and the getter returns null; each later read tries again.
                    if (_presetSelectBranch == null)
                    {
                        CloseTemplate();
                    }

                    return _presetSelectBranch;
                }
            }
        }

        /// <summary>
        /// Cached branch, guarded by _readActiveObject; null means not yet built or cleared by
        /// IncreaseStore.
        /// </summary>
        MenuListNode _presetSelectBranch;

        private void IncreaseStore(object sender, EventArgs e)
        {
            // Cleared under the lock, so a branch built by a reader inside the getter cannot
            // survive the clear; the next read rebuilds from the current labels.
            lock (_readActiveObject)
            {
                _presetSelectBranch = null;
            }
            // Raised after the lock is released, so a handler that reads EventSelectBranch does
            // not run inside the lock.
            NavigateTextFile();
        }

        /// <summary>
        /// Only forwards to the inner options; this class does no other work here.
        /// </summary>
        public void RebuildBookmark()
        {
            _metaMergedOptions.CleanAspect();
        }

        /// <summary>
        /// Merges the current labels into the branch, creating it on first use; a null or empty
        /// label set changes nothing.
        /// </summary>
        public void CloseTemplate()
        {
            var activeUserIdentifier = _metaMergedOptions.AllLabels;
            if (activeUserIdentifier != null && activeUserIdentifier.Count > 0)
            {
                if (_presetSelectBranch == null)
                {
                    _presetSelectBranch = SaveClient("Event Select");
                }

                foreach (var regexRegionLimit in activeUserIdentifier)
                {
                    bool count = false;
                    // Matching is by label key, so a key already present is renamed in place
                    // rather than added twice.
                    var newObjName = _presetSelectBranch.FindMenuItemWithRegular(regexRegionLimit.Key);
                    if (newObjName != null)
                    {
                        newObjName.DisplayName = regexRegionLimit.Value;
                        count = true;
                    }

                    if (!count)
                    {
                        // A new key becomes a TriggerEvent item with Report regularity, carrying
                        // the key as its numeric argument and the label text as both display name
                        // and group.
                        _presetSelectBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(regexRegionLimit.Value, "TriggerEvent", AssignerRegularity.Report, regexRegionLimit.Key, 0, AssignerFunctionLocation.ClickMixer, false, regexRegionLimit.Value)));
                    }
                }

                // The branch is replaced by the node FragmentNodeItems returns for an empty list
                // and 12, and later merges search that returned node.
                _presetSelectBranch = _presetSelectBranch.FragmentNodeItems(new List<int>(), 12);
            }
        }

        public event EventHandler UpdatedChangedEvent;

        private readonly DockingPaneEditorViewOptions _metaMergedOptions;
        /// <summary>
        /// Serializes the getter's lazy build with the clear in IncreaseStore.
        /// </summary>
        private readonly object _readActiveObject = new object();
        
        void NavigateTextFile()
        {
            UpdatedChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
