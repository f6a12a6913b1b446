using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>Basic colour assigner control that handles display value, panel dim</summary>
    public class ColourAssignerControlViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// A shared empty array is used so sets without an enum prepare report no valid colours
        /// rather than null.
        /// </summary>
        private readonly static LedColourType[] DefaultValidColours = new LedColourType[0];
        private bool outputValid;
        private LedColourType[] validColours;


        /// <summary>
        /// Fired when the list of valid colours changes
        /// </summary>
        public event EventHandler ValidColoursChanged;

        /// <summary>
        /// Calls the ValidColoursChanged event
        /// </summary>
        private void OnValidColoursChanged()
        {
            var eventHandler = ValidColoursChanged;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets the valid colour types
        /// </summary>
        public LedColourType[] ValidColours
        {
            get
            {
                return validColours;
            }

            private set
            {
                validColours = value;
                // Fires on every assignment, even when the same array or equal contents are set
                // again.
                OnValidColoursChanged();
            }
        }

        /// <summary>Handles out-of-band information for a display assigner control</summary>
        /// <remarks>This is virtual so that derrived classes may perform additional tasks</remarks>
        /// <param name="e">Contains the information about button state</param>
        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Later display values are ignored until a prepare marks the output valid.
            outputValid = e.OutputValid == OutputValidity.OutputValid;

            var enumPrepare = e as EnumPrepareEventArgs<LedColourType>;

            if (enumPrepare != null)
                ValidColours = enumPrepare.ValidEnumEntries.ToArray();
            else
                ValidColours = DefaultValidColours;
        }

        /// <summary>Handles value changed messages for a display assigner control</summary>
        /// <remarks>This is virtual so that derrived classes may perform additional tasks</remarks>
        /// <param name="e">Contains the information about button state</param>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            var enumValue = e as EnumValueEventArgs<LedColourType>;
            // Colour values that arrive before a valid prepare, or after an invalid one, are
            // dropped, leaving the previous colour.
            if (enumValue != null && outputValid)
                MainColour = enumValue.EnumValue;
        }

        /// <summary>
        /// Sends a command to the field assigner control to chagne the display colour
        /// </summary>
        /// <param name="newColour">The new colour to attempt to set</param>
        public void SendColour(LedColourType newColour)
        {
            var assignerControl = this.EventAssignerControl;

            // Colours are dropped without error if the control has not been attached to an
            // assigner yet.
            if (assignerControl != null)
                assignerControl.Send(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(newColour));
        }
    }
}
