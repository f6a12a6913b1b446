/*
 * Builds the view model for one numbered overview bank: twelve strip editors, a group-name label
 * and a screen-position assigner control, all added as children. Load binds them to assigner
 * controls under the bank's "OverviewBankNN." prefix. MakeInitialAssignments registers the bank's
 * twelve select-switch functions with the overview select-switch manager and links its twelve
 * global strip control groups to function groups. Visible follows the strips: it is true while at
 * least one strip's overview bar LED state is set, and it is recomputed whenever any strip raises
 * BoolStateChanged. The select command sends a bank-derived offset to the screen-position control.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
    public class ContextInvokerDatabaseEditor : ContainerViewModel, IMakesInitialAssignments
    {
        /// <summary>
        /// Also used to build the strip editors and every assigner name, so it must be set before
        /// CreateControls runs.
        /// </summary>
        public int BankNumber { get; set; }
        public ReadOnlyObservableCollection<DiskTypeDatabaseEditor> Strips { get; private set; }
        public LabelDisplayViewModel OverviewGroupName { get; private set; }
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen
        {
            get { return bankGuiToScreen; }
        }
        /// <summary>
        /// Raises PropertyChanged only when the value actually flips, so repeated refreshes with
        /// the same result stay silent.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }
        public ICommand SelectCommand
        {
            get { return selectCommand; }
        }

        #region Constructor
        /// <summary>
        /// BankNumber is assigned first because CreateControls passes it to each strip editor.
        /// </summary>
        public ContextInvokerDatabaseEditor(int bankNumber)
        {
            BankNumber = bankNumber;

            AddChildren(OverviewGroupName = new LabelDisplayViewModel(),
                        bankGuiToScreen = new LayerPositionAssignerControlViewModel());

            CreateControls();

            selectCommand = new SimpleCommand
            {
                ExecuteDelegate = o => SelectBank(o)
            };
        }
        #endregion
        public void DeselectBank()
        {
            // The value is the number of strips in the banks before this one, for example bank 3
            // sends (3 - 1) * 12 = 24.
            bankGuiToScreen.RequestSend("OverviewNoPadding", ((BankNumber - 1) * 12));
        }

        public override void Load()
        {
            base.Load();

            // The strips are loaded with Regular set to the bank number, while the name label
            // below uses a fixed Regular of 2 and the screen control uses Raw with Index 1. Each
            // scope is disposed once its controls are built.
            using (var bankScope = new AssignerScope
            {
                NamePrefix = BankPrefix,
                Regularity = AssignerRegularity.Escape,
                Regular = BankNumber
            })
            {
                LoadAllScopedChildren(bankScope);
            }

            using (var nameScope = new AssignerScope
            {
                NamePrefix = BankPrefix,
                Regularity = AssignerRegularity.Escape,
                Regular = 2
            })
            {
                nameScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OverviewGroupName, "OverviewGroupName" }
                });
            }

            using (var screenScope = new AssignerScope
            {
                NamePrefix = BankPrefix,
                Regularity = AssignerRegularity.Raw,
                Regular = 0,
                Index = 1
            })
            {
                screenScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { AssignGuiBankToScreen, "AssignGuiBankToScreen" }
                });
            }
        }

        public void MakeInitialAssignments()
        {
            // The assigner name has no trailing dot, for example bank 7 gives "OverviewBank07".
            var bankSelectstripLink = new OverviewBankGroupAssigner(@"OverviewBank" + BankNumber.ToString("D2"), "OverviewFunctions", BankNumber, false);
            var padFunctions = new System.Collections.Generic.List<NetworkFunctionId>();
            // Pad functions are numbered 1 to 12, one per strip.
            for (var i = 0; i < 12; i++)
            {
                padFunctions.Add(new NetworkFunctionId(@"OverviewBank" + this.BankNumber.ToString("D2") + ".SelectSwitch", AssignerRegularity.Links, i + 1, 0, AssignerFunctionLocation.Local));
            }
            // The same base functions are set again by each bank that runs this method.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.Normal, AssignerFunctionLocation.Overview);
            OverviewBankSelectSwitchManager.Instance.AddBank(this.BankNumber, padFunctions, bankSelectstripLink);

            // Control group n is linked to function group n for n from 1 to 12.
            for (var i = 0; i < 12; i++)
            {
                 Singleton<GroupManager>.Instance.Assign(
                     new ControlGroupId(@"OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripControls",
                     AssignerRegularity.Links, i + 1, 0),
                     new FunctionGroupId(@"OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripFunctions",
                     AssignerRegularity.Links, i + 1, 0));
            }
        }
        #region command/event handlers
        /// <summary>
        /// The parameter is ignored.
        /// </summary>
        private void SelectBank(object parameter)
        {
            DeselectBank();
        }

        private void CreateControls()
        {
            AddChildren(Strips = Enumerable.Range(1, 12).Select((stripNumber) =>
                new DiskTypeDatabaseEditor(stripNumber, BankNumber)).BuildReadOnlyObservableCollection());

            Strips.ForEach(stripOutline =>
                                 {
                                     // Any strip's bar visibility change re-evaluates the whole
                                     // bank.
                                     stripOutline.OverviewBarVisibility.BoolStateChanged += RefreshVisibility;
                                 });
        }
        public void RefreshVisibility(object sender, System.EventArgs e)
        {
            var makeVisible = false;
            // ORs every strip's LED state. All false hides the bank, and one true strip shows it.
            Strips.ForEach(stripOutline =>
            {
                makeVisible = stripOutline.OverviewBarVisibility.BoolLedState || makeVisible;
            });
            Visible = makeVisible;
        }
        #endregion

        #region private
        private readonly LayerPositionAssignerControlViewModel bankGuiToScreen;
        private readonly ICommand selectCommand;
        private bool visible;
        private string BankPrefix
        {
            get { return "OverviewBank" + BankNumber.ToString("D2") + "."; }
        }
        #endregion
    }
}
