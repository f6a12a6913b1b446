/*
 * An assigner function shown as a button, starting from LedValueEventArgs.Off, that passes each
 * SwitchValueEventArgs input to the handler supplied at construction.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class PaneSet : AssignerFunction
    {
        readonly Action<SwitchValueEventArgs> switchHandler;

        public PaneSet(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, Action<SwitchValueEventArgs> userDataID)
            : base(
            urlList,
            cancelInitialized,
            parentVersion,
            childUrl,
            DisplayAs.Button,
            LedValueEventArgs.Off,
            InputValidity.AnyStateChange,
            OutputValidity.AnyStateChange,
            DisplayUnits.Digital,
            LedColourType.Basic, true)
        {

            // The handler is stored as given; if it is null, inputs are dropped.
            switchHandler = userDataID;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Input of any other ValueEventArgs type becomes null here and is ignored.
            var switchvalue = e as SwitchValueEventArgs;
            if (switchvalue != null && switchHandler != null)
            {
                switchHandler(switchvalue);
            }
        }
    }
}
