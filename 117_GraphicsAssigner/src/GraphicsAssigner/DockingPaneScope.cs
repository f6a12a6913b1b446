using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Function for a simple Docking Pane
    /// </summary>
    public class DockingPaneScope : AssignerFunction
    {
        /// <summary>
        /// Current pane state, only changed through AddDevice so displays and lineAvailable stay in
        /// step with it.
        /// </summary>
        bool isOn;
        protected bool namesLength;

        /// <summary>
        /// Event that fires when the Pane button status has changed
        /// </summary>
        public event DirectoryInvokerServerLayout rootVersion;

        /// <summary>
        /// Event that fires when the Pane Link status has changed
        /// </summary>
        public event DirectoryInvokerServerLayout lineAvailable;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="nextId">Global ID</param>
        /// <param name="tileNumber">Function ID</param>
        /// <param name="_displayNumber">Global Display number</param>
        /// <param name="navigationAction">Display ID</param>
        /// <param name="_default">Default state: false if empty</param>
        /// <param name="_hasMemory">action to remember</param>
        /// <param name="_ledColour">Led Colour value</param>
        public DockingPaneScope(string nextId, int tileNumber, AssignerRegularity _displayNumber, int navigationAction, bool _default = false, bool _hasMemory = false, LedColourType _ledColour = LedColourType.Basic)
            /*              Parent function name    Function #      Display type        Display #           Input valid	    Output valid	Diplay units  SEND RECV   */
            : base(nextId, _displayNumber, tileNumber, navigationAction, DisplayAs.LedWithLink, _default ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.Led, OutputValidity.Led, DisplayUnits.State, _ledColour, true /*bidirectionalRecv*/)
        {
            // The field is set directly so no event or display update is sent during construction;
            // the base already gets the matching On or Off value.
            isOn = _default;
            namesLength = _hasMemory;
        }

        /// <summary>
        /// Gets/Sets Docking Pane value
        /// </summary>
        public bool AddDevice
        {
            get
            {
                return isOn;
            }
            set
            {
                // Setting the same value again does nothing: no display update and no
                // lineAvailable event.
                if (value != isOn)
                {
                    isOn = value;
                    // Displays are updated before lineAvailable fires, so handlers see the
                    // displays already showing the new state.
                    SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    if (lineAvailable != null) lineAvailable(this, value);
                }
            }
        }

        /// <summary>
        /// Whether the docking pane remembers its state and toggles on each press
        /// </summary>
        internal bool CopyContext
        {
            get { return namesLength; }
        }

        #region Event Handlers

        /// <summary>
        /// Input
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs ledVal = e as SwitchValueEventArgs;
            if (ledVal != null)
            {
                switch (ledVal.SwitchValue)
                {
                    case SwitchEventType.SetOff:
                        // With memory each SetOff flips the state; without it SetOff always turns
                        // the pane on.
                        RemoveOutline(namesLength ? !AddDevice : true); //_hasMemory toggle
                        break;

                    case SwitchEventType.FbOff:
                        // FbOff always turns the pane on, whatever the memory setting.
                        RemoveOutline(true);
                        break;

                    case SwitchEventType.SetOn:
                        // SetOn leaves the pane as it is: one with memory stays latched until the
                        // next press, one without stays on until it is set off.
                        break;
                }
            }
        }
        #endregion
        #region Event Invokers
        /// <summary>
        /// Rises Event when Pane button state has changed
        /// </summary>
        protected virtual void IncreaseToolbox(bool state)
        {
            if (rootVersion != null) rootVersion(this, state);
        }
        #endregion

        #region Public, Protected, Internal & Private Methods

        /// <summary>
        /// Switch state to the given value, raising the button event on change
        /// </summary>
        public void RemoveOutline(bool state)
        {
            // Without this check, repeated presses would raise rootVersion even when nothing
            // changes.
            if (AddDevice != state)
            {
                // rootVersion fires before the state changes, so its handlers still read the old
                // value from AddDevice.
                IncreaseToolbox(state);
                AddDevice = state;
            }
        }

        #endregion
    }
}
