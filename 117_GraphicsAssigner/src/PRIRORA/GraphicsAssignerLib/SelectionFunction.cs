using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Function that can be toggled on or off.
    /// </summary>
    public class SelectionFunction : AssignerFunction
    {
        /// <summary>
        /// Whether the function is on (true) or off (false).
        /// </summary>
        private bool selected;

        /// <summary>
        /// Defaults to false when the constructor is given null; when true, a switch
        /// Up deselects the function.
        /// </summary>
        protected readonly bool m_allowSwitchOff;

        /// <summary>
        /// Called to perform an action, e.g. selecting a screen
        /// </summary>
        public event OnSelectDelegate OnSelect;

        /// <summary>
        /// Called when the function state has changed.
        /// </summary>
        public event OnSelectDelegate OnSelectedChanged;

        /// <summary>
        /// When true, each Down flips the state; when false, Down only ever selects.
        /// </summary>
        protected bool m_ToggleSelect;

        /// <summary>
        /// Returns selection state
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Only a real change sends the LED value and raises OnSelectedChanged, so setting
                // the same value twice produces no display traffic or events.
                if (value != selected)
                {
                    selected = value;
                    // The displays are updated before OnSelectedChanged handlers run, so handlers
                    // see the LED already in the new state.
                    SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    var handler = OnSelectedChanged;
                    if (handler != null)
                    {
                        handler(this, value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether a directory should be generated for this function.
        /// </summary>
        internal bool GenerateDirectory
        {
            get
            {
                // Functions that toggle are the ones that get a directory; latched-on functions do
                // not.
                return m_ToggleSelect;
            }
        }

        /// <summary>
        /// The initial LED value passed to the base is derived from the same selected flag, so
        /// display and state agree from construction.
        /// </summary>
        public SelectionFunction(string name, int regular, AssignerRegularity regularity, int index, bool selected = false, bool toggleSelect = false, LedColourType baseColour = LedColourType.NotSet, bool? allowSwitchOff = null) :
          base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, selected ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour, true)
        {
            this.selected = selected;
            this.m_ToggleSelect = toggleSelect;
            this.m_allowSwitchOff = allowSwitchOff ?? false;
        }

        protected override void Input(ValueEventArgs e)
        {
            var selectValueEventArgs = e as SwitchValueEventArgs;
            if (selectValueEventArgs != null)
            {
                switch (selectValueEventArgs.SwitchValue)
                {
                    case SwitchEventType.Press:
                        // In toggle mode Down inverts the current state; otherwise it always
                        // requests selection.
                        this.InputSelect(m_ToggleSelect ? !this.Selected : true);
                        break;
                    case SwitchEventType.On:
                        this.InputSelect(true);
                        break;
                    case SwitchEventType.Release:
                        // Without switch-off permission, releasing the switch leaves the function
                        // selected.
                        if (this.m_allowSwitchOff)
                        {
                            this.InputSelect(false);
                        }
                        break;
                    case SwitchEventType.Off:
                    default:
                        // Ignore
                        break;
                }
            }
        }

        /// <summary>
        /// Override to perform the action; the default only raises OnSelect.
        /// </summary>
        protected virtual void Select(bool selected)
        {
            var handler = OnSelect;
            if (handler != null)
            {
                handler(this, selected);
            }
        }

        public void InputSelect(bool selected)
        {
            // A request for the current state is dropped, so neither OnSelect nor
            // OnSelectedChanged fires.
            if (Selected != selected)
            {
                // OnSelect runs before Selected is updated, so its handlers still read the
                // previous state.
                Select(selected);
                Selected = selected;
            }
        }        
    }    
}
