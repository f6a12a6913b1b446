/*
 * Shows the label of a regularity as text, using either the short or the long label chosen at
 * construction. Setting UnregisterPackage refreshes the text only when the value differs from the
 * stored one. Until it is set, the displayed text is the short label of AssignerRegularity.None,
 * which the constructor passes as the initial value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ConfigManagerServerLayout : AssignerFunction
    {
        private readonly bool useLongLabel;
        private AssignerRegularity regularity;

        public ConfigManagerServerLayout(string name, bool longLabel)
          : base(name, AssignerRegularity.Regular, 0, 0,
                 DisplayAs.Text, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.None)))
        {
            useLongLabel = longLabel;
        }

        protected override void Input(ValueEventArgs e)
        {
        }


        public AssignerRegularity UnregisterPackage
        {
            set
            {
                // Assigning the value already stored sends nothing, so repeated assignments do not
                // resend the label.
                if (regularity != value)
                {
                    regularity = value;
                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Updates the text display based on the source regularity.
        /// </summary>
        private void UpdateDisplay()
        {
            string label = useLongLabel
                        ? AssignerRegularityHelper.LongLabel(regularity)
                        : AssignerRegularityHelper.Label(regularity);
            SendToDisplays(new TextValueEventArgs(label));
        }
    }
}
