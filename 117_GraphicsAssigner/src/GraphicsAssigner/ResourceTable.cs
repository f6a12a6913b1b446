/*
 * A selectable assigner function whose state is the ReduceStore flag, shown on displays as an LED
 * On or Off value. Switch input becomes a requested state and goes to AttachProject, which asks
 * the owning PluginService through SaveStub before committing the flag. The setter then pushes the
 * matching LED value to displays.
 */
namespace GraphicsAssigner
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class ResourceTable : AssignerFunction
    {
        protected static readonly LedValueEventArgs windowLength = new LedValueEventArgs(LedStatus.On, LedColourType.Invalid);
        protected static readonly LedValueEventArgs rootWrapper = new LedValueEventArgs(LedStatus.Off, LedColourType.Invalid);
        private readonly PluginService selectedPathBlock;

        private bool isSelected;

        public ResourceTable(string name, AssignerRegularity regularity, int regular, int index, PluginService pathBlock, bool selected = false, LedColourType colour = LedColourType.Invalid)
            : base(name, regularity, regular, 0, DisplayAs.Rtp, selected ? windowLength : rootWrapper, InputValidity.ValidWhenConnected, OutputValidity.ValidWhenConnected, DisplayUnits.Boolean, colour, true)
        {
            this.selectedPathBlock = pathBlock;
            // Starts from 'selected', which also picks the initial display value passed to the
            // base.
            this.isSelected = selected;
            this.AddLegends(new[] { "Sel", "Select" });
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs args = e as SwitchValueEventArgs;
            if (args == null)
            {
                return;
            }

            switch (args.SwitchValue)
            {
                // ExclusiveOn toggles: a selected table asks to deselect and an unselected one
                // asks to select.
                case SwitchEventType.ExclusiveOn:
                    this.AttachProject(!this.ReduceStore);
                    break;
                case SwitchEventType.On:
                    this.AttachProject(true);
                    break;
                case SwitchEventType.Off:
                    this.AttachProject(false);
                    break;
            }

            // This is reached only when e is also a SwitchValueEventArgs, because other inputs
            // returned above. Such tile events go to the PluginService's screen-select controls
            // after the switch is handled.
            TileSwitchValueEventArgs tileArgs = e as TileSwitchValueEventArgs;
            if (tileArgs != null)
            {
                this.selectedPathBlock.ReplaceToolbar(tileArgs);
            }
        }

        /// <summary>
        /// Returns false without calling the PluginService when the state already matches;
        /// otherwise the flag changes only if SaveStub agrees.
        /// </summary>
        public bool AttachProject(bool selected)
        {
            if (this.ReduceStore == selected)
            {
                return false;
            }
            if (this.selectedPathBlock.SaveStub(this, selected))
            {
                this.ReduceStore = selected;
                return true;
            }
            return false;
        }

        public bool ReduceStore
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Unchanged values return early, so displays get a value only on a real change.
                if (value == this.isSelected)
                {
                    return;
                }
                this.isSelected = value;
                this.SendToDisplays(value ? windowLength : rootWrapper);
            }
        }
    }
}
