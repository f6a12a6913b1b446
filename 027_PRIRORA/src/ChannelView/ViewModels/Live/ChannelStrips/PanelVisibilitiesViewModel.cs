/*
 * Works out which channel-strip panels and context displays should be shown by combining button or
 * selection states with the section availabilities supplied at construction. Six LED selection
 * states drive the six panel flags through their BoolValueChanged events, and an
 * AvailabilitiesChanged event re-evaluates all six panel flags at once. Context display and
 * routing flags change only through the public Update methods, which take button states from the
 * caller. The routing flag is the OR of five stored per-section button states, each gated by its
 * own availability. Every visibility property raises PropertyChanged only when its value actually
 * changes.
 */
namespace ChannelView.ViewModels.Live.ChannelStrips
{
    using System;
    using System.Collections.Generic;
    using ChannelView.ViewModels.Common.ChannelStrips;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public class PanelVisibilitiesViewModel : ViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Shared source of the per-section availability flags, read at the moment each visibility
        /// is calculated. Every panel and display flag except the fader ones can only become true
        /// while its section is available.
        /// </summary>
        private readonly SectionAvailabilitiesViewModel sectionAvailabilities;
        /// <summary>
        /// LED selection states created in the constructor and handed out through the read-only
        /// properties and LoadInScope; changes to their values drive the matching panel visibility
        /// flags.
        /// </summary>
        private readonly BoolLedStateViewModel mgPanelSelected;
        private readonly BoolLedStateViewModel auxPanelSelected;
        private readonly BoolLedStateViewModel stemPanelSelected;
        private readonly BoolLedStateViewModel vcaPanelSelected;
        private readonly BoolLedStateViewModel masterPanelSelected;
        private readonly BoolLedStateViewModel faderPanelSelected;
        /// <summary>
        /// Backing fields for the bindable visibility properties; each is written only through its
        /// property setter, so listeners get PropertyChanged on every real change.
        /// </summary>
        private bool mgPanelVisible;
        private bool auxPanelVisible;
        private bool stemPanelVisible;
        private bool vcaPanelVisible;
        private bool masterPanelVisible;
        private bool faderPanelVisible;
        private bool panContextDisplayVisible;
        private bool dynamicsContextDisplayVisible;
        private bool eqContextDisplayVisible;
        private bool allPassDelayContextDisplayVisible;
        private bool insertAContextDisplayVisible;
        private bool insertBContextDisplayVisible;
        private bool routingContextDisplayVisible;
        private bool faderContextDisplayVisible;
        private bool inputContextDisplayVisible;
        /// <summary>
        /// Last button states passed to the five routing Update methods. They are not bound
        /// themselves but are all kept so the single RoutingContextDisplayVisible result can be
        /// recomputed as an OR whenever any one of them changes.
        /// </summary>
        private bool mgRoutingContextDisplayVisible;
        private bool auxRoutingContextDisplayVisible;
        private bool stemRoutingContextDisplayVisible;
        private bool vcaRoutingContextDisplayVisible;
        private bool masterRoutingContextDisplayVisible;

