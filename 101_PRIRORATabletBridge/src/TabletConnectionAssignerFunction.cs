/*
 * Assigner function that passes each tablet data value it receives to a connectivity callback. It
 * is built with unknown display settings and valid input and output states.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;

using System;

namespace PRIRORA.TabletBridge
{
    public class TabletConnectionAssignerFunction
        : AssignerLib.AssignerFunction
    {
        private readonly Action<TabletDataValueEventArgs> m_connectivityAction;

        public TabletConnectionAssignerFunction(
            string name, AssignerRegularity regularity, int regular, int index,
            Action<TabletDataValueEventArgs> connectivityAction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsUnknown, new TabletDataValueEventArgs(),
                          InputValidity.InputValid, NetworkTypes.OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            m_connectivityAction = connectivityAction;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values that are not TabletDataValueEventArgs, and every value when no callback was
            // given, are dropped without error.
            TabletDataValueEventArgs args = e as TabletDataValueEventArgs;
            if (args != null
                && m_connectivityAction != null)
            {
                m_connectivityAction(args);
            }
        }
    }
}
