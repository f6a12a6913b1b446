/*
 * Presents one bank of twelve channel strips on the overview screen and ties it to an assigner
 * layer. The constructor builds the strips and the bank-to-screen control. Load registers their
 * controls under a two-digit bank prefix. MakeInitialAssignments must run before any layer or bank
 * change, because those calls use the group assigner it creates. Layer, bank and title changes all
 * end in UpdateTitle and UpdateBankVisibility, and the select command arms a one-shot handler on
 * every strip's select LED so that the first strip lit becomes a row index sent to the Overview
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

// ReSharper disable CheckNamespace
namespace OverviewScreen
// ReSharper restore CheckNamespace
{
    public class AddinStackSymbolSite : ContainerViewModel, IMakesInitialAssignments
    {
        private const string OverviewLayerName = "Overview";
        /// <summary>
        /// Fixed strip count per bank; it sizes the strip collection, the select-switch and group
        /// assignments, and the row arithmetic in the select handler.
        /// </summary>
        private const int ChannelsPerBank = 12;
        private bool hideWhenNotVisible;
        private Visibility bankVisibility;
        private bool useLayerTitle = true;
        private bool isBankFittedOnScreen;
        private bool stripSelectHooked;
        private IAssignerLayer layer;
        /// <summary>
        /// Bank currently shown, which can differ from Number after CloneComponentAndSaveStream or
        /// DetachActivatorAndSaveStream; it drives the name prefixes, the row numbers and the layer
        /// bank name.
        /// </summary>
        private int displayBankNumber;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OverviewChannelGroupViewModel", SourceLevels.Information);

        private string title;
        public string Title
        {
            get { return title; }
            private set
            {
                // Raises a change only when the text differs; the first assignment always raises,
                // since title starts null.
                if ((title == null) || !title.Equals(value))
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private int number;
        public int Number
        {
            get { return number; }
            // Setting the base number also resets the displayed bank to it; only the constructor
            // calls this setter.
            private set
            {
                number = value;
                displayBankNumber = value;
            }
        }

        private ReadOnlyObservableCollection<FormSerializerSymbolSite> strips;
        public ReadOnlyObservableCollection<FormSerializerSymbolSite> Strips
        {
            get { return strips; }
            private set { strips = value; }
        }

        private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen
        {
            get { return assignGuiBankToScreen; }
        }

        public Visibility BankVisibility
        {
            get { return bankVisibility; }
            set
            {
                if (bankVisibility != value)
                {
                    bankVisibility = value;
                    OnPropertyChanged("BankVisibility");
                }
            }
        }

        public AddinStackSymbolSite(int bankNumber)
        {
            // Number must be set before BuildStrips, since CreateStrip reads displayBankNumber to
            // tag each strip with its bank.
            Number = bankNumber;
            AddChildren(assignGuiBankToScreen = new LayerPositionAssignerControlViewModel());
            BuildStrips();
            selectCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = ExecuteSelect};
            stripSelectHooked = false;

        }

        public bool IsBankFittedOnScreen
        {
            get { return isBankFittedOnScreen; }
            // Each set recomputes visibility, even when the value is unchanged.
            set
            {
                isBankFittedOnScreen = value;
                UpdateBankVisibility();
            }
        }

        public bool ShouldBankBeHiddenWhenNotVisible
        {
            get { return hideWhenNotVisible; }
            // Unlike IsBankFittedOnScreen, this setter does not recompute visibility; the new
            // choice applies at the next title, layer or fit change.
            set
            {
                hideWhenNotVisible = value;
            }
        }

        private readonly ICommand selectCommand;
        public ICommand SelectCommand
        {
            get { return selectCommand; }
        }

        /// <summary>
        /// Subscribes the selection handler to every strip's select LED, at most once until a
        /// selection completes; the handler unsubscribes all strips again, so each select command
        /// arms one selection.
        /// </summary>
        public void UncheckLineAndSaveStream()
        {
            // Only unselect value once.
            if (stripSelectHooked)
                return;

            var currentStrips = Strips;
            if (currentStrips != null)
                currentStrips.ForEach(HookStripSelect);

            stripSelectHooked = true;
        }

        private void OverviewBarSelect_BoolLedStateChanged(object sender, EventArgs e)
        {
            var ledSwitch = sender as LedSwitchAssignerControlViewModel;
            if ((ledSwitch == null) || !ledSwitch.BoolLedState)
                return;

            // Unhooks first so later LED changes don't re-enter until the select command arms the
            // handlers again.
            Strips.ForEach(UnhookStripSelect);
            stripSelectHooked = false;

            // Expects exactly one lit strip: none is traced as an error, and more than one makes
            // SingleOrDefault throw.
            var selectedStrip = Strips.SingleOrDefault(strip => strip.OverviewBarSelect.BoolLedState);
            if (selectedStrip == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate the selected strip");
                return;
            }

            // Zero-based row of the strip across all banks; for example display bank 3, strip 5
            // gives (3-1)*12 + (5-1) = 28.
            var rowNumber = ((displayBankNumber - 1)*ChannelsPerBank) +
                         (selectedStrip.ChannelBarNumber - 1);
            var overviewLayer = Singleton<LayerManager>.Instance.GetLayer(OverviewLayerName);

            int regular;
            AssignerRegularity regularity;
            // When the bound layer maps that row to a regular and regularity, the row is replaced
            // by that regular's index in the Overview layer; otherwise the raw bank-based row is
            // sent.
            if (layer != null && layer.GetRegular(rowNumber, out regular, out regularity))
            {
                rowNumber = overviewLayer.IndexOfRegular(0, regular, regularity);
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate reference layer index. Using bank number");
            }
            AssignGuiBankToScreen.RequestSend(OverviewLayerName, rowNumber);
        }

        private void BuildStrips()
        {
            // Strips are numbered 1 to 12 and added as child view models; they are built once and
            // are not rebuilt when the displayed bank changes.
            AddChildren(Strips =
                        Enumerable.Range(1, ChannelsPerBank).Select(CreateStrip)
                            .BuildReadOnlyObservableCollection());
        }


        public override void Load()
        {
            base.Load();
            // Children load in a columnar scope whose regular is the displayed bank, with names
            // prefixed like OverviewBank03. for bank 3.
            using (var overview = new AssignerScope {NamePrefix = "OverviewBank" + displayBankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.Columnar, Regular = displayBankNumber})
            {
                LoadAllScopedChildren(overview);
            }
            // The bank-to-screen control is built separately in a centre scope at regular 0, index
            // 1, under the same prefix.
            using (var scope = new AssignerScope {NamePrefix = "OverviewBank" + displayBankNumber.ToString("D2") + ".", Regularity = AssignerRegularity.Centre, Regular = 0, Index = 1})
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                {
                                                    {AssignGuiBankToScreen, "AssignGuiBankToScreen"}
                                                   
                                                });
            }
        }

        public void MakeInitialAssignments()
        {
            // Creates the group assigner that UncheckToolboxAndSaveStream and
            // CloneComponentAndSaveStream later use, so this method must run before either of
            // them.
            bankGroupAssigner = new OverviewBankGroupAssigner("OverviewBank" + displayBankNumber.ToString("D2"), "OverviewFunctions", displayBankNumber, false);
            var list = new List<NetworkFunctionId>();
            // One indexed select-switch function per channel, channels 1 to 12, registered below
            // with the shared switch manager for this bank.
            for (var i = 0; i < ChannelsPerBank; i++)
            {
                list.Add(
                    new NetworkFunctionId("OverviewBank" + displayBankNumber.ToString("D2") + ".SelectSwitch", AssignerRegularity.Channel,
                                            1 + i, 0, AssignerFunctionLocation.Indexed));
            }

            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0);
            OverviewBankSelectSwitchManager.Instance.AddBank(displayBankNumber, list, bankGroupAssigner);

            // Binds each channel's global strip control group to its matching global strip
            // function group.
            for (var i = 0; i < ChannelsPerBank; i++)
            {
                // OverviewBarControl
                Singleton<GroupManager>.Instance.Assign(
                    new ControlGroupId("OverviewBank" + displayBankNumber.ToString("D2") + ".GlobalStripControls", AssignerRegularity.Channel,
                                        1 + i, 0),
                    new FunctionGroupId("OverviewBank" + displayBankNumber.ToString("D2") + ".GlobalStripFunctions", AssignerRegularity.Channel, 1 + i, 0));
            }
        }

        private OverviewBankGroupAssigner bankGroupAssigner;
        /// <summary>
        /// Rebinds to the named layer: the change handler moves from the old layer to the new one
        /// and the assigner follows it. Title and visibility refresh even when no layer is found,
        /// which leaves an empty title.
        /// </summary>
        public void UncheckToolboxAndSaveStream(string layerName)
        {
            if (layer != null)
                layer.OnLayerChanged -= Layer_OnLayerChanged;
            layer = Singleton<LayerManager>.Instance.GetLayer(layerName);
            if (layer != null)
            {
              bankGroupAssigner.SwapLayer(layerName, displayBankNumber);
                layer.OnLayerChanged += Layer_OnLayerChanged;
            }
            Layer_OnLayerChanged(0, 0);
        }

        public void ReduceTeltanexAndSaveStream(string layerName)
        {
            UncheckToolboxAndSaveStream(layerName);
            // An empty or null layer name shows bank 1; otherwise the bank goes back to its own
            // Number.
            CloneComponentAndSaveStream(string.IsNullOrEmpty(layerName) ? 1 : Number); // Do global bank for non-layer banks
            TestTreeNodeAndSaveStream(); // Attempt to restore strip selection
        }

        /// <summary>
        /// Returns the title to the layer's bank name after a manual title and recomputes
        /// visibility.
        /// </summary>
        internal void TestTreeNodeAndSaveStream()
        {
            useLayerTitle = true;
            UpdateTitle();
            UpdateBankVisibility();
        }

        public void CloneComponentAndSaveStream(int bankNumber)
        {
            // Bank numbers start at 1; lower values are traced and ignored, leaving the current
            // bank in place.
            if (bankNumber < 1)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetDisplayBankNumber: Asked to set bank number to invalid value {0}", bankNumber));
                return;
            }
            // An unchanged number does nothing; a new one moves the assigner to that bank with no
            // layer name and refreshes title and visibility.
            if (bankNumber != displayBankNumber)
            {
                displayBankNumber = bankNumber;
                bankGroupAssigner.SwapLayer(null, displayBankNumber);
                Layer_OnLayerChanged(0, 0);
            }
        }

        /// <summary>
        /// Sets a fixed title that later layer changes won't overwrite until
        /// TestTreeNodeAndSaveStream restores layer titles.
        /// </summary>
        internal void ReduceTextFileAndSaveStream(string newTitle)
        {
            useLayerTitle = false;
            Title = newTitle;
            UpdateBankVisibility();
        }
        /// <summary>
        /// The change arguments are ignored; every layer change refreshes the whole bank's title
        /// and visibility.
        /// </summary>
        private void Layer_OnLayerChanged(int first, int second)
        {
            UpdateTitle();
            UpdateBankVisibility();
        }

        private void UpdateTitle()
        {
            // Update the name, unless we have applied a name manually
            if (useLayerTitle)
                Title = layer != null ? layer.LongBankName(displayBankNumber) : "";
        }

        private void UpdateBankVisibility()
        {
            // Visible only with a non-empty title while fitted on screen; otherwise the hide flag
            // picks Hidden, which keeps the layout space, or Collapsed, which removes it.
            BankVisibility = ((Title != null) && (Title.Length > 0) && isBankFittedOnScreen) ? Visibility.Visible : hideWhenNotVisible ? Visibility.Hidden : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the bank offset from the base number, e.g. Number 2 with offset 3 shows bank 5; a
        /// result below 1 is rejected by CloneComponentAndSaveStream.
        /// </summary>
        public void DetachActivatorAndSaveStream(int offset)
        {
            if ((Number + offset) != displayBankNumber)
                CloneComponentAndSaveStream(Number + offset);
        }

        private void ExecuteSelect(object parameter) { UncheckLineAndSaveStream(); }
        private void HookStripSelect(FormSerializerSymbolSite strip) { strip.OverviewBarSelect.BoolLedStateChanged += OverviewBarSelect_BoolLedStateChanged; }
        private void UnhookStripSelect(FormSerializerSymbolSite strip) { strip.OverviewBarSelect.BoolLedStateChanged -= OverviewBarSelect_BoolLedStateChanged; }
        private FormSerializerSymbolSite CreateStrip(int channelBarNumber) { return new FormSerializerSymbolSite(channelBarNumber, displayBankNumber); }
    }
}
