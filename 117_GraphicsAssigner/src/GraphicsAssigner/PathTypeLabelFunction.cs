/*
 * Shows the short or long label of a path's regularity, set through the write-only Regularity
 * property, which sends new text only when the value actually changes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
namespace GraphicsAssigner
{
    public class PathTypeLabelFunction : AssignerFunction
    {
        /// <summary>
        /// Until the first change, displays show the default text, which is the short label of
        /// NotSet.
        /// </summary>
        public PathTypeLabelFunction(string name, bool longLabel) : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.NotSet)), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            this.longLabel = longLabel;
        }

        public AssignerRegularity Regularity
        {
            set
            {
                if (regularity != value)
                {
                    regularity = value;
                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Incoming values are ignored; the label changes only through the Regularity setter.
        /// </summary>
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
