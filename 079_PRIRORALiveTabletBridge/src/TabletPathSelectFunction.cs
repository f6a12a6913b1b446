/*
 * Switch-style assigner function that stands for one path's tablet selection. Input events are
 * turned into a wanted selected state, the owning TabletSelectedPathBlock decides whether the
 * change goes through, and the Selected setter lights or clears the function's LED on displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge
{
    public class TabletPathSelectFunction : AssignerFunction
    {
        private readonly TabletSelectedPathBlock m_tabletPathBlock;
        private bool m_selected;

        public TabletPathSelectFunction(string name,
            AssignerRegularity regularity,
            int regular, 
            int index, 
            TabletSelectedPathBlock tabletPathBlock,
            
            
            // base stuff
            bool selected = false,
            LedColourType baseColour = LedColourType.NotSet
            )
        : base(name, 
            regularity, 
            regular, 
            0, 
            DisplayAs.DisplayAsSwitch, 
            selected ? LedValueEventArgs.On : LedValueEventArgs.Off,
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsAuto,
            baseColour,
            true)
        {
            m_tabletPathBlock = tabletPathBlock;
            m_selected = false;
            AddLegends(new[] {"Sel", "Select"});
        }

        /// <summary>
        /// Non-switch events are ignored, as are switch values other than PrePress, Press and
        /// Release. PrePress toggles the state, while Press forces it on and Release forces it off.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var switchEvent = e as SwitchValueEventArgs;
            if (switchEvent == null)
                return;

            switch (switchEvent.SwitchValue)
            {
                case SwitchEventType.PrePress:
                    InputSelect(!Selected);
                    break;
                case SwitchEventType.Press:
                    InputSelect(true);
                    break;
                case SwitchEventType.Release:
                    InputSelect(false);
                    break;
            }
        }

        /// <summary>
        /// Returns false without asking the block when the state would not change; otherwise
        /// Selected is updated only if function_OnSelect agrees.
        /// </summary>
        public bool InputSelect(bool selected)
        {
            if (Selected == selected)
                return false;

            if (m_tabletPathBlock.function_OnSelect(this, selected))
            {
                Selected = selected;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Setting this property directly changes only the LED and does not notify the block; the
        /// block itself uses it to deselect functions.
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_selected;
            }
            set
            {
                if (value == m_selected)
                    return;

                m_selected = value;
                SendToDisplays(value ? (ValueEventArgs)LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }
    }
}
