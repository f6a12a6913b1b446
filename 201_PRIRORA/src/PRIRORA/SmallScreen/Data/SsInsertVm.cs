/*
 * Drives one small-screen insert panel, where the insert prefix given to the constructor names
 * every control it binds. The constructor adds the slot id, selected effect and send and return
 * route children, registers the select LED, and subscribes to effect type and LED changes. Load
 * binds the children by name in a per-console scope at regular 1 and then subscribes to slot
 * changes. Whenever the LED is on and the slot has a non-zero regular, the insert add command is
 * assigned to that rack object's effect function group.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.Effects.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Effects;
using System;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Data
{
    public class SsInsertVm : SelectablePanelViewModel
    {
        private LedSwitchAssignerControlViewModel _panelSelect;

        private EffectsRackSlotIdViewModel _fxRackSlotId;

        private FxDisplayViewModel _selectedFx;

        private StringListAsLedAssignerControlViewModel _insertSendRouteMade;

        private StringListAsLedAssignerControlViewModel _insertReturnRouteMade;

        /// <summary>
        /// Supplies the effect view model for a rack type whenever the selected effect's rack type
        /// changes.
        /// </summary>
        private readonly EffectsContainer _effectsClient;

        private string _insertPrefix;
        /// <summary>
        /// Only OnSelectedFxRackTypeChanged sets this view model, and each change raises
        /// PropertyChanged for it.
        /// </summary>
        private PRIRORA.UIFramework.ViewModel _selectedEffectRackEffectTypeViewModel;

        public SsInsertVm(string insertPrefix, EffectsContainer effects)
        {
            _insertPrefix = insertPrefix;
            _effectsClient = effects;

            AddChildren(FxRackSlotId    = new EffectsRackSlotIdViewModel(),
                        SelectedFx      = new FxDisplayViewModel(),
                        InsertSendRouteMade = new StringListAsLedAssignerControlViewModel(default(LedColourType)),
                        InsertReturnRouteMade = new StringListAsLedAssignerControlViewModel(default(LedColourType)));

            // With a prefix of "Insert1", the select LED is registered as "Insert1Selected".
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                {_insertPrefix + "Selected", PanelSelect = new LedSwitchAssignerControlViewModel()}
            };

            SelectedFx.RackTypeChanged += OnSelectedFxRackTypeChanged;
            // Turning the LED on reruns the assignment check, so selecting the panel assigns the
            // insert command for the current slot.
            PanelSelect.BoolLedStateChanged += AssignFunctionsIfSelected;
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get { return _panelSelect; }
            private set { _panelSelect = value; }
        }

        public EffectsRackSlotIdViewModel FxRackSlotId
        {
            get { return _fxRackSlotId; }
            private set { _fxRackSlotId = value; }
        }

        public FxDisplayViewModel SelectedFx
        {
            get { return _selectedFx; }
            private set { _selectedFx = value; }
        }

        public StringListAsLedAssignerControlViewModel InsertSendRouteMade
        {
            get { return _insertSendRouteMade; }
            private set { _insertSendRouteMade = value; }
        }

        public StringListAsLedAssignerControlViewModel InsertReturnRouteMade
        {
            get { return _insertReturnRouteMade; }
            private set { _insertReturnRouteMade = value; }
        }

        public PRIRORA.UIFramework.ViewModel SelectedEffectRackEffectTypeViewModel
        {
            get { return _selectedEffectRackEffectTypeViewModel; }
            private set
            {
                _selectedEffectRackEffectTypeViewModel = value;
                OnPropertyChanged("SelectedEffectRackEffectTypeViewModel");
            }
        }

        public override void Load()
        {
            base.Load();

            // Binds the children at Effect3 regularity, regular 1, where the insert groups list them.
            using (var assigner = new AssignerScope {Regularity = AssignerRegularity.PerConsole, Regular = 1})
            {
                // Each name is the prefix followed by a suffix, and only the selected effect adds
                // a dot: "Insert1" gives "Insert1Slot", "Insert1.SelectedFX",
                // "Insert1SendRouteMade" and "Insert1ReturnRouteMade".
                assigner.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {FxRackSlotId, _insertPrefix + "Slot"},
                    {SelectedFx, _insertPrefix + ".SelectedFX"},
                    {InsertSendRouteMade, _insertPrefix + "SendRouteMade"},
                    {InsertReturnRouteMade, _insertPrefix + "ReturnRouteMade"},
                });
            }

            // From here on, a change of slot id also reruns the assignment check, so a selected
            // panel follows the slot it is bound to.
            FxRackSlotId.EffectsRackSlotIdChanged += AssignFunctionsIfSelected;
        }

        private void OnSelectedFxRackTypeChanged(RackEffect rackEffect)
        {
            SelectedEffectRackEffectTypeViewModel = _effectsClient.GetEffectVmFromType(rackEffect.RackType);
        }

        /// <summary>
        /// Returns early while no slot id exists. It acts only when the LED is on and the slot's
        /// regular is non-zero: regular 3 assigns the command to group "SSFXFunctions" at
        /// PerRackObject, 3, 0, while regular 0 assigns nothing. Turning the LED off does nothing
        /// here.
        /// </summary>
        private void AssignFunctionsIfSelected(object sender, EventArgs e)
        {
            if (FxRackSlotId?.EffectsRackSlotId == null)
            {
                return;
            }

            if (PanelSelect.BoolLedState)
            {
                if(FxRackSlotId.EffectsRackSlotId.Regular != 0)
                    Singleton<GroupManager>.Instance.Assign(global::SmallScreen.SmallScreenCommands.SsInsertAddCommand, new FunctionGroupId("SSFXFunctions", AssignerRegularity.PerRackObject, FxRackSlotId.EffectsRackSlotId.Regular, 0));
            }
        }
    }
}