        /// <summary>
        /// The selection states are created inside the AddChildren call, so the fields are assigned
        /// before the event hookups below read them back through the properties. Hooking up first
        /// would dereference null. Panel flags start false and stay so until a selection state or
        /// the availabilities change.
        /// </summary>
        public PanelVisibilitiesViewModel(SectionAvailabilitiesViewModel avails)
        {
            this.sectionAvailabilities = avails;
            this.AddChildren(
                this.mgPanelSelected = new BoolLedStateViewModel(),
                this.auxPanelSelected = new BoolLedStateViewModel(),
                this.stemPanelSelected = new BoolLedStateViewModel(),
                this.vcaPanelSelected = new BoolLedStateViewModel(),
                this.masterPanelSelected = new BoolLedStateViewModel(),
                this.faderPanelSelected = new BoolLedStateViewModel());
            // Each selection state gets its own handler, while the availability event re-runs all
            // six panel updates, so a panel reacts both to its own LED and to any availability
            // change.
            this.sectionAvailabilities.AvailabilitiesChanged += this.OnAvailabilitiesChanged;
            ((BoolAssignerControlViewModel)this.MgPanelSelected).BoolValueChanged += this.OnMgPanelSelectedChanged;
            ((BoolAssignerControlViewModel)this.AuxPanelSelected).BoolValueChanged += this.OnAuxPanelSelectedChanged;
            ((BoolAssignerControlViewModel)this.StemPanelSelected).BoolValueChanged += this.OnStemPanelSelectedChanged;
            ((BoolAssignerControlViewModel)this.VcaPanelSelected).BoolValueChanged += this.OnVcaPanelSelectedChanged;
            ((BoolAssignerControlViewModel)this.MasterPanelSelected).BoolValueChanged += this.OnMasterPanelSelectedChanged;
            ((BoolAssignerControlViewModel)this.FaderPanelSelected).BoolValueChanged += this.OnFaderPanelSelectedChanged;
        }

        /// <summary>
        /// Read-only access to the field; the constructor hookups and the change handlers reach the
        /// state through these properties rather than the fields.
        /// </summary>
        public BoolLedStateViewModel MgPanelSelected => this.mgPanelSelected;

        public BoolLedStateViewModel AuxPanelSelected => this.auxPanelSelected;

        public BoolLedStateViewModel StemPanelSelected => this.stemPanelSelected;

        public BoolLedStateViewModel VcaPanelSelected => this.vcaPanelSelected;

        public BoolLedStateViewModel MasterPanelSelected => this.masterPanelSelected;

        public BoolLedStateViewModel FaderPanelSelected => this.faderPanelSelected;

        public bool MgPanelVisible
        {
            get
            {
                return this.mgPanelVisible;
            }

            set
            {
                // The equality check keeps repeated updates with the same result from raising a
                // notification, for example an availability change that leaves MgPanelVisible at
                // false.
                if (this.mgPanelVisible != value)
                {
                    this.mgPanelVisible = value;
                    this.OnPropertyChanged("MgPanelVisible");
                }
            }
        }

        public bool AuxPanelVisible
        {
            get
            {
                return this.auxPanelVisible;
            }

            set
            {
                if (this.auxPanelVisible != value)
                {
                    this.auxPanelVisible = value;
                    this.OnPropertyChanged("AuxPanelVisible");
                }
            }
        }

        public bool StemPanelVisible
        {
            get
            {
                return this.stemPanelVisible;
            }

            set
            {
                if (this.stemPanelVisible != value)
                {
                    this.stemPanelVisible = value;
                    this.OnPropertyChanged("StemPanelVisible");
                }
            }
        }

        public bool VcaPanelVisible
        {
            get
            {
                return this.vcaPanelVisible;
            }

            set
            {
                if (this.vcaPanelVisible != value)
                {
                    this.vcaPanelVisible = value;
                    this.OnPropertyChanged("VcaPanelVisible");
                }
            }
        }

        public bool MasterPanelVisible
        {
            get
            {
                return this.masterPanelVisible;
            }

            set
            {
                if (this.masterPanelVisible != value)
                {
                    this.masterPanelVisible = value;
                    this.OnPropertyChanged("MasterPanelVisible");
                }
            }
        }

        public bool FaderPanelVisible
        {
            get
            {
                return this.faderPanelVisible;
            }

            set
            {
                if (this.faderPanelVisible != value)
                {
                    this.faderPanelVisible = value;
                    this.OnPropertyChanged("FaderPanelVisible");
                }
            }
        }

        /// <summary>
        /// Context display flags are written by the public Update...ContextVisibleState methods,
        /// which overwrite them with the gated button state on each call.
        /// </summary>
        public bool PanContextDisplayVisible
        {
            get
            {
                return this.panContextDisplayVisible;
            }

            set
            {
                if (this.panContextDisplayVisible != value)
                {
                    this.panContextDisplayVisible = value;
                    this.OnPropertyChanged("PanContextDisplayVisible");
                }
            }
        }

