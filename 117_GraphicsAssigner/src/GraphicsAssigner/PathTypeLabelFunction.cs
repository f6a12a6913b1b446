using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
namespace GraphicsAssigner
{
    /// <summary>
    /// Shows the short or long type label of a regularity; starts showing the label for
    /// NoRegularity.
    /// </summary>
    public class PathTypeLabelFunction : AssignerFunction
    {
        public PathTypeLabelFunction(string name, bool longLabel) : base(name, AssignerRegularity.All, 0, 0, DisplayAs.AlphaText, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.NoRegularity)), InputValidity.Any, OutputValidity.Both, DisplayUnits.Absolute, LedColourType.IndicatorPalette, true)
        {
            this.longLabel = longLabel;
        }

        public AssignerRegularity Regularity
        {
            set
            {
                // Sending only on change means setting the same regularity twice sends one update.
                if (regularity != value)
                {
                    regularity = value;
                    UpdateDisplay();
                }
            }
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        private void UpdateDisplay()
        {
            string text = longLabel ? AssignerRegularityHelper.LongLabel(regularity) : AssignerRegularityHelper.Label(regularity);

            SendToDisplays(new TextValueEventArgs(text));
        }

        private readonly bool longLabel;

        private AssignerRegularity regularity;
    }
}
