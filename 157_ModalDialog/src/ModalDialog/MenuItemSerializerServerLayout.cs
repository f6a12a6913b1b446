/*
 * Pairs a client identification with the WCF OperationContext it is reached through.
 * SearchPartition exposes that context's channel, DeployIcon tells whether the channel is open,
 * and ToString describes both for logging.
 */
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkDatabaseLib;
using System.ServiceModel;

namespace PRIRORA.ModalDialogLib
{
    public class MenuItemSerializerServerLayout
    {
        public MenuItemSerializerServerLayout(ClientIdentification id)
        {
            Id = id;
        }

        public ClientIdentification Id
        {
            get => id;
            private set => id = value;
        }

        public OperationContext Context
        {
            get => context;
            // The context can be assigned or replaced after construction, and the channel state is
            // read live on each access.
            set => context = value;
        }

        public IContextChannel SearchPartition
        {
            get
            {
                if (Context == null)
                {
                    return null;
                }

                return Context.Channel;
            }
        }

        public bool DeployIcon
        {
            // A missing context or channel counts as not open, as does any state other than
            // Opened, such as Faulted or Closed.
            get => SearchPartition != null && SearchPartition.State == CommunicationState.Opened;
        }

        public override string ToString()
            => Id + " Channel=" + (SearchPartition != null ? SearchPartition.State.ToString() : "null");

        private ClientIdentification id;
        private OperationContext context;
    }
}
