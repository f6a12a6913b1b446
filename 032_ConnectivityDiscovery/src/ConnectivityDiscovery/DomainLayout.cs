/*
 * An assigner function shown as a button. It starts with an empty ConnectionDataValueEventArgs and
 * forwards each incoming ConnectionDataValueEventArgs to the handler given at construction.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class DomainLayout : AssignerFunction
    {
        /// <summary>
        /// This handler may be null, in which case every input is dropped.
        /// </summary>
        readonly Action<ConnectionDataValueEventArgs> connectionDataHandler;

        public DomainLayout(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, Action<ConnectionDataValueEventArgs> userDataID) : base(
            urlList,
            cancelInitialized,
            parentVersion,
            childUrl,
            DisplayAs.Button,
            new ConnectionDataValueEventArgs(),
            InputValidity.AnyStateChange,
            OutputValidity.AnyStateChange,
            DisplayUnits.Digital,
            LedColourType.Basic, true)
        {
            connectionDataHandler = userDataID;
        }

        protected override void Input(ValueEventArgs e)
        {
            // Any other ValueEventArgs type fails this cast and is ignored, and so is all input
            // when no handler was supplied.
            var switchvalue = e as ConnectionDataValueEventArgs;
            if (switchvalue != null && connectionDataHandler != null)
            {
                connectionDataHandler(switchvalue);
            }
        }
    }
}
