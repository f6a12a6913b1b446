/*
 * Models one overview bank of twelve strips, numbered from one, each built with this bank's
 * number. Construction creates the group-name label and the layer-position control as children,
 * then the strips. It also hooks every strip's overview-bar state so that the bank's Visible flag
 * follows the strips. Load binds the children to assigner names prefixed with the two-digit bank
 * number. MakeInitialAssignments registers the bank's per-strip select switches and
 * control-to-function group pairs with shared singleton managers. The select command asks the
 * layer-position control to send this bank's strip offset.
 */
namespace OverviewScreen {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using AttachedCommandBehavior;
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    public class ActionSetMethodTree : ContainerViewModel, IMakesInitialAssignments {
        private bool visible;
        private int bankNumber;
        private ReadOnlyObservableCollection<ResourceConverterMethodTree> strips;
        private PRIRORA.UIFramework.Assigner.LabelDisplayViewModel overviewGroupName;
        private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;
        private readonly ICommand selectCommand;

        public ActionSetMethodTree(int bankNumber) {
            // BankNumber must be set before CreateStrips runs, because each strip is constructed
            // with the current bank number.
            BankNumber = bankNumber;
            AddChildren(OverviewGroupName = new LabelDisplayViewModel(), assignGuiBankToScreen = new LayerPositionAssignerControlViewModel());
            CreateStrips();
            selectCommand = new SimpleCommand { ExecuteDelegate = OnSelect };
        }

        public int BankNumber {
            get { return bankNumber; }
            set { bankNumber = value; }
        }

        public ReadOnlyObservableCollection<ResourceConverterMethodTree> Strips {
            get { return strips; }
            private set { strips = value; }
        }

        public LabelDisplayViewModel OverviewGroupName {
            get { return overviewGroupName; }
            private set { overviewGroupName = value; }
        }

        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen {
            get { return assignGuiBankToScreen; }
        }

        public bool Visible {
            get { return visible; }
            set {
                // A change is raised only when the value actually differs, so recomputing an
                // unchanged aggregate from strip events sends no notification.
                if (visible != value) {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public ICommand SelectCommand {
            get { return selectCommand; }
        }

        public void CheckStoreAndPublishLine() {
            // The offset counts the strips in all earlier banks; for example, bank 3 sends (3 - 1)
            // * 12 = 24 with the "OverviewNoPadding" argument.
            AssignGuiBankToScreen.RequestSend("OverviewNoPadding", (BankNumber - 1) * 12);
        }

        private void CreateStrips() {
            // Strips are added as children first, and then each is hooked so that any change in
            // its overview-bar state recomputes the bank's visibility.
            AddChildren(Strips = Enumerable.Range(1, 12).Select(CreateStrip).BuildReadOnlyObservableCollection());
            Strips.ForEach(SubscribeToStrip);
        }

        public void AllocateConditionAndPublishLine(object sender, EventArgs e) {
            // Visible becomes true when at least one strip's overview-bar LED state is true, and
            // false only when all twelve are false; the local function ORs each strip into this
            // captured flag.
            var anyVisible = false;
            Strips.ForEach(AccumulateVisibility);
            Visible = anyVisible;

            void AccumulateVisibility(ResourceConverterMethodTree strip) {
                anyVisible |= strip.OverviewBarVisibility.BoolLedState;
            }
        }

        public override void Load() {
            base.Load();
            // D2 pads the bank number, so bank 5 gives the prefix "OverviewBank05." and bank 41
            // gives "OverviewBank41."; the scoped children load with Regular set to the bank
            // number.
            using (var scope = new AssignerScope { NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.regular, Regular = BankNumber }) {
                LoadAllScopedChildren(scope);
            }

            // The group-name label is built in a separate scope whose Regular is fixed at 2 rather
            // than set to the bank number.
            using (var scope = new AssignerScope { NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.regular, Regular = 2 }) {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { OverviewGroupName, "OverviewGroupName" } });
            }

            // The layer-position control is built as subsection index 1 with Regular 0, under the
            // same bank prefix.
            using (
                var scope = new AssignerScope { NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.subsection, Regular = 0, Index = 1 }) {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { AssignGuiBankToScreen, "AssignGuiBankToScreen" } });
            }
        }

        public void MakeInitialAssignments() {
            var bankGroupAssigner = new OverviewBankGroupAssigner("OverviewBank" + BankNumber.ToString("D2"), "OverviewFunctions", BankNumber, false);

            // One surface select-switch function is made per strip, with strip indices 1 to 12,
            // and the list is handed to the shared manager in strip order.
            List<NetworkFunctionId> selectSwitchFunctions = new List<NetworkFunctionId>();
            for (int strip = 0; strip < 12; strip++) {
                selectSwitchFunctions.Add(new NetworkFunctionId("OverviewBank" + BankNumber.ToString("D2") + ".SelectSwitch", AssignerRegularity.strip, 1 + strip, 0, AssignerFunctionLocation.surface));
            }

            // The shared manager's base functions are set before this bank is added, and every
            // bank repeats this call with the same arguments.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.SELECT_MODE_HOLD_REVERTS);
            OverviewBankSelectSwitchManager.Instance.AddBank(BankNumber, selectSwitchFunctions, bankGroupAssigner);
            // Each strip's global control group is assigned to the function group with the same
            // strip index, from 1 to 12.
            for (int strip = 0; strip < 12; strip++) {
                Singleton<GroupManager>.Instance.Assign(
                    new ControlGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripControls", AssignerRegularity.strip, 1 + strip, 0),
                    new FunctionGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.strip, 1 + strip, 0));
            }
        }

        private void OnSelect(object parameter) {
            CheckStoreAndPublishLine();
        }

        private ResourceConverterMethodTree CreateStrip(int stripNumber) {
            return new ResourceConverterMethodTree(stripNumber, BankNumber);
        }

        private void SubscribeToStrip(ResourceConverterMethodTree strip) {
            strip.OverviewBarVisibility.BoolStateChanged += AllocateConditionAndPublishLine;
        }
    }
}
