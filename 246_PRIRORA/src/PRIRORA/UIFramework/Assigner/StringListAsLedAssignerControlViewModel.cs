using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// An LED on a function that displays a list of strings (the routes of a point): lit while the
    /// list holds a string, in the colour given, or else the function's colour.
    /// </summary>
    public class StringListAsLedAssignerControlViewModel : LedAssignerControlViewModel
    {
        private readonly LedColourType ledColour;

        public StringListAsLedAssignerControlViewModel()
            : this(LedColourType.NotSet)
        {
        }

        public StringListAsLedAssignerControlViewModel(LedColourType ledColour)
        {
            this.ledColour = ledColour;
            if (ledColour != LedColourType.NotSet)
                MainColour = ledColour;
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            if (ledColour != LedColourType.NotSet)
                MainColour = ledColour;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is StringListValueEventArgs stringListArgs)
                BoolLedState = stringListArgs.StringListValue != null && stringListArgs.StringListValue.Count > 0;
            else
                base.HandleDisplay(valueEventArgs);
        }
    }
}
