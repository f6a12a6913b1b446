/*
 * Builds the EQ panel's view model tree and binds it to assigner controls under one name prefix.
 * The constructor creates the panel-select switch and five child view models. Load then opens a
 * root scope with the supplied regularity, extends it with OptionalInstancePrefix plus
 * "SsFullEQ.", and loads all five children in that scope before disposing both scopes.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails.EqFilters;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class EqVm : SelectablePanelViewModel
    {
        /// <summary>
        /// regs sets the root scope's regularity; its Regular is 1.
        /// </summary>
        public EqVm(AssignerRegularity regs)
        {
            m_rootRegularity = regs;

            // Empty by default, so names start at "SsFullEQ."; setting this before Load puts a
            // prefix in front of that scope name.
            OptionalInstancePrefix = "";

            // Build selectable controls
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>()
            {
                {"EQSelected", (PanelSelect = new LedSwitchAssignerControlViewModel())}
            };

            // The same instances are kept in the properties below, so callers reach the children
            // that AddChildren registered.
            AddChildren(
                new UIFramework.ViewModel[]
                {
                    TransferFunction = new EQDisplayViewModel(200, 6),
                    EQ = new EqViewModel(),
                    Filters = new FiltersVm(),
                    BandParameterValueLabels = new BandParameterValueLabelsVm(),
                    BandFilterType = new EqFilterTypeVm()
                });
        }

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

        public EQDisplayViewModel TransferFunction { get; private set; }

        public EqViewModel EQ { get; private set; }
        public FiltersVm Filters { get; private set; }
        public EqFilterTypeVm BandFilterType { get; private set; }
        public BandParameterValueLabelsVm BandParameterValueLabels { get; private set; }

        /// <summary>
        /// Read each time Load runs to build the child scope name.
        /// </summary>
        public string OptionalInstancePrefix { get; set; }

        public override void Load()
        {
            base.Load();

            // Both scopes are disposed when the using blocks end, after every child has been
            // loaded.
            using (
                AssignerScope rootScope = new AssignerScope
                {
                    Regularity = m_rootRegularity,
                    Regular = 1,
                })
            {
                // Create a child scope that subsequent assigner control builders can extend into
                using (AssignerScope childScope = rootScope.Extend(OptionalInstancePrefix + "SsFullEQ."))
                {
                    // All five children receive the same extended scope and are loaded in the
                    // listed order.
                    childScope.Load(TransferFunction, EQ, Filters, BandParameterValueLabels, BandFilterType);
                }
            }
        }
    }
}
