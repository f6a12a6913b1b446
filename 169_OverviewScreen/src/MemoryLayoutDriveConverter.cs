/*
 * Runs one bank column of an overview screen. It holds twelve strip view models and a
 * layer-position assigner child, tracks the current display layer and the displayed bank number,
 * and derives the column's title and visibility from them. Construction builds the strips, Load
 * creates the assigner controls under bank-numbered scopes, and MakeInitialAssignments must run
 * before AddImageAndAddCommand or DeleteComponentAndAddCommand, because both call into
 * _BankGroupAssigner. Clicking the bank arms a one-shot listener on every strip's select LED. The
 * first LED that turns on yields a layer index, which is sent through the assigner GUI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using AttachedCommandBehavior;
using PRIRORA.AssignerGroups;

namespace OverviewScreen
{
    public class MemoryLayoutDriveConverter : ContainerViewModel
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("OverviewChannelGroupViewModel", SourceLevels.Information);
        Visibility _displayVisibility;
        bool _hideWhenNotVisible;
        bool _listeningForStripSelect;
        /// <summary>
        /// When true, the title follows the layer's long bank name. ExtractDialogAndAddCommand
        /// clears it to pin a fixed name until CloseServerAndAddCommand sets it again.
        /// </summary>
        private bool _useLayerBankName;
        private bool _isBankFittedOnScreen;
        IAssignerLayer _currentLayer;
        /// <summary>
        /// Name of the last layer that was actually found. It is not updated when a lookup fails,
        /// and it is the name sent with RequestSend.
        /// </summary>
        string _previousLayerName;
        private string _title;
        private OverviewBankGroupAssigner _BankGroupAssigner;
        /// <summary>
        /// Bank number currently shown, which can differ from Number by a block offset (Number +
        /// blockSize); every naming and index calculation uses this value.
        /// </summary>
        int _displayBankNumber;
        private int _number;
        ReadOnlyObservableCollection<GroupEventArgsDriveConverter> _strips;
        private readonly LayerPositionAssignerControlViewModel _BankGuiVM;
        readonly ICommand _select;

        public MemoryLayoutDriveConverter(int bankNumber)
        {
            _useLayerBankName = true;
            // Number must be set before BuildStrips, because its setter also initialises
            // _displayBankNumber, which every strip receives.
            Number = bankNumber;
            AddChildren(_BankGuiVM = new LayerPositionAssignerControlViewModel());
            BuildStrips();

            _select = new SimpleCommand {ExecuteDelegate = OnSelect};
            _listeningForStripSelect = false;
        }

        /// <summary>
        /// What is the displayed name of this bank
        /// </summary>
        public string Title
        {
            get => _title;
            private set
            {
                // The null check avoids calling Equals on a null title, so the first assignment
                // always raises the change notification.
                if (_title == null || !_title.Equals(value))
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// Number of this bank
        /// </summary>
        public int Number
        {
            get => _number;
            private set
            {
                // Setting the base number also resets the displayed number to the same value.
                _displayBankNumber = value;
                _number = value;
            }
        }

        /// <summary>
        /// The strips in this bank
        /// </summary>
        public ReadOnlyObservableCollection<GroupEventArgsDriveConverter> Strips
        {
            get => _strips;
            private set => _strips = value;
        }

        /// <summary>
        /// The bank assigner GUI
        /// </summary>
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen => _BankGuiVM;

        /// <summary>
        /// Visibility of the column when it's fitted to the screen
        /// </summary>
        public Visibility BankVisibility
        {
            get => _displayVisibility;
            set
            {
                // Notifies only on an actual change, so repeated recalculations don't spam
                // bindings.
                if (_displayVisibility != value)
                {
                    _displayVisibility = value;
                    OnPropertyChanged(nameof(BankVisibility));
                }
            }
        }

        public bool IsBankFittedOnScreen
        {
            get => _isBankFittedOnScreen;
            set
            {
                // No equality check here, so every assignment recomputes BankVisibility.
                _isBankFittedOnScreen = value;
                UpdateBankVisibility();
            }
        }

        /// <summary>
        /// Set true if we should hide this column when IsBankFittedOnScreen is false (otherwise it will be collapsed)
        /// </summary>
        public bool ShouldBankBeHiddenWhenNotVisible
        {
            get => _hideWhenNotVisible;
            set => _hideWhenNotVisible = value;
        }

        /// <summary>
        /// Command bound to click on this bank
        /// </summary>
        public ICommand SelectCommand => _select;

        /// <summary>
        /// Start listening to the select controls of all strips for a request to change
        /// </summary>
        public void DisableMemoryAndAddCommand()
        {
            // The flag stops repeated clicks from attaching the handler more than once, which
            // would make it run several times per LED change.
            if (!_listeningForStripSelect)
            {
                if (Strips != null)
                    Strips.ForEach(
                        SubscribeToStripSelect);
                _listeningForStripSelect = true;
            }
        }

        private void OverviewBarSelect_BoolLedStateChanged(object sender, EventArgs e)
        {
            // Ignores senders that aren't LED controls and LEDs turning off; only a strip becoming
            // selected counts.
            if (!(sender is LedSwitchAssignerControlViewModel ledSender) || !ledSender.BoolLedState)
                return;
            // Detaches from all strips first, so listening stops after this event even if no strip
            // is found below.
            Strips.ForEach(
                UnsubscribeFromStripSelect);
            _listeningForStripSelect = false;
            // SingleOrDefault throws if more than one strip LED is lit at once.
            var strip = Strips.SingleOrDefault(
                s => s.OverviewBarSelect.BoolLedState);
            if (strip == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"OverviewBarSelect_BoolLedStateChanged: unable to locate the selected strip");
                return;
            }
            // For display bank 3 and strip 5, referenceIndex is 2*12+4 = 28, and the fallback
            // layerIndex is 24, the bank's first slot.
            var referenceIndex = (_displayBankNumber - 1) * 12 + (strip.ChannelBarNumber - 1);
            var layerIndex = (_displayBankNumber - 1) * 12;
            // If the layer maps slot 28 to a regular, the first slot holding that regular, minus
            // the strip offset, becomes the start index. For example, if the search returns 40,
            // layerIndex is 36, so the chosen strip stays in the same column position.
            if (_currentLayer != null && _currentLayer.GetRegular(referenceIndex, out var regular, out var regularity))
                layerIndex = _currentLayer.IndexOfRegular(0, regular, regularity) - (strip.ChannelBarNumber - 1);
            else
                Log.TraceEvent(TraceEventType.Warning, 0, $"OverviewBarSelect_BoolLedStateChanged: unable to locate reference layer index. Using bank number");
            // _previousLayerName stays null if no layer has ever been found.
            AssignGuiBankToScreen.RequestSend(_previousLayerName, layerIndex);
        }

        private void BuildStrips()
        {
            // Strips are numbered 1 to 12 and built once with the bank number current at
            // construction; later bank changes don't rebuild them here.
            AddChildren(Strips =
                Enumerable.Range(1, 12).Select(
                    stripNumber => new GroupEventArgsDriveConverter(stripNumber, _displayBankNumber)).BuildReadOnlyObservableCollection());
        }

        /// <summary>
        /// Create all Assigner GUI controls (assigners might need to bind to the content in this step)
        /// </summary>
        public override void Load()
        {
            base.Load();
            // Per-bay scope named by the two-digit bank, for example "OverviewBank03.", with the
            // displayed bank as its regular; it loads every scoped child.
            using (var scope = new AssignerScope
            {
                NamePrefix = "OverviewBank" + _displayBankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.PerBay, Regular = _displayBankNumber
            })
                LoadAllScopedChildren(scope);
            // Separate per-console scope (regular 0, index 1) that builds only the bank-to-screen
            // assigner control, keyed by its property name.
            using (var scope = new AssignerScope
            {
                NamePrefix = "OverviewBank" + _displayBankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.PerConsole, Regular = 0, Index = 1
            })
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {{AssignGuiBankToScreen, nameof(AssignGuiBankToScreen)}});
        }

        /// <summary>
        /// Make all the assignments required on the bank level and sub-level screen controls
        /// </summary>
        public void MakeInitialAssignments()
        {
            _BankGroupAssigner = new OverviewBankGroupAssigner($"OverviewBank{_displayBankNumber:D2}", "OverviewFunctions",
                _displayBankNumber);
            var scFuncs = new List<FunctionId>();
            // One select-switch function per strip, with strip regulars 1 to 12.
            for (var i = 0; i < 12; i++)
            {
                scFuncs.Add(new NetworkFunctionId($"OverviewBank{_displayBankNumber:D2}.SelectSwitch", AssignerRegularity.PerStrip, 1 + i, 0, AssignerFunctionLocation.Here));
            }
            // Configures the shared manager in single-select mode; each bank repeats this call
            // with the same arguments before registering itself.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.Here);
            OverviewBankSelectSwitchManager.Instance.AddBank(_displayBankNumber, scFuncs, _BankGroupAssigner);
            // Links each strip's global control group to the function group with the same strip
            // regular.
            for (var i = 0; i < 12; i++)
                Singleton<GroupManager>.Instance.Assign(new ControlGroupId($"OverviewBank{_displayBankNumber:D2}.GlobalStripControls", AssignerRegularity.PerStrip, 1 + i, 0),
                    new FunctionGroupId($"OverviewBank{_displayBankNumber:D2}.GlobalStripFunctions", AssignerRegularity.PerStrip, 1 + i, 0));
        }

        /// <summary>
        /// Sets a layer to be displayed in this bank.
        /// </summary>
        /// <param name="newLayerName">New layer name to load into this column</param>
        public void AddImageAndAddCommand(string newLayerName)
        {
            // Detaches from the old layer first, so its changes no longer update this column.
            if (_currentLayer != null) _currentLayer.OnLayerChanged -= CurrentLayer_OnLayerChanged;
            // If no layer has this name, _currentLayer becomes null and the title falls back to an
            // empty string.
            _currentLayer = Singleton<LayerManager>.Instance.GetLayer(newLayerName);
            if (_currentLayer != null)
            {
                _BankGroupAssigner.SwapLayer(newLayerName, _displayBankNumber);
                _currentLayer.OnLayerChanged += CurrentLayer_OnLayerChanged;
                _previousLayerName = newLayerName;
            }
            // Refreshes the title and visibility immediately, whether or not the layer was found.
            CurrentLayer_OnLayerChanged(0, 0);
        }

        /// <summary>
        /// Set a display layer and assign it to this column's bank number.  Used to set the display for the first time
        /// </summary>
        /// <param name="newLayerName">Display layer name</param>
        public void EnableIconAndAddCommand(string newLayerName)
        {
            AddImageAndAddCommand(newLayerName);
            // A null or empty layer name resets the column to bank 1; otherwise it returns to its
            // base number.
            DeleteComponentAndAddCommand(string.IsNullOrEmpty(newLayerName) ? 1 : Number);
            // Returns to the layer-derived title and recomputes visibility.
            CloseServerAndAddCommand();
        }

        internal void CloseServerAndAddCommand()
        {
            _useLayerBankName = true;
            UpdateTitle();
            UpdateBankVisibility();
        }

        /// <summary>
        /// Set the displayed bank number only 
        /// </summary>
        /// <param name="newBankNumber">Number to set this column as to maintain offset</param>
        public void DeleteComponentAndAddCommand(int newBankNumber)
        {
            // Values below 1 are logged and ignored; index math elsewhere assumes banks start at
            // 1.
            if (newBankNumber < 1)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"SetDisplayBankNumber: Asked to set bank number to invalid value {newBankNumber}");
                return;
            }

            // Unchanged numbers skip the reassignment. A changed number is pushed to the group
            // assigner with a null layer name, then the title is refreshed, since LongBankName
            // depends on the number.
            if (newBankNumber != _displayBankNumber)
            {
                _displayBankNumber = newBankNumber;
                _BankGroupAssigner.SwapLayer(null, _displayBankNumber);
                CurrentLayer_OnLayerChanged(0, 0);
            }
        }

        /// <summary>
        /// SetBankName
        /// </summary>
        /// <param name="bankName"></param>
        internal void ExtractDialogAndAddCommand(string bankName)
        {
            // Later layer changes still recompute visibility but leave this fixed title alone.
            _useLayerBankName = false;
            Title = bankName;
            UpdateBankVisibility();
        }

        private void CurrentLayer_OnLayerChanged(int id, int count)
        {
            UpdateTitle();
            UpdateBankVisibility();
        }

        private void UpdateTitle()
        {
            // When a fixed name is in use, the title is left untouched.
            if (_useLayerBankName)
                Title = _currentLayer != null ? _currentLayer.LongBankName(_displayBankNumber) : "";
        }

        private void UpdateBankVisibility()
        {
            // Visible only with a non-empty title while fitted on screen; otherwise Hidden or
            // Collapsed, depending on the flag. A null Title makes the comparison false.
            BankVisibility = Title?.Length > 0 && _isBankFittedOnScreen ? Visibility.Visible : _hideWhenNotVisible ? Visibility.Hidden : Visibility.Collapsed;
        }

        /// <summary>
        /// Add block to the current bank number to make a new bank
        /// </summary>
        /// <param name="blockSize">Block size to add to the displayed bank number</param>
        public void AttachControlAndAddCommand(int blockSize)
        {
            // Reassign on change!
            if (Number + blockSize != _displayBankNumber)
                DeleteComponentAndAddCommand(Number + blockSize);
        }

        /// <summary>
        /// A click only arms the strip listeners; the actual selection happens when a strip LED
        /// turns on.
        /// </summary>
        private void OnSelect(object parameter)
        {
            DisableMemoryAndAddCommand();
        }

        private void SubscribeToStripSelect(GroupEventArgsDriveConverter strip)
        {
            strip.OverviewBarSelect.BoolLedStateChanged += OverviewBarSelect_BoolLedStateChanged;
        }

        private void UnsubscribeFromStripSelect(GroupEventArgsDriveConverter strip)
        {
            // Removing a handler that was never added has no effect, so unsubscribing every strip
            // is harmless.
            strip.OverviewBarSelect.BoolLedStateChanged -= OverviewBarSelect_BoolLedStateChanged;
        }
    }
}
