/*
 * Builds the DAW control setup screen: a protocol selector for each controlled DAW, a DAW selector
 * for each DAW-control MIDI port, and a row of transport master buttons tied to one master DAW
 * assigner control. The constructor creates and registers every child view model, and LoadInScope
 * then binds each child to its own assigner scope. A button press only requests a new master
 * value. The master control's value-changed and colour-changed events then update the checked
 * state and colour of all buttons.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    using System.Collections.Generic;
    using System.Linq;

    using UIFramework;
    using UIFramework.Assigner;

    using PRIRORA.DisplayUtils;

    using NetworkTypes;

    using UtilsLib;

    public class ProtocolAndIpMidiPortsSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const AssignerRegularity DawID = AssignerRegularity.PerControlledDaw;

        private const AssignerRegularity McuPortId = AssignerRegularity.PerDawControlMidiPort;

        private Dictionary<int, DawControlProtocolSelectionViewModel> dawProtocolSetupVm;

        private Dictionary<int, DawControlPortToDawSelectionViewModel> portToDawSetupVm;

        private readonly List<IndexedButtonViewModel> transportMasterSelectors = new List<IndexedButtonViewModel>();

        private Dictionary<int, DawControlSetupDisplayDetails> descriptionsAndColours;

        private readonly RealAsIntAssignerControlViewModel masterDawValueViewModel;

        private Dictionary<int, string> portDescription;

        /// <summary>
        /// One below the lowest DAW number, so it lies below every button index. Requesting it
        /// clears the master selection: if DAWs start at 1, this is 0.
        /// </summary>
        private readonly int previousDawIndex = AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw) - 1;

        public ProtocolAndIpMidiPortsSetupViewModel()
        {
            DawProtocolSetupVm = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw).ToDictionary(t => t, t => new DawControlProtocolSelectionViewModel());

            DawProtocolSetupVm.ForEach(AddProtocolChild);

            // Row colours are looked up by DAW number, so SetupObjectRowColourTypes needs an entry
            // for each DAW number.
            DescriptionsAndColours = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw).ToDictionary(t => t, t => new DawControlSetupDisplayDetails { Description = "DAW " + t, DawColour = ColourConstants.SetupObjectRowColourTypes[t] });

            DawControlSetupDisplayDetails x = new DawControlSetupDisplayDetails { Description = "MTC", DawColour = LedColourType.Green };

            // The MTC entry is keyed one past the highest DAW number, so it cannot overwrite a DAW
            // entry. If DAWs run 1 to 4, MTC is key 5.
            DescriptionsAndColours[AssignerRegularityHelper.Max(AssignerRegularity.PerControlledDaw) + 1] = x;

            PortToDawSetupVm = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort).ToDictionary(t => t, t => new DawControlPortToDawSelectionViewModel());

            PortToDawSetupVm.ForEach(AddPortChild);

            // Port labels are just the port number as text, for example "3" for port 3.
            PortDescription = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort).ToDictionary(t => t, t => t.ToString());

            foreach (int daw in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
            {
                IndexedButtonViewModel evm = new IndexedButtonViewModel(daw);

                // All buttons share one handler, which tells them apart by the sender's
                // ButtonIndex.
                evm.PressedEvent += OnTransportMasterPressed;

                TransportMasterSelectors.Add(evm);
            }

            AddChildren(TransportMasterSelectors);

            // The readonly field can only be assigned in the constructor, so it is assigned inline
            // while being added as a child. Its events are hooked up only after that.
            AddChildren(masterDawValueViewModel = new RealAsIntAssignerControlViewModel());

            MasterDawValueViewModel.RealAsIntValueChanged += OnMasterDawValueChanged;

            MasterDawValueViewModel.MainColourChanged += OnMasterDawColourChanged;
        }
        public Dictionary<int, DawControlProtocolSelectionViewModel> DawProtocolSetupVm
        {
            get
            {
                return dawProtocolSetupVm;
            }
            set
            {
                dawProtocolSetupVm = value;
            }
        }
        public Dictionary<int, DawControlPortToDawSelectionViewModel> PortToDawSetupVm
        {
            get
            {
                return portToDawSetupVm;
            }
            set
            {
                portToDawSetupVm = value;
            }
        }
        public List<IndexedButtonViewModel> TransportMasterSelectors
        {
            get
            {
                return transportMasterSelectors;
            }
        }
        public Dictionary<int, DawControlSetupDisplayDetails> DescriptionsAndColours
        {
            get
            {
                return descriptionsAndColours;
            }
            set
            {
                descriptionsAndColours = value;
            }
        }
        public RealAsIntAssignerControlViewModel MasterDawValueViewModel
        {
            get { return masterDawValueViewModel; }
        }
        public Dictionary<int, string> PortDescription
        {
            get
            {
                return portDescription;
            }
            set
            {
                portDescription = value;
            }
        }
        private void OnMasterDawValueChanged(object sender, System.EventArgs e)
        {
            int v = masterDawValueViewModel.RealAsIntValue;

            foreach (IndexedButtonViewModel ptm in TransportMasterSelectors)
            {
                // Checks only the button whose index equals the master value; when the value is
                // previousDawIndex, every button is unchecked.
                ptm.Checked = v == ptm.ButtonIndex;
            }
        }
        private void OnTransportMasterPressed(object sender, System.EventArgs e)
        {
            IndexedButtonViewModel ibtnVm = sender as IndexedButtonViewModel;

            if (ibtnVm != null)
            {
                int cv = masterDawValueViewModel.RealAsIntValue;
                // This works as a toggle. With master 2, pressing button 3 requests 3, while
                // pressing button 2 requests previousDawIndex. Checked states change only when the
                // value-changed event arrives.
                masterDawValueViewModel.RequestSetValue(cv != ibtnVm.ButtonIndex ? ibtnVm.ButtonIndex : previousDawIndex);
            }
        }
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The container loads itself before its children are given their scopes.
            this.Load();

            DawProtocolSetupVm.ForEach(t =>
            {
                int v = t.Key;

                DawControlProtocolSelectionViewModel value = t.Value;

                // Each protocol child gets a scope keyed by its DAW number with index 0. It also
                // gets the parent's name prefix plus "Protocol.", so the children differ only by
                // Regular.
                AssignerScope scope = new AssignerScope { Regularity = DawID, Regular = v, Index = 0, NamePrefix = assignerScope.NamePrefix + "Protocol." };

                value.LoadInScope(scope);
            });

            PortToDawSetupVm.ForEach(t =>
            {
                int v = t.Key;

                DawControlPortToDawSelectionViewModel value = t.Value;

                AssignerScope scope = new AssignerScope { Regularity = McuPortId, Regular = v, Index = 0, NamePrefix = assignerScope.NamePrefix + "PortSetup." };

                value.LoadInScope(scope);

                // PortNumber is set from the dictionary key after the child has loaded its scope.
                value.PortNumber = v;
            });

            // Unlike the other children, the master control uses the parent scope directly, under
            // the name "MasterDaw".
            MasterDawValueViewModel.BuildAssignerControl(assignerScope, "MasterDaw");
        }
        private void AddProtocolChild(KeyValuePair<int, DawControlProtocolSelectionViewModel> args)
        {
            AddChildren(args.Value);
        }
        private void AddPortChild(KeyValuePair<int, DawControlPortToDawSelectionViewModel> args)
        {
            AddChildren(args.Value);
        }
        private void OnMasterDawColourChanged(object sender, System.EventArgs e)
        {
            TransportMasterSelectors.ForEach(UpdateSelectorColour);
        }
        private void UpdateSelectorColour(IndexedButtonViewModel ibvm)
        {
            // Every button takes the master control's current main colour, so they always change
            // colour together.
            ibvm.Colour = MasterDawValueViewModel.MainColour;
        }
    }
}
