/*
 * Assigner function that starts with an empty ConnectionDataValueEventArgs and passes any
 * connection-data input to a callback supplied at construction.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public class ConnectionDataAssignerFunction : AssignerFunction
    {
        private readonly Action<ConnectionDataValueEventArgs> addressList;

        public ConnectionDataAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, Action<ConnectionDataValueEventArgs> connectivityAction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsNothing, new ConnectionDataValueEventArgs(), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            this.addressList = connectivityAction;
        }


        /// <summary>
        /// Input of any other argument type, or arriving when the callback is null, is dropped
        /// without error.
        /// </summary>
        protected internal override void Input(ValueEventArgs e)
        {
            ConnectionDataValueEventArgs cde = e as ConnectionDataValueEventArgs;
            if (cde != null)
            {
                if (this.addressList != null)
                {
                    this.addressList(cde);
                }
            }
        }
    }
}
