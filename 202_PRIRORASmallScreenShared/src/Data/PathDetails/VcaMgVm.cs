/*
 * Presents VCA and mute-group details as a selectable panel with one selection switch, Count
 * detail view models of each kind and a paging control for each list. Load runs the base load,
 * then binds the scoped children and both paging controls in one scope. That scope takes its
 * regularity from the constructor and its name prefix from OptionalInstancePrefix followed by
 * "SsVcaMg.".
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class VcaMgVm : SelectablePanelViewModel
    {
        /// <summary>
        /// Set once in the constructor and reported by Count; both detail lists are sized from it.
        /// </summary>
        private readonly int m_count;

        public VcaMgVm(AssignerRegularity regs, int vcaCount = 16)
        {
            m_count = vcaCount;
            // Kept for Load, which uses it as the regularity of the binding scope.
            m_rootRegularity = regs;
            SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel> { { "VcaMgSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };

            // Count is read after m_count is set, so the default of 16 gives VCAs numbered 1 to
            // 16, a count of 0 gives empty lists, and a negative count makes Enumerable.Range
            // throw.
            AddChildren(Vcas = new ObservableCollection<VcaDetailsViewModel>(System.Linq.Enumerable.Range(1, Count).Select(number => new VcaDetailsViewModel { Number = number })));
            AddChildren(MuteGroups = new ObservableCollection<MuteGroupDetailsViewModel>(System.Linq.Enumerable.Range(1, Count).Select(number => new MuteGroupDetailsViewModel { Number = number })));

            AddChildren(
                VcasPaging = new IntAssignerControlViewModel(0),
                MuteGroupsPaging = new IntAssignerControlViewModel(0)
                );

        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

        public ObservableCollection<VcaDetailsViewModel> Vcas { get; private set; }
        public ObservableCollection<MuteGroupDetailsViewModel> MuteGroups { get; private set; }

        public IntAssignerControlViewModel VcasPaging { get; private set; }
        public IntAssignerControlViewModel MuteGroupsPaging { get; private set; }


        public int Count { get { return m_count; } }

        public LedSwitchAssignerControlViewModel Lock { get; set; }

        /// <summary>
        /// Read only when Load builds its scope, so it must be set before Load to take effect; null
        /// concatenates as empty, leaving the prefix as "SsVcaMg." alone.
        /// </summary>
        public string OptionalInstancePrefix { get; set; }

        public override void Load()
        {
            base.Load();
            using (var assignScope = new AssignerScope {Regularity = m_rootRegularity, Regular = 1, Index = 0, NamePrefix = OptionalInstancePrefix + "SsVcaMg."}) 
            {
                  LoadAllScopedChildren(assignScope);

                  // Here the section names are written into each control name instead of being
                  // added with Extend.
                  assignScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> { { VcasPaging, "VCADetails.Paging" }, { MuteGroupsPaging, "MGDetails.Paging" }});
            }
        }
    }
}
