/*
 * Shows which sections of a channel strip apply to the path currently assigned to this control, as
 * one boolean per section. HandlePrepare stores the prepare arguments, and they only count when
 * they are RegularityRegularPrepareEventArgs. HandleDisplay then passes each regularity value to
 * UpdateAvailabilities. That method asks PathRegularityConfig for each flag and writes all of them
 * together. Display values are ignored until a matching prepare has been stored, so prepare must
 * come first for any flag to change.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIConfig;
using System;
using System.Diagnostics;
using AssignerControlBuilderViewModel = PRIRORA.UIFramework.Assigner.AssignerControlViewModel;

namespace ChannelView.ViewModels.Live.ChannelStrips
{
    public class SectionAvailabilitiesViewModel : AssignerControlViewModel
    {
        private bool inputAvailable;
        private bool mgAvailable;
        private bool vcaAvailable;
        private bool masterAvailable;
        private bool stemAvailable;
        private bool auxAvailable;
        private bool panAvailable;
        private bool eqAvailable;
        private bool dynAvailable;
        private bool allPassAvailable;
        private bool insertAvailable;
        /// <summary>
        /// Holds the prepare arguments only when they had the regularity type; any other prepare
        /// type leaves this null, which turns AssignedToActivePath off.
        /// </summary>
        private RegularityRegularPrepareEventArgs currentRegularityPrepareEventArgs;
        /// <summary>
        /// The last value whose regularity was applied; it is the baseline for spotting a change,
        /// and it is replaced only when the regularity differs.
        /// </summary>
        private RegularityRegularValueEventArgs lastPathId;

        public SectionAvailabilitiesViewModel() : base()
        {
        }

        /// <summary>
        /// Gates UpdateAvailabilities, so display values that arrive before a matching prepare are
        /// dropped.
        /// </summary>
        public bool AssignedToActivePath
        {
            get { return currentRegularityPrepareEventArgs != null; }
        }

        /// <summary>
        /// Raised once after a batch of flag changes, so handlers see every flag already updated
        /// rather than one property at a time.
        /// </summary>
        public event EventHandler AvailabilitiesChanged;

        /// <summary>
        /// Each flag setter raises PropertyChanged only when the value really changes, so writing
        /// an unchanged flag is silent.
        /// </summary>
        public bool InputAvailable
        {
            get { return inputAvailable; }

            set
            {
                if (value != inputAvailable)
                {
                    inputAvailable = value;
                    OnPropertyChanged("InputAvailable");
                }
            }
        }

        public bool MgAvailable
        {
            get { return mgAvailable; }

            set
            {
                if (value != mgAvailable)
                {
                    mgAvailable = value;
                    OnPropertyChanged("MgAvailable");
                }
            }
        }

        public bool VcaAvailable
        {
            get { return vcaAvailable; }

            set
            {
                if (value != vcaAvailable)
                {
                    vcaAvailable = value;
                    OnPropertyChanged("VcaAvailable");
                }
            }
        }

        public bool MasterAvailable
        {
            get { return masterAvailable; }

            set
            {
                if (value != masterAvailable)
                {
                    masterAvailable = value;
                    OnPropertyChanged("MasterAvailable");
                }
            }
        }

        public bool StemAvailable
        {
            get { return stemAvailable; }

            set
            {
                if (value != stemAvailable)
                {
                    stemAvailable = value;
                    OnPropertyChanged("StemAvailable");
                }
            }
        }

        public bool AuxAvailable
        {
            get { return auxAvailable; }

            set
            {
                if (value != auxAvailable)
                {
                    auxAvailable = value;
                    OnPropertyChanged("AuxAvailable");
                }
            }
        }

        public bool PanAvailable
        {
            get { return panAvailable; }

            set
            {
                if (value != panAvailable)
                {
                    panAvailable = value;
                    OnPropertyChanged("PanAvailable");
                }
            }
        }

        public bool EqAvailable
        {
            get { return eqAvailable; }

            set
            {
                if (value != eqAvailable)
                {
                    eqAvailable = value;
                    OnPropertyChanged("EqAvailable");
                }
            }
        }

        public bool DynAvailable
        {
            get { return dynAvailable; }

            set
            {
                if (value != dynAvailable)
                {
                    dynAvailable = value;
                    OnPropertyChanged("DynAvailable");
                }
            }
        }

        /// <summary>
        /// The property name differs from its backing field, and the PropertyChanged name matches
        /// the property, not the field.
        /// </summary>
        public bool AllPassDelayAvailable
        {
            get { return allPassAvailable; }
            set
            {
                if (value != allPassAvailable)
                {
                    allPassAvailable = value;
                    OnPropertyChanged("AllPassDelayAvailable");
                }
            }
        }

        public bool InsertAvailable
        {
            get { return insertAvailable; }
            set
            {
                if (value != insertAvailable)
                {
                    insertAvailable = value;
                    OnPropertyChanged("InsertAvailable");
                }
            }
        }
      
        /// <summary>
        /// A prepare of any other type clears the stored arguments instead of keeping the earlier
        /// ones.
        /// </summary>
        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            currentRegularityPrepareEventArgs = prepareEventArgs as RegularityRegularPrepareEventArgs;
        }

       
        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {

            // Only regularity values are handled; any other ValueEventArgs type is traced as an
            // error and changes nothing.
            var pathId = valueEventArgs as RegularityRegularValueEventArgs;
            if (pathId != null)
            {
                // a regularityRegularValue event
                UpdateAvailabilities(pathId);
            }
            else
            {
                AssignerControlBuilderViewModel.Trace.TraceEvent(TraceEventType.Error, 0, "SectionAvailabilitiesViewModel.HandleDisplay got bad input type {0}", valueEventArgs.GetType());
            }
        }

        /// <summary>
        /// Recomputes every flag from the new regularity, but only when the control is assigned and
        /// the regularity differs from the last applied one.
        /// </summary>
        private void UpdateAvailabilities(RegularityRegularValueEventArgs pathId)
        {
            // With nothing applied yet, the baseline is the default regularity. A first value
            // equal to that default is treated as unchanged and is skipped.
            var oldRegularity = lastPathId?.Regularity ?? default(AssignerRegularity);
            if (AssignedToActivePath && pathId != null && !pathId.Regularity.Equals(oldRegularity))
            {
                lastPathId = pathId;
                // Input counts as available if any one of the four input or output checks passes,
                // for example a path with only a routable output.
                var regularity = lastPathId.Regularity;

                // set up the visibility booleans
                var newInputAvailable = PathRegularityConfig.HasStandardInput(regularity) || PathRegularityConfig.HasDoubleInput(regularity) || PathRegularityConfig.HasRoutableABInputs(regularity) || PathRegularityConfig.HasRoutableOutput(regularity);

                var newMgAvailable = PathRegularityConfig.ControlledByMuteGroups(regularity);
                var newVcaAvailable = PathRegularityConfig.ControlledByVcas(regularity);

                var newMasterAvailable = PathRegularityConfig.RoutesToMasters(regularity);
                var newStemsAvailable = PathRegularityConfig.RoutesToStems(regularity);
                var newAuxAvailable = PathRegularityConfig.RoutesToAuxes(regularity);

                var newPanAvailable = PathRegularityConfig.HasPan(regularity);
                var newEQAvailable = PathRegularityConfig.HasEQ(regularity);
                var newDynAvailable = PathRegularityConfig.HasDynamics(regularity);
                // All-pass and delay share one section, so either check alone makes it available.
                var newAllPassDelayAvailable = PathRegularityConfig.HasDelay(regularity) || PathRegularityConfig.HasAllPass(regularity);
                var newInsertAvailable = PathRegularityConfig.HasTwoInserts(regularity);

                // Compares all eleven new flags with the current ones before writing anything, so
                // AvailabilitiesChanged fires only when at least one flag really differs.
                if (newInputAvailable != InputAvailable
                    || newMgAvailable != MgAvailable
                    || newVcaAvailable != VcaAvailable
                    || newMasterAvailable != MasterAvailable
                    || newStemsAvailable != StemAvailable
                    || newAuxAvailable != AuxAvailable
                    || newPanAvailable != PanAvailable
                    || newEQAvailable != EqAvailable
                    || newDynAvailable != DynAvailable
                    || newAllPassDelayAvailable != AllPassDelayAvailable
                    || newInsertAvailable != InsertAvailable)
                {
                    // Every setter is called, but only the changed ones raise PropertyChanged. If
                    // only pan flips, there is one PanAvailable notification and then one
                    // AvailabilitiesChanged.
                    InputAvailable = newInputAvailable;
                    MgAvailable = newMgAvailable;
                    VcaAvailable = newVcaAvailable;
                    MasterAvailable = newMasterAvailable;
                    StemAvailable = newStemsAvailable;
                    AuxAvailable = newAuxAvailable;
                    PanAvailable = newPanAvailable;
                    EqAvailable = newEQAvailable;
                    DynAvailable = newDynAvailable;
                    AllPassDelayAvailable = newAllPassDelayAvailable;
                    InsertAvailable = newInsertAvailable;
                    // Raised after all eleven assignments, so a handler reading any flag gets the
                    // new regularity's value.
                    AvailabilitiesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
