/*
 * Links a named string-list data feed to the TextFileList forwarder. When the first reported
 * server connection is StandardConnected, the MeterDestinationsList source is assigned by name to
 * the MeterDestinationsFeed feed. Each string-list value that then arrives replaces the
 * forwarder's whole target address list through SaveStub.
 */
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Datafeed assigner to MeterDataManager.
    /// </summary>
    class VectorTable : ConnectedAssigner
    {
        private const string SourceName = "MeterDestinationsList";

        private readonly TextFileList forwarder;

        private void OnValueChanged(object sender, ValueEventArgs e)
        {
            // Any value that is not a string list is ignored, so the current addresses stay as
            // they are.
            if (!(e is StringListValueEventArgs))
            {
                return;
            }

            forwarder.SaveStub((e as StringListValueEventArgs).StringListValue);
        }

        private static void OnConnectionChanged(object sender, ConnectionDataValueEventArgs e)
        {
            // Only the first connection is checked; an empty list gives null and nothing is
            // assigned.
            ServerConnectionData server = e.Connections.FirstOrDefault() as ServerConnectionData;
            if (server != null && server.ServerStatus == ServerConnectionStatus.StandardConnected)
            {
                AssignDestinationsFeed();
            }
        }

        private static void AssignDestinationsFeed()
        {
            Assigner.TheAssigner.AssignByName(SourceName, AssignerRegularity.AssignerValue, 0, AssignerControlLocation.AssignerSource, "MeterDestinationsFeed", AssignerRegularity.AssignerValue, 0, AssignerFunctionLocation.SavedSessionWord);
        }
    }
}
