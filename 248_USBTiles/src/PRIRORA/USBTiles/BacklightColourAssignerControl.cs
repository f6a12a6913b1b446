using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Provides a localised DisplayControl, as an alternative to simply assigning the tile directly.
    /// Displaying passes the colour to the supplied callback.
    /// </summary>
    public class BacklightColourAssignerControl : AssignerControl
    {
        /// <summary>
        /// Receives the colour taken from each display value; it is called only for values that
        /// carry a BacklightColour.
        /// </summary>
        public delegate void SetColourFn(BacklightColour backlightColour);
        private readonly SetColourFn setColourFn;

        public BacklightColourAssignerControl(SetColourFn setColourFn, string name, AssignerRegularity regularity, int regular, int index)
        : base(name, regularity, regular, index)
        {
            this.setColourFn = setColourFn;
        }

        /// <summary>
        /// Prepare has no effect here, because the colour is applied only when a value is
        /// displayed.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            // Backlight Controls can just ignore prepare messages
        }

        public override void Display(ValueEventArgs e)
        {
            // Values of any other type are dropped, so the callback never sees a non-colour value.
            var enumValueEventArgs = e as EnumValueEventArgs<BacklightColour>;
            if (enumValueEventArgs != null)
            {
                setColourFn(enumValueEventArgs.EnumValue);
            }
        }
    }
}
