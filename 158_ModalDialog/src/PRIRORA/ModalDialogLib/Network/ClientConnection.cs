/*
 * Pairs a client's identification with the WCF operation context it last called from, and derives
 * that client's callback channel and its open state from the context. Channel is null until
 * Context is set.
 */
using System.ServiceModel;

namespace PRIRORA.ModalDialogLib.Network {
    public class ClientConnection {
        public ClientConnection(ClientIdentification id) {
            Id = id;
        }

        public ClientIdentification Id {
            get;
            private set;
        }

        public OperationContext Context {
            get;
            set;
        }

        public IContextChannel Channel {
            get {
                if (Context == null) {
                    return null;
                }
                return Context.Channel;
            }
        }

        /// <summary>
        /// False when Context is null or when the channel is in any state except Opened.
        /// </summary>
        public bool ChannelOpen {
            get {
                return Channel != null && Channel.State == CommunicationState.Opened;
            }
        }

        public override string ToString() {
            return Id + " Channel=" + (Channel != null ? Channel.State.ToString() : "null");
        }
    }
}
