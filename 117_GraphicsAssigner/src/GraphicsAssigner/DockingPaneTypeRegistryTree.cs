/*
 * Shows one of two texts depending on whether the tile value at connectionTileIndex differs from
 * the tile id last reported by connectionSource. A query from the source stores its notification
 * flag and queried id. A tile change from the FileDictionaryRegistryTree singleton rechecks
 * against the stored id. A disconnect forces the unconnected state. Every path ends in FindMenu,
 * and SearchConfig then writes connectedText or lastOptions into keywordsPosition.parentVersion.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Handling of the given control state when connected/unconnected.
    /// </summary>
    public class DockingPaneTypeRegistryTree : ServerSettingsRegistryTree
    {
        private readonly string connectedText;                           // When we are connected
        private readonly int connectionTileIndex;                         // The control to use to determine connected state
        private int queriedTileId;                  // The state of the associated control
        private bool connected;                        // Whether we are connected or not
        private bool notificationOn;                     // Whether notification is on

        public DockingPaneTypeRegistryTree(string name, AssignerRegularity regularity, string defaultText, string connectedText,
                        int zone, int connectionTileIndex, string functionName, bool isAutomatic,
                        ReferenceDesignerRegistryTree connectionSource) :
            base(
            name, regularity, defaultText, zone, functionName, isAutomatic)
        {
            this.connectedText = connectedText;
            this.connectionTileIndex = connectionTileIndex;

            // These subscriptions are never removed here, so this object is notified for as long
            // as connectionSource raises the events.
            connectionSource.nextLog += OnQueried;
            connectionSource.previousOptions += OnDisconnected;

            // A tile change can alter the looked-up value without a new query, so the state is
            // rechecked against the last stored queriedTileId.
            Singleton<FileDictionaryRegistryTree>.Instance.reasonListAndcancelInitialized += OnTilesChanged;
        }

        private void OnTilesChanged()
        {
            UpdateConnected();
        }

        private void OnDisconnected()
        {
            connected = false;
            FindMenu();
        }

        private void OnQueried(AssemblyStackRegistryTree query)
        {
            notificationOn = query.UnregisterEditor;
            queriedTileId = query.QueriedTileId;
            UpdateConnected();
        }

        private void UpdateConnected()
        {
            // With notification off, FindMenu runs even if connected was already false, unlike the
            // branch below, which runs it only on a change.
            if (!notificationOn)
            {
                connected = false;
                FindMenu();
            }
            else
            {
                // Connected means the values differ: a tile value of 7 with queried id 5 gives
                // true, and 5 with 5 gives false.
                bool newConnected = !(Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(connectionTileIndex) == queriedTileId);
                if (connected != newConnected)
                {
                    connected = newConnected;
                    FindMenu();
                }
            }
        }

        protected override void SearchConfig()
        {
            base.SearchConfig();
            lock (rootWindow)
            {
                // The choice uses the connected value current when SearchConfig runs, after the
                // base method has done its part.
                keywordsPosition.parentVersion = connected ? connectedText : lastOptions;
            }
        }
    }
}
