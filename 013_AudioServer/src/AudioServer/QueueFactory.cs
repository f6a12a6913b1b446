/*
 * A string-displayed assigner function whose initial value is the given loudness meter settings.
 * Its input is marked valid, but its Input override takes no action on any value received.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class QueueFactory : DisableableAssignerFunction
    {
        public QueueFactory(string name, AssignerRegularity regularity, int regular, int subIndex, LoudnessMeterSettingsValueEventArgs settings)

            : base(name, regularity, regular, subIndex, DisplayAs.DisplayAsString, settings, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
