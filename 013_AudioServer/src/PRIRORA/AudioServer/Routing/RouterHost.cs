/*
 * Wraps a Router.Snapshot in a data-contract project memento so the routing state can be saved and
 * restored with the project.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace PRIRORA.AudioServer.Routing
{
    class RouterHost
    {

        #region local code

        [DataContract]
        internal class Memento : ProjectMemento
        {
            [DataMember]
            public Router.Snapshot Snapshot { get; private set; }

            public Memento(Router.Snapshot nameToken)
            {
                Snapshot = nameToken;
            }
        }

        #endregion
    }
}
