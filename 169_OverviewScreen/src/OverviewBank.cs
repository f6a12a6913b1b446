/*
 * Models one bank of twelve strips on the overview screen. The constructor builds a group-name
 * label, a layer-position assigner control and the strips, then subscribes to each strip's
 * overview-bar state so that the bank's Visible flag follows them. Load registers the children and
 * the two controls under scopes named with the zero-padded bank number. MakeInitialAssignments
 * gives the shared select-switch manager twelve select-switch ids for this bank and pairs twelve
 * control groups with function groups. SelectBank, also reached through SelectCommand, sends a
 * layer position derived from the bank number.
 */
using PRIRORA.UIFramework;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using System;

namespace OverviewScreen
{
    public class OverviewBank : ContainerViewModel, IMakesInitialAssignments
    {
        public OverviewBank(int bankNumber)
        {
            BankNumber = bankNumber;

            // Each assignment inside the argument list sets the backing field first, so the
            // properties and the children collection hold the same instances.
            AddChildren(
                OverviewGroupName = new LabelDisplayViewModel(),
                assignGuiBankToScreen = new LayerPositionAssignerControlViewModel()
                );
            // This must come after BankNumber is set, because each strip is constructed with the
            // bank number.
            CreateStrips();
            selectCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteSelect
            };
        }

        public int BankNumber { get { return bankNumber; } set { bankNumber = value; } }

        public ReadOnlyObservableCollection<ActivatorEditorEditorSerializer> Strips { get { return strips; } private set { strips = value; } }
        public LabelDisplayViewModel OverviewGroupName { get { return overviewGroupName; } private set { overviewGroupName = value; } }
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen { get { return assignGuiBankToScreen; } }

        /// <summary>
        /// PropertyChanged is raised only on an actual change, so repeated strip events with the
        /// same outcome send no notification.
        /// </summary>
        public bool Visible {
            get { return visible; }
            set {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public ICommand SelectCommand { get { return selectCommand; } }

        public void SelectBank()
        {
            // The offset is the zero-based bank index times twelve, the strip count per bank: bank
            // 1 sends 0 and bank 3 sends 24.
            AssignGuiBankToScreen.RequestSend("OverviewNoPadding", (BankNumber - 1) * 12);
        }

        private void CreateStrips()
        {
            // The strips are numbered 1 to 12 and added as children before each one is subscribed.
            AddChildren(Strips = EnumerableExtensions.BuildReadOnlyObservableCollection(Enumerable.Range(1, 12).Select(CreateStrip)));
            Strips.ForEach(SubscribeToStrip);
        }

        public void OnStripVisibilityChanged(object sender, EventArgs e)
        {
            bool anyVisible = false;
            // This ORs the LED state of every strip. The lambda visits all strips rather than
            // stopping at the first true one, and with no strips Visible becomes false.
            Strips.ForEach(strip => anyVisible = strip.OverviewBarVisibility.BoolLedState || anyVisible);
            Visible = anyVisible;
        }

        public override void Load()
        {
            base.Load();

            // All three scopes share the prefix, padded to two digits by D2: bank 7 gives
            // "OverviewBank07." and bank 41 gives "OverviewBank41.". Only this first scope uses
            // the bank number as Regular.
            using (var scope = new AssignerScope
            {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                Regularity = AssignerRegularity.Global,
                Regular = BankNumber
            })
                LoadAllScopedChildren(scope);
            // The group-name label uses a fixed Regular value instead of the bank number, so every
            // bank builds it with the same setting apart from the prefix.
            using (var scope = new AssignerScope
            {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                Regularity = AssignerRegularity.Global,
                Regular = 2
            })
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                { OverviewGroupName, "OverviewGroupName" },
                });
            // The screen-assign control is built in a Surface scope with index 1 rather than in a
            // Global scope.
            using (var scope = new AssignerScope
            {
                NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
                Regularity = AssignerRegularity.Surface,
                Regular = 0,
                Index = 1
            })
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                { AssignGuiBankToScreen, "AssignGuiBankToScreen" },
                });            
        }

        public void MakeInitialAssignments()
        {
            // The group name is the same prefix without the trailing dot, for example
            // "OverviewBank07".
            var bankGroup = new OverviewBankGroupAssigner(
                "OverviewBank" + BankNumber.ToString("D2"),
                "OverviewFunctions",
                BankNumber
                ,false
                );
            var functionIds = new List<NetworkFunctionId>();
            // This builds select-switch ids indexed 1 to 12, matching the strip numbers.
            for (int i = 0; i < 12; i++)
            {
                functionIds.Add(
                    new NetworkFunctionId(
                        "OverviewBank" + BankNumber.ToString("D2") + ".SelectSwitch"
                      , AssignerRegularity.Index
                      , 1 + i
                    ));
            }
            // Every bank passes these same arguments to the shared singleton, and here the call
            // comes before AddBank registers this bank.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls",
                                                                    0,
                                                                    true,
                                                                    SelectSwitchManager.SelectSwitchMode.SelectPin16,
                                                                    AssignerFunctionLocation.StripAssignArea);

            OverviewBankSelectSwitchManager.Instance.AddBank(BankNumber, functionIds, bankGroup);

            // Control group i is paired with function group i for indices 1 to 12, both named
            // under this bank's prefix.
            for (int i = 0; i < 12; i++)
            {
                Singleton<GroupManager>.Instance.Assign(new ControlGroupId(
                    "OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripControls",
                    AssignerRegularity.Index,
                    1 + i,
                    0),
                    new FunctionGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripFunctions",
                    AssignerRegularity.Index,
                    1 + i,
                    0));
            }
        }

        private void ExecuteSelect(object parameter)
        {
            SelectBank();
        }
        private ActivatorEditorEditorSerializer CreateStrip(int stripNumber)
        {
            return new ActivatorEditorEditorSerializer(stripNumber, BankNumber);
        }

        private void SubscribeToStrip(ActivatorEditorEditorSerializer strip)
        {
            // The handler stays attached for the strip's lifetime, because the code never
            // unsubscribes it.
            strip.OverviewBarVisibility.BoolStateChanged += OnStripVisibilityChanged;
        }

        private bool visible;
        private int bankNumber;
        private ReadOnlyObservableCollection<ActivatorEditorEditorSerializer> strips;
        private LabelDisplayViewModel overviewGroupName;
        private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;
        private readonly ICommand selectCommand;
    }
}
