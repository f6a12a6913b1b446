/*
 * Acts as a momentary Clear Query button whose LED follows the switch. A press lights the LED and
 * clears the current query through the QueryManager singleton, and a release turns the LED off.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ClearQueryAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Legends added to the function in the constructor.
        /// </summary>
        private static readonly string[] nextUri = {"ClrQ", "ClrQry", "Clear Query"};

        public ClearQueryAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(
                name,
                regularity,
                regular,
                index,
                DisplayAs.DisplayAsSwitch,
                LedValueEventArgs.Off,
                InputValidity.InputInvalid,
                OutputValidity.OutputInvalid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true)
        {
            AddLegends(nextUri);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Any value that is not a switch event is ignored, as are switch events other than
            // press and release.
            if (!(e is SwitchValueEventArgs s))
            {
                return;
            }

            switch (s.SwitchValue)
            {
                case SwitchEventType.Press:
                    SendToDisplays(LedValueEventArgs.On);
                    Singleton<QueryManager>.Instance.Unquery();
                    break;
                case SwitchEventType.Release:
                    SendToDisplays(LedValueEventArgs.Off);
                    break;
            }
        }
    }
}
