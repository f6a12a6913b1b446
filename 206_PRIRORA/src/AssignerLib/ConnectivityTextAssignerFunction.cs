/*
 * Text-valued assigner function that can push strings out to its displays and pass incoming text
 * to an optional callback. SendValue goes outward through SendToDisplays, and Input carries text
 * inward to the callback.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class ConnectivityTextAssignerFunction : AssignerFunction
    {
        private readonly Action<string> addressList;

        /// <summary>
        /// This constructor leaves the callback null, so a function built with it discards all
        /// incoming text.
        /// </summary>
        public ConnectivityTextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initialValue)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsString, initialValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
        }

        public ConnectivityTextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initialValue, Action<string> connectivityAction)
            : this(name, regularity, regular, index, initialValue)
        {
            this.addressList = connectivityAction;
        }


        /// <summary>
        /// Wraps the string in a TextValueEventArgs before handing it to the base class's
        /// SendToDisplays.
        /// </summary>
        public void SendValue(string textValue)
        {
            this.SendToDisplays(new TextValueEventArgs(textValue));
        }


        /// <summary>
        /// Only TextValueEventArgs input reaches the callback, which receives the raw TxtValue
        /// string.
        /// </summary>
        protected internal override void Input(ValueEventArgs e)
        {
            TextValueEventArgs tve = e as TextValueEventArgs;
            if (tve != null)
            {
                if (this.addressList != null)
                {
                    this.addressList(tve.TxtValue);
                }
            }
        }
    }
}
