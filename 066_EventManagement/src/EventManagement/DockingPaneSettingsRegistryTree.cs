/*
 * Sets a user key's tally LED from this destination's true or false source value. The target
 * routing id starts as the eventSource constructor argument until settings replace it.
 * DeleteSolution resolves the id to a display target through the EventManager. OpenActivator drops
 * the target, so events that arrive before the next wiring are ignored. DetachAction and
 * RegisterSymbol store a new id and rewire at once, and UpdateStream, SelectAction and the nested
 * protobuf class carry the id out again.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
    /// <summary>
    ///     Supports an event destination that sets the tally of a user key.
    /// </summary>
    internal class DockingPaneSettingsRegistryTree : ConnectionEditorRegistryTree
    {
        private int wrapperLength;
        private ViewManagerRegistryTree nodePosition;

        #region Instance life

        public DockingPaneSettingsRegistryTree(int eventSource, int mnemonic) : base(eventSource, mnemonic)
        {
            // The constructor's eventSource value is used as the initial target id.
            wrapperLength = eventSource;
        }

        public override void DeleteSolution()
        {
            base.DeleteSolution();

            // Look up the tally target when the id is positive. An id of zero or below clears
            // it.
            if (wrapperLength > 0)
            {
                // The lookup runs again on every wiring. DisconnectImage sends only while this
                // field is non-null.
                nodePosition = Singleton<EventManager>.Instance.CleanDeploymentAndTestStream(wrapperLength);
                
            }
            else if (nodePosition != null && wrapperLength <= 0)
            {
                // An id of zero or below leaves no target, so later events send nothing.
                nodePosition = null;
            }
        }

        public override void OpenActivator()
        {
            // Clearing the target here means events between unwiring and the next DeleteSolution
            // are dropped.
            nodePosition = null;

            base.OpenActivator();
        }

        #endregion

        #region Override from base classes

        protected override void DisconnectImage()
        {
            // Message from event source
            if (OrderLine is BoolValueEventArgs)
            {
                bool fire = (OrderLine as BoolValueEventArgs).BoolValue;

                // Both values are forwarded, so the tally follows the source: true turns the LED
                // on and false turns it off.
                if (nodePosition != null)
                    nodePosition.SendToDisplays(fire ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        #endregion

        public override void DetachAction(MenuItemAttributeRegistryTree eventSource, SymbolRegistryTree mnemonic)
        {
            var parameters = eventSource as SelectionQueueRegistryTree;
            if (parameters != null)
            {
                // Unlike a plain settings update, a new id takes effect right away because
                // DeleteSolution looks up the target again.
                wrapperLength = parameters.ToggleBitmap;
                // Rewire with new Id
                DeleteSolution();
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs MixEventParameters)
        {
            var eventSourceParameters = MixEventParameters as UserKeyTallyEventDestinationSettingsValueEventArgs;
            if (eventSourceParameters != null)
            {
                // The routing id from the settings replaces the current target id, and the lookup
                // is repeated right away.
                wrapperLength = eventSourceParameters.TargetEventRoutingId;
                // Rewire with new Id
                DeleteSolution();
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
        {
            return new SelectionQueueRegistryTree(urlList, cancelInitialized, wrapperLength);
        }

        public override EventModuleSettingsValueEventArgs SelectAction()
        {
            var eventSourceParametersValueEventArgs = new UserKeyTallyEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, wrapperLength);

            return eventSourceParametersValueEventArgs;
        }

        [ProtoContract]
        public class SelectionQueueRegistryTree : ConnectionEditorRegistryTree.GroupDictionaryRegistryTree
        {
            /// <summary>
            /// ProtoMember 1 holds the target id, and DetachAction reads it back through
            /// ToggleBitmap.
            /// </summary>
            [ProtoMember(1)] private readonly int urlInitialized;

            public SelectionQueueRegistryTree()
            {
            }

            public SelectionQueueRegistryTree(int eventSource, int mnemonic, int parentVersion) : base(eventSource, mnemonic)
            {
                urlInitialized = parentVersion;
            }

            public int ToggleBitmap
            {
                get
                {
                    return urlInitialized;
                }
            }
        }
    }
}