        public bool DynamicsContextDisplayVisible
        {
            get
            {
                return this.dynamicsContextDisplayVisible;
            }

            set
            {
                if (this.dynamicsContextDisplayVisible != value)
                {
                    this.dynamicsContextDisplayVisible = value;
                    this.OnPropertyChanged("DynamicsContextDisplayVisible");
                }
            }
        }

        public bool EqContextDisplayVisible
        {
            get
            {
                return this.eqContextDisplayVisible;
            }

            set
            {
                if (this.eqContextDisplayVisible != value)
                {
                    this.eqContextDisplayVisible = value;
                    this.OnPropertyChanged("EqContextDisplayVisible");
                }
            }
        }

        public bool AllPassDelayContextDisplayVisible
        {
            get
            {
                return this.allPassDelayContextDisplayVisible;
            }

            set
            {
                if (this.allPassDelayContextDisplayVisible != value)
                {
                    this.allPassDelayContextDisplayVisible = value;
                    this.OnPropertyChanged("AllPassDelayContextDisplayVisible");
                }
            }
        }

        public bool InsertAContextDisplayVisible
        {
            get
            {
                return this.insertAContextDisplayVisible;
            }

            set
            {
                if (this.insertAContextDisplayVisible != value)
                {
                    this.insertAContextDisplayVisible = value;
                    this.OnPropertyChanged("InsertAContextDisplayVisible");
                }
            }
        }

        public bool InsertBContextDisplayVisible
        {
            get
            {
                return this.insertBContextDisplayVisible;
            }

            set
            {
                if (this.insertBContextDisplayVisible != value)
                {
                    this.insertBContextDisplayVisible = value;
                    this.OnPropertyChanged("InsertBContextDisplayVisible");
                }
            }
        }

        /// <summary>
        /// Normally set by UpdateRoutingContextDisplayVisibility; the setter is public, but the
        /// next routing update overwrites any value set from outside.
        /// </summary>
        public bool RoutingContextDisplayVisible
        {
            get
            {
                return this.routingContextDisplayVisible;
            }

            set
            {
                if (this.routingContextDisplayVisible != value)
                {
                    this.routingContextDisplayVisible = value;
                    this.OnPropertyChanged("RoutingContextDisplayVisible");
                }
            }
        }

        /// <summary>
        /// Unlike the other context displays, this flag follows its button state directly, because
        /// UpdateFaderContextVisibleState checks no availability.
        /// </summary>
        public bool FaderContextDisplayVisible
        {
            get
            {
                return this.faderContextDisplayVisible;
            }

            set
            {
                if (this.faderContextDisplayVisible != value)
                {
                    this.faderContextDisplayVisible = value;
                    this.OnPropertyChanged("FaderContextDisplayVisible");
                }
            }
        }

        public bool InputContextDisplayVisible
        {
            get
            {
                return this.inputContextDisplayVisible;
            }

            set
            {
                if (this.inputContextDisplayVisible != value)
                {
                    this.inputContextDisplayVisible = value;
                    this.OnPropertyChanged("InputContextDisplayVisible");
                }
            }
        }

        /// <summary>
        /// Stores the MG button state and recomputes the combined routing flag. Calling it with
        /// true while MgAvailable is false leaves RoutingContextDisplayVisible false unless another
        /// section's button is on and that section is available.
        /// </summary>
        public void UpdateMgRoutingContextDisplayState(bool mgButtonState)
        {
            this.mgRoutingContextDisplayVisible = mgButtonState;
            this.UpdateRoutingContextDisplayVisibility();
        }

        /// <summary>
        /// Works like the MG variant for the aux section. The stored state persists, so a later
        /// call for another section still counts it.
        /// </summary>
        public void UpdateAuxRoutingContextDisplayState(bool auxButtonState)
        {
            this.auxRoutingContextDisplayVisible = auxButtonState;
            this.UpdateRoutingContextDisplayVisibility();
        }

