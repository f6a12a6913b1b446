/*
 * Models one overview bank of twelve strips, with a group-name label, a screen-assignment control
 * and a select command. The bank's visibility is derived from its strips: each strip's
 * overview-bar visibility event triggers a recount, and Visible is the OR of all strip states.
 * Load binds the children to assigner names under an "OverviewBankNN." prefix.
 * MakeInitialAssignments registers the bank's twelve select switches and pairs each strip's
 * control group with its function group.
 */
namespace OverviewScreen
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using AttachedCommandBehavior;

    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

    using PRIRORA.NetworkTypes;

    using PRIRORA.GraphicsAssignerLib;

    using PRIRORA.UIFramework.Assigner;

    using PRIRORA.UtilsLib;

    using PRIRORA.AssignerGroups;

    using PRIRORA.UIFramework;

    public class ConfigInfoConditionSet : ContainerViewModel, IMakesInitialAssignments
    {
        private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;

        private readonly ICommand selectCommand;

        private bool visible;

        /// <summary>
        /// bankNumber is 1-based, as AssignGui and the scope prefixes assume; it is stored before
        /// BuildStrips because every strip is constructed with BankNumber.
        /// </summary>
        public ConfigInfoConditionSet(int bankNumber)
        {
            BankNumber = bankNumber;

            this.AddChildren(
                this.OverviewGroupName = new LabelDisplayViewModel(),
                this.assignGuiBankToScreen = new LayerPositionAssignerControlViewModel());

            this.BuildStrips();

            this.selectCommand = new SimpleCommand { ExecuteDelegate = this.OnSelectExecute };
        }

        #region Properties

        public int BankNumber { get; set; }

        public ReadOnlyObservableCollection<SymbolTypeConditionSet> Strips { get; private set; }

        public LabelDisplayViewModel OverviewGroupName { get; private set; }

        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen
        {
            get { return this.assignGuiBankToScreen; }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.OnPropertyChanged("Visible");
                }
            }
        }

        public ICommand SelectCommand
        {
            get { return this.selectCommand; }
        }

        #endregion

        #region Methods

        public void AssignGui()
        {
            // Offsets count whole banks of twelve strips: bank 1 sends 0, and bank 3 sends (3 - 1)
            // * 12 = 24.
            this.AssignGuiBankToScreen.RequestSend("OverviewNoPadding", (this.BankNumber - 1) * 12);
        }

        private void BuildStrips()
        {
            // Strip numbers run from 1 to 12 inclusive, each strip built with this bank's number,
            // and the collection is added as a child of the bank.
            this.AddChildren(this.Strips = Enumerable.Range(1, 12).Select(this.BuildStrip).BuildReadOnlyObservableCollection());
            this.Strips.ForEach(strip => strip.OverviewBarVisibility.BoolStateChanged += this.OnChildVisibilityChanged);
        }

        public void OnChildVisibilityChanged(object sender, System.EventArgs e)
        {
            // The bank is visible when at least one strip's LED state is true. All twelve strips
            // are visited with no early exit, and the Visible setter only raises a change
            // notification when the result differs.
            var bankVisible = false;
            Strips.ForEach(delegate(SymbolTypeConditionSet strip) { bankVisible = strip.OverviewBarVisibility.BoolLedState | bankVisible; });
            this.Visible = bankVisible;
        }

        public override void Load()
        {
            base.Load();

            // The prefix pads the bank number to two digits, so bank 7 gives "OverviewBank07.",
            // and the scoped children load with this bank's number as the global strip regular.
            using (var scope = new AssignerScope
                                {
                                    NamePrefix = "OverviewBank" + this.BankNumber.ToString("D2") + ".",
                                    Regularity = AssignerRegularity.GlobalStrip,
                                    Regular = this.BankNumber
                                })
            {
                this.LoadAllScopedChildren(scope);
            }

            // Unlike the children's scope, the group-name label uses the fixed regular 2 for every
            // bank; only the name prefix varies.
            using (var scope = new AssignerScope
                     {
                         NamePrefix = "OverviewBank" + this.BankNumber.ToString("D2") + ".",
                         Regularity = AssignerRegularity.GlobalStrip,
                         Regular = 2
                     })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { this.OverviewGroupName, "OverviewGroupName" } });
            }

            // The screen-assignment control is addressed through a Special scope with regular 0
            // and index 1 rather than a strip regular.
            using (var scope = new AssignerScope
                     {
                         NamePrefix = "OverviewBank" + this.BankNumber.ToString("D2") + ".",
                         Regularity = AssignerRegularity.Special,
                         Regular = 0,
                         Index = 1
                     })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { this.AssignGuiBankToScreen, "AssignGuiBankToScreen" } });
            }
        }

        public void MakeInitialAssignments()
        {
            var bankGroupAssigner = new OverviewBankGroupAssigner("OverviewBank" + this.BankNumber.ToString("D2"), "OverviewFunctions", this.BankNumber, false);

            List<NetworkFunctionId> selectSwitchFunctions = new List<NetworkFunctionId>();

            // Select switch functions take regulars 1 to 12, one per strip under this bank's
            // prefix, and the list is in strip order.
            for (int strip = 0; strip < 12; ++strip)
            {
                selectSwitchFunctions.Add(new NetworkFunctionId("OverviewBank" + this.BankNumber.ToString("D2") + ".SelectSwitch", AssignerRegularity.Regular, 1 + strip, 0, AssignerFunctionLocation.Global));
            }

            // The shared manager's base functions are set with the same arguments each time a bank
            // makes its assignments, and this happens before the bank is added.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.Bank, AssignerFunctionLocation.Local);

            OverviewBankSelectSwitchManager.Instance.AddBank(this.BankNumber, selectSwitchFunctions, bankGroupAssigner);

            for (int strip = 0; strip < 12; ++strip)
            {
                // Control group n of this bank is paired with function group n, for n from 1 to
                // 12.
                Singleton<GroupManager>.Instance.Assign(new ControlGroupId("OverviewBank" + this.BankNumber.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Regular, 1 + strip, 0), new FunctionGroupId("OverviewBank" + this.BankNumber.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Regular, 1 + strip, 0));
            }
        }

        private void OnSelectExecute(object parameter)
        {
            this.AssignGui();
        }
        #endregion



        private SymbolTypeConditionSet BuildStrip(int stripNumber)
        {
            return new SymbolTypeConditionSet(stripNumber, this.BankNumber);
        }
    }
}
