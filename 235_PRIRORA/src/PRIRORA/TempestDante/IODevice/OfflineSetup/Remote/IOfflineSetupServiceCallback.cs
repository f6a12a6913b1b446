/*
 * Callback contract for the offline setup service: each operation reports a collection change, a
 * prepared or updated device, or a deleted configuration id.
 */
using System.ServiceModel;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Remote
{
    public interface IOfflineSetupServiceCallback
    {
        [OperationContract]
        void HandleCollectionUpdated();

        [OperationContract]
        void HandleNewConfigurationPrepared(OfflineDevice device);

        [OperationContract]
        void HandleConfigurationDeleted(ushort configId);

        [OperationContract]
        void HandleConfigurationUpdated(OfflineDevice device);
    }
}
