/*
 * Builds the view model for one numbered dynamics section. It groups compressor, limiter, de-esser
 * and gate sub-models with the section's own switch and meter controls as children. The
 * constructor creates every child and wires LimiterMode's LED state to choose whether Comp or
 * Limiter is exposed as CurrentCompLimVm. Load opens an assigner scope named from
 * OptionalInstancePrefix and SectionNum, loads the scoped children inside it, then builds the
 * section-level controls by name, so the prefix must be set before Load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class DynamicsSectionViewModel : SelectablePanelViewModel
    {
        private int m_sectionNum;

        /// <summary>
        /// regs is kept in m_rootRegularity and used only later, as the scope's Regularity in Load.
        /// </summary>
        public DynamicsSectionViewModel(NetworkTypes.AssignerRegularity regs, int sectionNum)
        {
            m_rootRegularity = regs;
            OptionalInstancePrefix = "";
            SectionNum = sectionNum;
            // The select control's key embeds the section number, e.g. section 2 gives
            // "Dynamics2Selected", so SectionNum has to be assigned before this line.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel> { { $"Dynamics{SectionNum}Selected", PanelSelect = new LedSwitchAssignerControlViewModel() } };
            // Comp and Limiter share one CompLimIn switch, and DeEsser takes DeEsserIn; arguments
            // are evaluated left to right, so each switch exists before the sub-model that
            // receives it.
            AddChildren(CompLimIn = new LedSwitchAssignerControlViewModel(), DeEsserIn = new LedSwitchAssignerControlViewModel(), Comp = new DynamicsSectionCompViewModel("Comp.", CompLimIn), Limiter = new DynamicsSectionCompViewModel("Limiter.", CompLimIn), DeEsser = new DynamicsSectionDeEsserViewModel(DeEsserIn), Gate = new DynamicsSectionGateViewModel(), CompLimDeEssGainMeter = new MeterViewModel(), LimiterMode = new LedSwitchAssignerControlViewModel(), DeEsserMode = new LedSwitchAssignerControlViewModel());
            LimiterMode.BoolLedStateChanged += OpenOptionsAndAddCommand;
            // Calling the handler once directly sets CurrentCompLimVm from the initial LED state
            // instead of leaving it null until the first change.
            OpenOptionsAndAddCommand(this, EventArgs.Empty);
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        public DynamicsSectionCompViewModel Comp { get; private set; }
        public DynamicsSectionCompViewModel Limiter { get; private set; }

        public DynamicsSectionDeEsserViewModel DeEsser { get; private set; }
        public DynamicsSectionGateViewModel Gate { get; private set; }

        public LedSwitchAssignerControlViewModel CompLimIn { get; private set; }
        public LedSwitchAssignerControlViewModel DeEsserIn { get; private set; }
        public MeterViewModel CompLimDeEssGainMeter { get; private set; }
        public LedSwitchAssignerControlViewModel LimiterMode { get; private set; }
        public LedSwitchAssignerControlViewModel DeEsserMode { get; private set; }

        public DynamicsSectionCompViewModel CurrentCompLimVm { get; private set; }

        public string OptionalInstancePrefix { get; set; }
        public int SectionNum
        {
            get { return m_sectionNum; }
            private set
            {
                m_sectionNum = value;
                OnPropertyChanged("SectionNum");
            }
        }
        private void OpenOptionsAndAddCommand(object sender, EventArgs e)
        {
            // LED on selects Limiter, off selects Comp; the change notification lets bound views
            // swap panels.
            CurrentCompLimVm = LimiterMode.BoolLedState ? Limiter : Comp;
            OnPropertyChanged("CurrentCompLimVm");
        }
        public override void Load()
        {
            base.Load();
            // With an empty prefix and section 1, names resolve under "Dynamics1."; Regular and
            // Index are fixed at 1 and 0.
            using (UIFramework.Assigner.AssignerScope assignerScope = new UIFramework.Assigner.AssignerScope()
            {
                Regularity = m_rootRegularity,
                Regular = 1,
                Index = 0,
                NamePrefix = OptionalInstancePrefix + "Dynamics" + SectionNum + "."
            })
            {
                LoadAllScopedChildren(assignerScope);
                // Only the section's own five controls are built here, while the sub-models'
                // controls are handled by LoadAllScopedChildren within the same scope.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { CompLimIn, $"CompLimIn" },
                    { DeEsserIn, $"DeEsserIn" },
                    { CompLimDeEssGainMeter, "CompLimDeEssGainMeter" },
                    { LimiterMode, $"LimiterMode" },
                    { DeEsserMode, $"DeEsserMode" },
                });
            }
        }
    }
}
