using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace MeterDataManager
{
    internal partial class SelectionSet : ConnectedAssigner
    {
        /// <summary>
        /// Name of the setting passed to AssignByName.
        /// </summary>
        private const string sessionPosition = "MeterDestinationsList";
        private readonly EditorCollection idInstance;

        /// <summary>
        /// Passes a new destination list to EditorCollection.ChangeMethod, which replaces the
        /// current list. Event args that are not string lists are ignored.
        /// </summary>
        private void AddDomain(object sender, ValueEventArgs e)
        {
            if (!(e is StringListValueEventArgs))
            {
                return;
            }
            idInstance.ChangeMethod((e as StringListValueEventArgs).StringListValue);
        }

        private static void AttachSelection(object sender, ConnectionDataValueEventArgs e)
        {
            // Only the first connection is examined. An empty sequence gives null, and nothing
            // happens.
            ServerConnectionData data = e.Connections.FirstOrDefault() as ServerConnectionData;
            if ((data != null) && (data.ServerStatus == ServerConnectionStatus.Connected))
            {
                // Requests the destination list again each time the server reports itself as
                // connected.
                RebuildServer();
            }
        }

        private static void RebuildServer()
        {
            Assigner.TheAssigner.AssignByName(sessionPosition, AssignerRegularity.OnChange, 0,
                                              AssignerControlLocation.Separate, "MeterDestinationsFeed",
                                              AssignerRegularity.OnChange, 0, AssignerFunctionLocation.After);
        }
    }
}