        public void UpdateStemRoutingContextDisplayState(bool stemButtonState)
        {
            this.stemRoutingContextDisplayVisible = stemButtonState;
            this.UpdateRoutingContextDisplayVisibility();
        }

        public void UpdateVcaRoutingContextDisplayState(bool vcaButtonState)
        {
            this.vcaRoutingContextDisplayVisible = vcaButtonState;
            this.UpdateRoutingContextDisplayVisibility();
        }

        public void UpdateMasterRoutingContextDisplayState(bool masterButtonState)
        {
            this.masterRoutingContextDisplayVisible = masterButtonState;
            this.UpdateRoutingContextDisplayVisibility();
        }

        /// <summary>
        /// Shows the pan display only when the button is on and pan is available, so true with
        /// PanAvailable false gives false. The result is fixed at call time: a later availability
        /// change does not alter it until this method is called again.
        /// </summary>
        public void UpdatePanContextVisibleState(bool panButtonState)
        {
            this.PanContextDisplayVisible = panButtonState && this.sectionAvailabilities.PanAvailable;
        }

        public void UpdateDynContextVisibleState(bool dynButtonState)
        {
            this.DynamicsContextDisplayVisible = dynButtonState && this.sectionAvailabilities.DynAvailable;
        }

        public void UpdateEqContextVisibleState(bool eqButtonState)
        {
            this.EqContextDisplayVisible = eqButtonState && this.sectionAvailabilities.EqAvailable;
        }

        public void UpdateAllPassDelayContextVisibleState(bool allPassDelayButtonState)
        {
            this.AllPassDelayContextDisplayVisible = allPassDelayButtonState && this.sectionAvailabilities.AllPassDelayAvailable;
        }

        public void UpdateInsertAContextVisibleState(bool insertAButtonState)
        {
            // Both insert displays are gated by the same InsertAvailable flag, so A and B differ
            // only by their button states.
            this.InsertAContextDisplayVisible = insertAButtonState && this.sectionAvailabilities.InsertAvailable;
        }

        public void UpdateInsertBContextVisibleState(bool insertBButtonState)
        {
            this.InsertBContextDisplayVisible = insertBButtonState && this.sectionAvailabilities.InsertAvailable;
        }

        public void UpdateFaderContextVisibleState(bool faderButtonState)
        {
            // No availability check is made; the display follows the button state as given.
            this.FaderContextDisplayVisible = faderButtonState;
        }

        public void UpdateInputContextVisibleState(bool inputButtonState)
        {
            // Gated by InputAvailable at call time, in the same way as the pan, dynamics and EQ
            // displays.
            this.InputContextDisplayVisible = inputButtonState && this.sectionAvailabilities.InputAvailable;
        }

