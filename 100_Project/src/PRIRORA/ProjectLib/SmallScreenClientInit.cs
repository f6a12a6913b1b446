/*
 * Sets up initialisation for the SmallScreenAudioUnit component type. It loads only the "Misc"
 * entry, sends service callbacks through a RemoteServiceCallbackHandler built with
 * ConnectionUtilities.MyAudioServerType, and does nothing in the late initialisation step.
 */
using System.Collections.Generic;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public class SmallScreenClientInit : ClientInit
    {
        public SmallScreenClientInit ()
            : base (ComponentType.SmallScreenAudioUnit)
        {
        }

        public override List<string> LoadOrderList
        {
            get
            {
                // A new list is built on every get, so a caller that changes the returned list
                // does not affect later reads.
                var load = new List<string> {"Misc"};
                return load;
            }
        }

        public override ProjectServiceCallbackHandler CreateCallbackHandler (Server server, Client client)
        {
            return new RemoteServiceCallbackHandler (client, ConnectionUtilities.MyAudioServerType ());
        }

        public override void DoLateInitTasks (Client client)
        {
        }
    }
}
