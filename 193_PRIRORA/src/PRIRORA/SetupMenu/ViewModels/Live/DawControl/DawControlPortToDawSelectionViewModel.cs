using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    /// <summary>
    /// Used to specify which Dante network port number and IP Midi Port number to use for the currently selected Daw control protocol
    /// </summary>
    public class DawControlPortToDawSelectionViewModel
        : ContainerViewModel
        , ILoadsInAssignerScope
    {
        private bool dawIsSelected;
        private bool mtcIsSelected;
        private RealAsIntAssignerControlViewModel dawNumber;
        private RealAsIntAssignerControlViewModel midiTimecodePort;
        /// <summary>
        /// Keyed by every Dante regular. After each DawNumber change, at most the chosen number is
        /// true.
        /// </summary>
        private Dictionary<int, bool> selectedDaw;
        private int portNumber;
        private readonly string mtcTag;

        /// <summary>
        /// Constructor
        /// </summary>
        public DawControlPortToDawSelectionViewModel()
        {
            // Input compares against this text to route a press to the timecode port instead of to
            // a DAW number.
            mtcTag = "MTC";
            selectedDaw = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerNetworkIOCard).ToDictionary(indexer => indexer, _ => false);
            // Setup pipe child view models as we need to subscribe to when an item is selected
            AddChildren(DawNumber = new RealAsIntAssignerControlViewModel(), MidiTimecodePort = new RealAsIntAssignerControlViewModel());
            DawNumber.RealAsIntValueChanged += DawNumber_RealAsIntValueChanged;
            MidiTimecodePort.RealAsIntValueChanged += MidiTimecodePort_RealAsIntValueChanged;
        }

        /// <summary>
        /// The view model object for the dante network port UI
        /// </summary>
        public RealAsIntAssignerControlViewModel DawNumber
        {
            get => dawNumber;
            set => dawNumber = value;
        }

        /// <summary>
        /// The view model object for the IP MIDI Port UI
        /// </summary>
        public RealAsIntAssignerControlViewModel MidiTimecodePort
        {
            get => midiTimecodePort;
            set => midiTimecodePort = value;
        }

        /// <summary>
        /// Is the Dante output selected
        /// </summary>
        public bool DawIsSelected
        {
            get => dawIsSelected;
            set
            {
                dawIsSelected = value;
                OnPropertyChanged(nameof(DawIsSelected));
            }
        }

        /// <summary>
        /// Provides a list of selected daw to control
        /// </summary>
        public Dictionary<int, bool> SelectedDaw
        {
            get => selectedDaw;
            set => selectedDaw = value;
        }

        /// <summary>
        /// Gets or sets the port number for this instance
        /// </summary>
        public int PortNumber
        {
            get => portNumber;
            set => portNumber = value;
        }

        /// <summary>
        /// Tag that identifies the MIDi port
        /// </summary>
        public string MtcTag => mtcTag;

        /// <summary>
        /// Is the IP MIDI Port output selected
        /// </summary>
        public bool MtcIsSelected
        {
            get => mtcIsSelected;
            set
            {
                mtcIsSelected = value;
                OnPropertyChanged(nameof(MtcIsSelected));
            }
        }

        /// <summary>
        /// Occurs when IP MIDI Port selection was changed on the UI or from hardware
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Handled property changed event args</param>
        private void MidiTimecodePort_RealAsIntValueChanged(object sender, EventArgs e)
        {
            // If the dante value is the same as this port number then de-select this port number
            if (MidiTimecodePort.RealAsIntValue == PortNumber)
            {
                // When the timecode port takes this PortNumber, the local DAW flags are cleared.
                // DawNumber itself is not changed.
                DeselectAllDaws();
                NotifySelectedDawChanged();
            }

            // Select and / or de-select the IP MIDI Port based on current selection
            MtcIsSelected = MidiTimecodePort.RealAsIntValue != MidiTimecodePort.Min && MidiTimecodePort.RealAsIntValue == PortNumber;
        }

        /// <summary>
        /// Occurs when Dante port selection was changed on the UI or directly from hardware
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Handled property changed event args</param>
        private void DawNumber_RealAsIntValueChanged(object sender, EventArgs e)
        {
            // Read once. Deselecting everything and then selecting one keeps a single true entry.
            // A number that is not already a key is not selected.
            int dawNumber = DawNumber.RealAsIntValue;

            DeselectAllDaws();
            if (SelectedDaw.ContainsKey(dawNumber))
                SelectDaw(dawNumber);
            NotifySelectedDawChanged();

            // Select and / or de-select the daw based on current selection
            DawIsSelected = DawNumber.RealAsIntValue != DawNumber.Min;
        }

        /// <summary>
        /// Deselect all daws
        /// </summary>
        private void DeselectAllDaws()
        {
            // Iterates the regular list, not the dictionary keys, so keys added by SelectDaw
            // outside that list are not reset.
            int[] allMods = AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerNetworkIOCard).ToArray();
            allMods.ForEach(DeselectDaw);
        }

        /// <summary>
        /// Notifies any binding sources (View) that the property has changed
        /// </summary>
        private void NotifySelectedDawChanged()
        {
            OnPropertyChanged(nameof(SelectedDaw));
        }

        /// <summary>
        /// Select the specific daw
        /// </summary>
        /// <param name="dawNumber">The daw number to select</param>
        private void SelectDaw(int dawNumber)
        {
            SelectedDaw[dawNumber] = true;
        }

        /// <summary>
        /// Load this UI piece in scope
        /// </summary>
        /// <param name="assignerScope">The scope to load items in</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // DawNumber is built in the caller's scope. The timecode port gets a copy of Index,
            // Regular and Regularity, and is then bound directly to the MidiTimecodePort function
            // at the front partition.
            assignerScope.BuildAssignerControl(DawNumber, nameof(DawNumber));
            new AssignerScope
            {
                Index = assignerScope.Index,
                Regular = assignerScope.Regular,
                Regularity = assignerScope.Regularity
            }.BuildAssignerControl(this.MidiTimecodePort, nameof(MidiTimecodePort));
            MidiTimecodePort.AssignControlToFunction(new NetworkFunctionId(new FunctionId("MidiTimecodePort", AssignerRegularity.PerIpMidiPort), location: AssignerFunctionLocation.FrontPanel));
        }

        /// <summary>
        /// Value input made by the user
        /// </summary>
        /// <param name="input">Input made by the user</param>
        public void Input(object input)
        {
            // Attempt to change dante port
            if (int.TryParse((string)input, out int selectedDawNumber))
            {
                // Pressing the DAW that is already selected requests 0 to turn it off. Any other
                // number requests that number. A number missing from the dictionary throws
                // KeyNotFoundException.
                RequestSelectDaw(SelectedDaw[selectedDawNumber] ? 0 : selectedDawNumber);
            }
            // Attempt to change IP MIDI Port
            else if (input.Equals(MtcTag))
            {
                SendInputToIpMidiPort();
            }
        }

        /// <summary>
        /// Request to select a daw
        /// </summary>
        /// <param name="dawNumber">Daw number to select</param>
        public void RequestSelectDaw(int dawNumber)
        {
            // This is only a request. SelectedDaw and DawIsSelected update when DawNumber raises
            // RealAsIntValueChanged.
            DawNumber.RequestSetValue(dawNumber);
        }

        /// <summary>
        /// Request to change the selected ip midi port
        /// </summary>
        public void SendInputToIpMidiPort()
        {
            var selectedIpMidiPortNumber = MidiTimecodePort.RealAsIntValue;
            // Toggles the port. If it is already on PortNumber, Min is requested to turn it off;
            // otherwise PortNumber is requested.
            MidiTimecodePort.RequestSetValue(selectedIpMidiPortNumber == PortNumber ? MidiTimecodePort.Min : PortNumber);
        }

        /// <summary>
        /// Deselect the specific daw
        /// </summary>
        /// <param name="dawNumber">The daw number to deselect</param>
        private void DeselectDaw(int dawNumber)
        {
            SelectedDaw[dawNumber] = false;
        }
    }
}