        /// <summary>
        /// Registers the six selection states by name directly in the given scope, with no Extend
        /// prefix, so the names are used as written here.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                { MgPanelSelected, "MgPanelSelected" },
                { AuxPanelSelected, "AuxPanelSelected" },
                { FaderPanelSelected, "FaderPanelSelected" },
                { StemPanelSelected, "StemPanelSelected" },
                { VcaPanelSelected, "VcaPanelSelected" },
                { MasterPanelSelected, "MasterPanelSelected" },
            });
        }

        /// <summary>
        /// Re-evaluates all six panel flags, using each selection state's current value against the
        /// new availabilities. Context display and routing flags are left as last computed and only
        /// change at their next Update call.
        /// </summary>
        private void OnAvailabilitiesChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateMgPanelVisibility(((BoolAssignerControlViewModel)this.MgPanelSelected).BoolValue);
            this.UpdateAuxPanelVisibility(((BoolAssignerControlViewModel)this.AuxPanelSelected).BoolValue);
            this.UpdateStemPanelVisibility(((BoolAssignerControlViewModel)this.StemPanelSelected).BoolValue);
            this.UpdateVcaPanelVisibility(((BoolAssignerControlViewModel)this.VcaPanelSelected).BoolValue);
            this.UpdateMasterPanelVisibility(((BoolAssignerControlViewModel)this.MasterPanelSelected).BoolValue);
            this.UpdateFaderPanelVisibility(((BoolAssignerControlViewModel)this.FaderPanelSelected).BoolValue);
        }

        /// <summary>
        /// A panel is visible only when it is both selected and its section is available; selected
        /// with MgAvailable false gives false, not selected gives false either way.
        /// </summary>
        private void UpdateMgPanelVisibility(bool selectedState)
        {
            this.MgPanelVisible = selectedState && this.sectionAvailabilities.MgAvailable;
        }

        private void UpdateAuxPanelVisibility(bool selectedState)
        {
            this.AuxPanelVisible = selectedState && this.sectionAvailabilities.AuxAvailable;
        }

        private void UpdateStemPanelVisibility(bool selectedState)
        {
            this.StemPanelVisible = selectedState && this.sectionAvailabilities.StemAvailable;
        }

        private void UpdateVcaPanelVisibility(bool selectedState)
        {
            this.VcaPanelVisible = selectedState && this.sectionAvailabilities.VcaAvailable;
        }

        private void UpdateMasterPanelVisibility(bool selectedState)
        {
            this.MasterPanelVisible = selectedState && this.sectionAvailabilities.MasterAvailable;
        }

        /// <summary>
        /// The fader panel has no availability gate and simply mirrors its selection state.
        /// </summary>
        private void UpdateFaderPanelVisibility(bool selectedState)
        {
            this.FaderPanelVisible = selectedState;
        }

        /// <summary>
        /// ORs the five stored button states, each gated by its own section's availability. For
        /// example, MG on with MgAvailable false and aux on with AuxAvailable true gives true. All
        /// buttons off gives false whatever the availabilities are.
        /// </summary>
        private void UpdateRoutingContextDisplayVisibility()
        {
            this.RoutingContextDisplayVisible = (this.mgRoutingContextDisplayVisible && this.sectionAvailabilities.MgAvailable) || (this.auxRoutingContextDisplayVisible && this.sectionAvailabilities.AuxAvailable) || (this.stemRoutingContextDisplayVisible && this.sectionAvailabilities.StemAvailable) || (this.vcaRoutingContextDisplayVisible && this.sectionAvailabilities.VcaAvailable) || (this.masterRoutingContextDisplayVisible && this.sectionAvailabilities.MasterAvailable);
        }

        /// <summary>
        /// The handlers ignore the event arguments and read BoolValue back from the state, so each
        /// uses the value current when the handler runs.
        /// </summary>
        private void OnMgPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateMgPanelVisibility(((BoolAssignerControlViewModel)this.MgPanelSelected).BoolValue);
        }

        private void OnAuxPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateAuxPanelVisibility(((BoolAssignerControlViewModel)this.AuxPanelSelected).BoolValue);
        }

        private void OnStemPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateStemPanelVisibility(((BoolAssignerControlViewModel)this.StemPanelSelected).BoolValue);
        }

        private void OnVcaPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateVcaPanelVisibility(((BoolAssignerControlViewModel)this.VcaPanelSelected).BoolValue);
        }

        private void OnMasterPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateMasterPanelVisibility(((BoolAssignerControlViewModel)this.MasterPanelSelected).BoolValue);
        }

        /// <summary>
        /// Routes to the ungated fader update, so the fader panel's visibility changes only through
        /// this handler and the availability handler, both passing the raw selection value.
        /// </summary>
        private void OnFaderPanelSelectedChanged(object eventSource, EventArgs eventArgs)
        {
            this.UpdateFaderPanelVisibility(((BoolAssignerControlViewModel)this.FaderPanelSelected).BoolValue);
        }
    }
}
