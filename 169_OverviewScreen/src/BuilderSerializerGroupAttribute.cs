using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using LayerPositionAssignerControlViewModel = PRIRORA.UIFramework.Assigner.LayerPositionAssignerControlViewModel;
using PRIRORA.UtilsLib;
using AttachedCommandBehavior;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace OverviewScreen
{
    /// <summary>
    /// View model for one bank of channel bars on the overview screen.
    /// </summary>
    /// <seealso cref="PRIRORA.UIFramework.Assigner.ContainerViewModel" />
    /// <seealso cref="PRIRORA.UIFramework.Assigner.IMakesInitialAssignments" />
    public class BuilderSerializerGroupAttribute : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// The visible
        /// </summary>
        private bool visible = false;

        /// <summary>
        /// The assign gui bank to screen
        /// </summary>
        private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderSerializerGroupAttribute"/> class.
        /// </summary>
        /// <param name="bankNumber">The bank number.</param>
        public BuilderSerializerGroupAttribute(int bankNumber)
        {
            // Banks are numbered from 1, because the screen offset and the two-digit name prefix
            // both assume this.
            BankNumber = bankNumber;
            AddChildren(new ViewModel[]
            {
                OverviewGroupName = new LabelDisplayViewModel(),
                assignGuiBankToScreen = new LayerPositionAssignerControlViewModel()
            });

            // The strips have to exist before Load, which loads them as scoped children of the
            // bank scope.
            CreateStrips();

            SelectCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelect
            };

        }

        /// <summary>
        /// Gets the bank number.
        /// </summary>
        /// <value>
        /// The bank number.
        /// </value>
        public int BankNumber { get; set; }
        /// <summary>
        /// Gets the strips.
        /// </summary>
        /// <value>
        /// The strips.
        /// </value>
        public ReadOnlyObservableCollection<StubManagerGroupAttribute> Strips { get; private set; }

        /// <summary>
        /// Gets the overview group name.
        /// </summary>
        /// <value>
        /// The overview group name.
        /// </value>
        public LabelDisplayViewModel OverviewGroupName { get; private set; }
        /// <summary>
        /// Gets the assign gui bank to screen.
        /// </summary>
        /// <value>
        /// The assign gui bank to screen.
        /// </value>
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen { get { return assignGuiBankToScreen; } }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BuilderSerializerGroupAttribute"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get { return visible; }

            set
            {
                // PropertyChanged is raised only on a real change, so repeated recalculations with
                // the same result cause no rebinding.
                if (visible != value) {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Gets the select command.
        /// </summary>
        /// <value>
        /// The select command.
        /// </value>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// Assigns this bank to the overview screen.
        /// </summary>
        public void ExitSolutionAndClearServer()
        {
            // The offset is the first channel of the bank counted from zero: bank 1 gives 0, and
            // bank 3 gives 24.
            AssignGuiBankToScreen.RequestSend("OverviewNoPadding", (BankNumber - 1) * 12);
        }
        /// <summary>
        /// Creates the strips and hooks their overview bar visibility changes.
        /// </summary>
        private void CreateStrips()
        {
            // Strips are numbered 1 to 12 to match the regular indices used in LoadInScope and
            // MakeInitialAssignments.
            AddChildren(Strips = Enumerable.Range(1, 12).Select(CreateStrip).BuildReadOnlyObservableCollection());
            Strips.ForEach(HookOverviewBarVisibilityChange);
        }

        /// <summary>
        /// Strips the overview visible changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void ListMemoryAndClearServer(object sender, EventArgs e)
        {
            bool anyVisible = false;

            // The bank is visible if at least one strip's visibility LED is on; with every strip
            // off, the bank is hidden.
            Strips.ForEach(aBankStrip => anyVisible = aBankStrip.OverviewBarVisibility.BoolLedState || anyVisible);

            Visible = anyVisible;
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // The prefix pads the bank number to two digits, so bank 5 gives "OverviewBank05.",
            // and the strips inside extend this scope.
            using (var childScope = new AssignerScope {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                    Regularity = AssignerRegularity.Irregular,
                    Regular = BankNumber
            }) {
                LoadAllScopedChildren(childScope);
            }
            // The group name is built with a fixed regular value of 2, unlike the bank scope
            // above, which uses the bank number.
            using (var childScope = new AssignerScope {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                    Regularity = AssignerRegularity.Irregular,
                    Regular = 2
            }) {
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                    {OverviewGroupName, "OverviewGroupName"}
                });
            }

            // The screen assignment control is built without regularity, using index 1.
            using (var childScope = new AssignerScope {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                    Regularity = AssignerRegularity.None,
                    Regular = 0,
                    Index = 1
            }) {
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {AssignGuiBankToScreen, "AssignGuiBankToScreen"}
                });
            }

        }

        /// <summary>
        /// Makes the initial assignments.
        /// </summary>
        public void MakeInitialAssignments()
        {
            // The group name here has no trailing dot, unlike the scope prefixes used in Load.
            var aBankGroupAssigner = new OverviewBankGroupAssigner(
                "OverviewBank" + BankNumber.ToString("D2"),
                "OverviewFunctions",
                BankNumber,
                false
            );

            var observableFunctionIds = new List<NetworkFunctionId>();
            // Function ids use 1-based strip numbers, so they line up with the strips' regular
            // indices.
            for (int bankStripCounter = 0; bankStripCounter < 12; bankStripCounter++)
                observableFunctionIds.Add(new NetworkFunctionId(
                    "OverviewBank" + BankNumber.ToString("D2") + ".SelectSwitch",
                    AssignerRegularity.Regular,
                    1 + bankStripCounter,
                    0));

            // The select switch manager receives the twelve select functions of the bank together
            // with its group assigner.
            OverviewBankSelectSwitchManager.Instance.AddBank(BankNumber, observableFunctionIds, aBankGroupAssigner);

            // Each strip's global strip controls are tied to the matching global strip functions
            // of the same bank and strip number.
            for (int bankStripCounter = 0; bankStripCounter < 12; bankStripCounter++)
                Singleton<GroupManager>.Instance.Assign(
                    new ControlGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Regular, 1 + bankStripCounter, 0),
                    new FunctionGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Regular, 1 + bankStripCounter, 0));
        }

        /// <summary>
        /// Executes the select.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteSelect(object parameter)
        {
            ExitSolutionAndClearServer();
        }

        /// <summary>
        /// Creates the view model for a bank strip.
        /// </summary>
        /// <param name="aBankStrip">A bank strip.</param>
        /// <returns>The view model of the bank strip.</returns>
        private StubManagerGroupAttribute CreateStrip(int aBankStrip)
        {
            return new StubManagerGroupAttribute(aBankStrip, BankNumber);
        }

        /// <summary>
        /// Hooks the overview bar visibility change.
        /// </summary>
        /// <param name="aBankStrip">A bank strip.</param>
        private void HookOverviewBarVisibilityChange(StubManagerGroupAttribute aBankStrip)
        {
            // The handler is added and never removed; the strips live exactly as long as their
            // bank, so the bank holds them all for that time.
            aBankStrip.OverviewBarVisibility.BoolStateChanged += ListMemoryAndClearServer;
        }
    }
}
