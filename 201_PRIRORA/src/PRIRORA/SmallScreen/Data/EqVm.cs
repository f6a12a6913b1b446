/*
 * Builds the view model for a small-screen parametric EQ panel: a panel-select switch, an EQ
 * control view model and six filter-slope switches, three high-pass and three low-pass. The
 * constructor creates every control and adds all but the select switch as children. Load then
 * binds them in one per-console scope at regular 1, first the EQ control under a "BayFullEq."
 * extension and then the six switches by name, reading the properties the constructor filled.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SmallScreen.Data
{
    public class EqVm : SelectablePanelViewModel
    {
        /// <summary>
        /// Per-console regularity used for every binding Load makes; being const, callers read it
        /// through the type rather than an instance.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private readonly LedSwitchAssignerControlViewModel m_selectLabel;
        private EqControlViewModel m_eqControlVm;
        private LedSwitchAssignerControlViewModel m_hp24db;
        private LedSwitchAssignerControlViewModel m_hp18db;
        private LedSwitchAssignerControlViewModel m_hp12db;
        private LedSwitchAssignerControlViewModel m_lp24db;
        private LedSwitchAssignerControlViewModel m_lp18db;
        private LedSwitchAssignerControlViewModel m_lp12db;

        public EqVm()
        {
            // The select switch goes only into SelectableViewControls under "EQSelected", not into
            // the children list; assigning the field inside the initializer makes PanelSelect
            // return that same instance.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "EQSelected", m_selectLabel = new LedSwitchAssignerControlViewModel() } };

            AddChildren(EqControlVm = new EqControlViewModel(EffectsRackType.ParametricEQ),
                        HP24db = new LedSwitchAssignerControlViewModel(),
                        HP18db = new LedSwitchAssignerControlViewModel(),
                        HP12db = new LedSwitchAssignerControlViewModel(),
                        LP24db = new LedSwitchAssignerControlViewModel(),
                        LP18db = new LedSwitchAssignerControlViewModel(),
                        LP12db = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel PanelSelect => m_selectLabel;

        public EqControlViewModel EqControlVm
        {
            get => m_eqControlVm;
            private set => m_eqControlVm = value;
        }

        public LedSwitchAssignerControlViewModel HP24db
        {
            get => m_hp24db;
            private set => m_hp24db = value;
        }

        public LedSwitchAssignerControlViewModel HP18db
        {
            get => m_hp18db;
            private set => m_hp18db = value;
        }

        public LedSwitchAssignerControlViewModel HP12db
        {
            get => m_hp12db;
            private set => m_hp12db = value;
        }

        public LedSwitchAssignerControlViewModel LP24db
        {
            get => m_lp24db;
            private set => m_lp24db = value;
        }

        public LedSwitchAssignerControlViewModel LP18db
        {
            get => m_lp18db;
            private set => m_lp18db = value;
        }

        public LedSwitchAssignerControlViewModel LP12db
        {
            get => m_lp12db;
            private set => m_lp12db = value;
        }

        public override void Load()
        {
            base.Load();

            // Every binding in this panel uses the panel's regularity at regular 1, where the small
            // screen's groups list it; disposing the scope ends the binding pass.
            using (AssignerScope assignerScope = new AssignerScope() { Regularity = Regularity, Regular = 1 })
            {
                // The EQ control binds in an extended scope, so its names sit under "BayFullEq.",
                // while the six switches below bind directly in the outer scope.
                assignerScope.Extend("BayFullEq.").Load(EqControlVm);
                // Each switch binds under the string paired with it, e.g. HP24db under "HP24db"; a
                // control listed twice would be a duplicate dictionary key and throw while the
                // dictionary is built.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() { { HP24db, "HP24db" }, { HP18db, "HP18db" }, { HP12db, "HP12db" }, { LP24db, "LP24db" }, { LP18db, "LP18db" }, { LP12db, "LP12db" } });
            }
        }
    }
}
