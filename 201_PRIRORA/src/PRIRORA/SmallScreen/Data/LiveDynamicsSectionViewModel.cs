/*
 * Extends a dynamics section view model with peak and expansion LEDs, filter and low-pass
 * switches, and compressor and gate transfer-function view models. The base constructor runs first
 * and supplies Comp and Gate, whose in-circuit switches the two transfer views take over. Load
 * binds the six LED and switch controls in a scope named by section number, then the two transfer
 * views in a second scope without that prefix.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Dynamics;
using System.Collections.Generic;
using PRIRORA.ViewModel;

namespace PRIRORA.SmallScreen.Data
{
    public class LiveDynamicsSectionViewModel : DynamicsSectionViewModel
    {
        private LedAssignerControlViewModel m_compPeak;
        private LedAssignerControlViewModel m_gatePeak;
        private LedAssignerControlViewModel m_gateExp;
        private LedSwitchAssignerControlViewModel m_compFilters;
        private LedSwitchAssignerControlViewModel m_gateFilters;
        private FpDynamicsSectionCompTransferFunctionViewModel m_compTransfer;
        private FpDynamicsSectionGateTransferFunctionViewModel m_gateTransfer;
        private LedSwitchAssignerControlViewModel m_showingLowPass;

        /// <summary>
        /// Only the six LED and switch controls become children; the two transfer views are kept
        /// apart and loaded on their own in Load.
        /// </summary>
        public LiveDynamicsSectionViewModel(AssignerRegularity regs, int sectionNum) : base(regs, sectionNum)
        {
            AddChildren(CompPeak = new LedAssignerControlViewModel(),
                        GatePeak = new LedAssignerControlViewModel(),
                        GateExp = new LedAssignerControlViewModel(),
                        CompFilters = new LedSwitchAssignerControlViewModel(),
                        GateFilters = new LedSwitchAssignerControlViewModel(),
                        ShowingLowPass = new LedSwitchAssignerControlViewModel());

            // Relies on the base constructor having built Comp and Gate, each with a
            // TransferFunction; the transfer views take the in-circuit switch from those rather
            // than getting a new one.
            CompTransfer = new FpDynamicsSectionCompTransferFunctionViewModel { InCircuitSwitch = Comp.TransferFunction.InCircuitSwitch };
            GateTransfer = new FpDynamicsSectionGateTransferFunctionViewModel { InCircuitSwitch = Gate.TransferFunction.InCircuitSwitch };
        }

        public LedAssignerControlViewModel CompPeak
        {
            get => m_compPeak;
            private set => m_compPeak = value;
        }

        public LedAssignerControlViewModel GatePeak
        {
            get => m_gatePeak;
            private set => m_gatePeak = value;
        }

        public LedAssignerControlViewModel GateExp
        {
            get => m_gateExp;
            private set => m_gateExp = value;
        }

        public LedSwitchAssignerControlViewModel CompFilters
        {
            get => m_compFilters;
            private set => m_compFilters = value;
        }

        public LedSwitchAssignerControlViewModel GateFilters
        {
            get => m_gateFilters;
            private set => m_gateFilters = value;
        }

        public FpDynamicsSectionCompTransferFunctionViewModel CompTransfer
        {
            get => m_compTransfer;
            private set => m_compTransfer = value;
        }

        public FpDynamicsSectionGateTransferFunctionViewModel GateTransfer
        {
            get => m_gateTransfer;
            private set => m_gateTransfer = value;
        }

        public LedSwitchAssignerControlViewModel ShowingLowPass
        {
            get => m_showingLowPass;
            private set => m_showingLowPass = value;
        }

        public override void Load()
        {
            base.Load();

            // The prefix joins the optional instance prefix with the section number, so with
            // SectionNum 2 it ends in "Dynamics2." and each section's six controls get distinct
            // names; Index is set to 0 explicitly.
            using (AssignerScope assignerScope = new AssignerScope { Regularity = m_rootRegularity, Regular = 1, Index = 0,
                NamePrefix = $"{OptionalInstancePrefix}Dynamics{SectionNum}." })
            {
                assignerScope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>() { { CompPeak, "CompPeak" },
                                                                                                        { GatePeak, "GatePeak" },
                                                                                                        { GateExp, "GateExp" },
                                                                                                        { CompFilters, "CompFilters" },
                                                                                                        { GateFilters, "GateFilters" },
                                                                                                        { ShowingLowPass, "ShowingLowPass" } } );
            }

            // This second scope has no NamePrefix, so the transfer views bind under
            // "DynamicsSection.Comp." and "DynamicsSection.Gate." with neither section number nor
            // instance prefix, at the same regularity, regular and index as above.
            using (AssignerScope assignerScope = new AssignerScope { Regularity = m_rootRegularity, Regular = 1, Index = 0 })
            {
                assignerScope.Extend("DynamicsSection.Comp.").Load(CompTransfer);
                assignerScope.Extend("DynamicsSection.Gate.").Load(GateTransfer);
            }
        }
    }
}
