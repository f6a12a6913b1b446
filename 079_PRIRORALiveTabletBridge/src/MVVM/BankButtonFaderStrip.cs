/*
 * Builds the view models for a bank-select button and the twelve fader strips it shows, and keeps
 * them in step with layer metadata. The constructor creates the button, binds its control to a
 * BankSelectionFunction, and adds one BankButtonFaderStrip per fader position. Load then scopes
 * the children so that each strip builds its Gain and Meter controls under a name made from its
 * bank number and position. Update is the refresh path: it pushes active-layer and content state
 * into the bank function, then calls UpdateDisplay. UpdateDisplay routes each fader's control
 * group to the function group of its metadata entry, or to none, and sets the display name and
 * input validity.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// One fader position of a bank: a gain control and a meter, both registered as children in the
    /// constructor and bound to assigner controls in Load.
    /// </summary>
    public class BankButtonFaderStrip : ContainerViewModel
    {
        private readonly int m_stripIdx;
        private readonly int m_butttonIdx;
        private readonly string m_instPrefix;

        public RealAssignerControlViewModel FaderGain { get; set; }
        public TabletPathSignalViewModel Meter { get; private set; }

        public BankButtonFaderStrip(string instPrefix, int buttonIndex, int stripIdx)
        {
            AddChildren(new UIFramework.ViewModel[]
            {
                FaderGain = new RealAssignerControlViewModel(),
                Meter = new TabletPathSignalViewModel()
            });
            m_stripIdx = stripIdx;
            m_instPrefix = instPrefix;
            m_butttonIdx = buttonIndex;
        }

        public override void Load()
        {
            base.Load();

            // Per-layer scope with regular 1, extended by a name unique to bank and strip; for
            // button index 8 and strip 3 the scope prefix becomes instPrefix +
            // "BankControls8Fader3.".
            var instScope = new AssignerScope() { Regularity = AssignerRegularity.PerLayer, Regular = 1 }.Extend(m_instPrefix + "BankControls" + m_butttonIdx + "Fader" + m_stripIdx + ".");
            LoadAllScopedChildren(instScope);

            // Maps each child to its control name within the strip scope.
            instScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { FaderGain, "Gain" },
                { Meter, "Meter" },
            });
        }

        /// <summary>
        /// Called for every strip by UpdateBankButtons.
        /// </summary>
        public void UpdateMeter() => Meter.UpdateAllMeterDisplayComponents();
    }

    /// <summary>
    /// One bank-select button with its twelve fader strips; the button drives a
    /// BankSelectionFunction whose regular is the strip index, and Update keeps the function and
    /// the display in step with a StripGroupAssigner.
    /// </summary>
    public class BankSelectAssignerControlViewModel : ContainerViewModel
    {
        #region Private Variables

        private readonly int m_stripIndex;
        private readonly string m_instancePrefix;
        private readonly BankSelectionFunction m_bankFunc;
        private InputValidity m_inputValid;
        private string m_bankDisplayName;

        #endregion Private Variables

        #region Public Properties
        public List<BankButtonFaderStrip> FaderStrips { get; set; }
        public LedSwitchAssignerControlViewModel BankButton { get; }
       
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Raises PropertyChanged only when the value differs; UpdateDisplay sets it from whether
        /// any strip in the bank has content.
        /// </summary>
        public InputValidity InputValid
        {
            get => m_inputValid;
            set
            {
                if (m_inputValid == value)
                {
                    return;
                }
                m_inputValid = value;
                OnPropertyChanged(nameof(InputValid));
            }
        }

        /// <summary>
        /// bankSelDelegate is stored by the bank function and invoked when a switch input selects
        /// this bank.
        /// </summary>
        public BankSelectAssignerControlViewModel(int stripIdx, string instPrefix, int layerIndex, int bankIndex, BankSelectionFunction.BankSelectedDelegate bankSelDelegate) 
        {
            m_stripIndex = stripIdx;
            m_instancePrefix = instPrefix;

            AddChildren(new UIFramework.ViewModel[] { BankButton = new LedSwitchAssignerControlViewModel() });

            FaderStrips = new List<BankButtonFaderStrip>();

            // Twelve strips, matching NumberOfStrips in LayerDataListener and the number of
            // Regulars entries that UpdateDisplay reads for each bank.
            for (var i = 0; i < 12; i++)
            {

                // The button index is a 1-based bank number across layers of five banks each:
                // layer 1, bank 2 gives 1 * 5 + 2 + 1 = 8.
                FaderStrips.Add(new BankButtonFaderStrip(m_instancePrefix, (layerIndex * 5) + bankIndex + 1, i));
                AddChildren(new UIFramework.ViewModel[] { FaderStrips.Last() }); ;
            }

            // Scoped per bay by strip index, so each bank button gets its own control named prefix
            // + "BankControl" + index + ".BankButton".
            var instScope = new AssignerScope() { Regularity = AssignerRegularity.PerBay, Regular = m_stripIndex };
            BankButton.BuildAssignerControl(instScope, m_instancePrefix + "BankControl" + m_stripIndex + ".BankButton");

            // The function uses the same per-bay regular as the button; Update later reads that
            // regular back, minus one, as the zero-based bank index.
            m_bankFunc = new BankSelectionFunction(m_instancePrefix + "bankfunc" + m_stripIndex, AssignerRegularity.PerBay, m_stripIndex, 0, layerIndex, bankIndex, bankSelDelegate);
            // Binds the button's control id to the function's id.
            Assigner.TheAssigner.AssignById(BankButton.ControlId, m_bankFunc.Id);       
        }

        public override void Load()
        {
            base.Load();

            // Per-console scope named by strip index; each fader strip extends its own scope again
            // in its Load.
            var instScope = new AssignerScope() { Regularity = AssignerRegularity.PerConsole, Regular = m_stripIndex }.Extend(m_instancePrefix + "BankControls" + m_stripIndex);
          
            LoadAllScopedChildren(instScope);
        }

        /// <summary>
        /// Refreshes the meters of all twelve fader strips; the null-conditional call skips null
        /// entries in the list.
        /// </summary>
        public void UpdateBankButtons()
        {
            foreach (var strip in FaderStrips)
            {
                strip?.UpdateMeter();
            }
        }

        /// <summary>
        /// Notifies only on change; UpdateDisplay writes either the metadata name or one built from
        /// display numbers.
        /// </summary>
        public string BankDisplayName
        {
            get
                => m_bankDisplayName;
        
            set
            {
                if (m_bankDisplayName == value)
                {
                    return;
                }
                m_bankDisplayName = value;
                OnPropertyChanged(nameof(BankDisplayName));
            }
        }

        /// <summary>
        /// bankIndex is zero-based across all layers, five banks per layer. The guard returns when
        /// metadata is null or has too few layers: with two layers, bankIndex 9 passes (10 &lt; 10
        /// is false) and bankIndex 10 returns.
        /// </summary>
        public void UpdateDisplay(List<LayerData> metadata, RegularAndRegularity activeRegularity, int bankIndex)
        {
            if (metadata == null || metadata.Count * 5 < bankIndex + 1)
            {
                return;
            }

            // For bankIndex 7: layer 7 / 5 = 1, and bank 7 % 5 = 2 within it.
            int layerIndex = bankIndex / 5;
            int bankIndexWithinLayer = bankIndex % 5;
            bool validContent = false;          
          
            for (int i = 0; i < FaderStrips.Count; i++)
            {             
                FunctionGroupId faderPassthroughGroup;
                AssignerRegularity controlRegularity = metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regularity;
                int regular = metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regular;

                // An active regularity whose enum value is 0 adds no suffix to the function group
                // name; any other value appends its name.
                var activeRegularityString = (int)activeRegularity.Regularity == 0 ? "" : activeRegularity.Regularity.ToString();
                
                // Any strip with a set regularity marks the bank as having content; a NotSet strip
                // gets no function group.
                if (controlRegularity != AssignerRegularity.NotSet)
                {
                    validContent = true;
                    faderPassthroughGroup = new FunctionGroupId("BankButtonFunctions" + activeRegularityString, controlRegularity, regular, activeRegularity.Regular);
                }
                else
                {
                    faderPassthroughGroup = null;
                }

                // Fader group named from this bank's strip index and the fader position, per layer
                // with regular 1 and index 0.
                ControlGroupId faderGroup = new ControlGroupId(m_instancePrefix + "BankControls" + m_stripIndex + "Fader" + i, AssignerRegularity.PerLayer, 1, 0);

                // Routes the fader's controls to the metadata entry's function group, or assigns
                // no functions when the entry is NotSet.
                if (faderPassthroughGroup != null)
                {
                    Singleton<AssignerGroups.GroupManager>.Instance.Assign(faderGroup, faderPassthroughGroup);
                }
                else
                {
                    Singleton<AssignerGroups.GroupManager>.Instance.AssignNoFunctions(faderGroup);
                }
            }

            // A non-empty name from the metadata is used as it is; a null or empty one leads to a
            // name built from the strips' display numbers.
            var displayName = metadata[layerIndex].Banks[bankIndexWithinLayer].BankDisplayName != null ? metadata[layerIndex].Banks[bankIndexWithinLayer].BankDisplayName : "";

            if (displayName.Length == 0)
            {
                // Display numbers grouped by regularity, one list for each regularity found in the
                // bank.
                var dict = new Dictionary<AssignerRegularity, List<int>>();

                if (metadata.Count > layerIndex && metadata[layerIndex].Banks.Count > bankIndexWithinLayer)
                {
                    var numStrips = metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars.Count;

                    for (var i = 0; i < numStrips; i++)
                    {
                        var regularity = metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regularity;
                        var regular = metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regular;

                        if (regularity != AssignerRegularity.NotSet)
                        {
                            // Looks up the number shown for this regularity and regular in the
                            // path-number map viewer.
                            int? displayNumber = RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regularity, regular);

                            if (dict.ContainsKey(regularity))
                            {
                                dict.TryGetValue(regularity, out List<int> outList);
                                outList?.Add(displayNumber.Value);
                            }
                            else
                            {
                                dict.Add(metadata[layerIndex].Banks[bankIndexWithinLayer].Regulars[i].Regularity, new List<int> { displayNumber.Value });
                            }
                        }
                    }

                    // Each regularity becomes its label followed by its sorted numbers, with
                    // consecutive runs collapsed, and groups are separated by ", ". For example,
                    // [3,1,2,5,5,7,8] sorts to 1,2,3,5,5,7,8 and yields "1-3, 5, 7-8".
                    bool firstTime = true;

                    foreach (var kvp in dict)
                    {
                        if (!firstTime)
                        {
                            displayName += ", ";
                        }
                        displayName += kvp.Key.Label() + " ";

                        firstTime = false;

                        // prev = -1 marks that no number has been written yet; duplicates are
                        // skipped by the reg != prev test.
                        int prev = -1;
                        bool range = false;
                        kvp.Value.Sort();

                        foreach (int reg in kvp.Value)
                        {
                            if (reg != prev)
                            {
                                if (prev == -1)
                                {
                                    displayName += reg.ToString();
                                }
                                else if (reg == prev + 1)
                                {
                                    range = true;
                                }
                                else
                                {
                                    // A gap ends any open run: close it with its last number, then
                                    // write the next number.
                                    if (range)
                                    {
                                        displayName += "-" + prev;
                                    }
                                    displayName += ", " + reg;
                                    range = false;
                                }
                                prev = reg;
                            }
                        }

                        // Close a run still open at the end of the list.
                        if (range)
                        {
                            displayName += "-" + prev;
                        }
                    }
                }
            }

            BankDisplayName = displayName;

            // Invalid when every strip in the bank is NotSet.
            InputValid = validContent ? InputValidity.InputValid : InputValidity.InputInvalid;
        }

        /// <summary>
        /// Forwards the new selection so the button LED can be re-evaluated.
        /// </summary>
        public void BankSelectionChanged(int layerIndex, int bankIndex)
        {
            m_bankFunc.SelectionChanged(layerIndex, bankIndex);
        }

        /// <summary>
        /// The active-layer flag feeds the function's selection test. Enablement follows whether
        /// the assigner reports content for this regular. The display uses regular minus one as the
        /// zero-based bank index, so regular 8 gives bankIndex 7, which is layer 1, bank 2.
        /// </summary>
        public void Update(StripGroupAssigner assigner)
        {
            m_bankFunc.SetIsCurrentDisplayLayerActiveLayer(assigner.IsDisplayingActiveLayer());
            m_bankFunc.UpdateSelection();

            m_bankFunc.SetEnabled(assigner.BankHasContentByRegular(m_bankFunc.Regular));

            UpdateDisplay(assigner.DisplayedLayerMetaData, assigner.GetSelectedMixRegularityRegular(), m_bankFunc.Regular - 1);
        }

        /// <summary>
        /// Simulates a tap on the bank button by sending a press followed by a release.
        /// </summary>
        public void ActivateThis()
        {
            BankButton.SendPress(); BankButton.SendRelease();
        }

        #endregion Public Methods
    }
}
