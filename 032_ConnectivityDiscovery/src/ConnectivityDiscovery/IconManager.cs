/*
 * An assigner function that forwards remote-machine command input to a callback supplied at
 * construction, instead of ignoring input as its base does.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class IconManager : ResourceEventArgs
    {
        /// <summary>
        /// The callback may be null, in which case all input is discarded.
        /// </summary>
        private readonly Action<RemoteMachineCommandValueEventArgs> commandHandler;
        #region Constructors and Destructors

        public IconManager(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, Action<RemoteMachineCommandValueEventArgs> userDataID)
            :
                base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            this.commandHandler = userDataID;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Input is dropped unless it is a RemoteMachineCommandValueEventArgs with non-null
        /// CommandData and a callback exists.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var remoteMachineCommandValueEventArgs = e as RemoteMachineCommandValueEventArgs;

            if (remoteMachineCommandValueEventArgs != null && remoteMachineCommandValueEventArgs.CommandData != null)
            {
                if (this.commandHandler != null)
                {
                    this.commandHandler(remoteMachineCommandValueEventArgs);
                }
                
            }
        }

        #endregion
    }
}
