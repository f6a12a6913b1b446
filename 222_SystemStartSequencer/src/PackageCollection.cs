/*
 * Defines a WCF service contract with a duplex callback type; EditFile is one-way, so callers
 * don't wait for it, while JoinBookmark is request-reply.
 */
using System.ServiceModel;

namespace SystemStartSequencer
{
    [ServiceContract(Namespace = "http://software.example/PRIRORA/SystemStartSequencerService",
       CallbackContract = typeof (ClientEventDelegate))]
    public interface PackageCollection
    {
        bool GenerateDockingPane { get; }

        [OperationContract(IsOneWay = true)]
        void EditFile();

        [OperationContract]
        void JoinBookmark();
    }; // PackageCollection
} // SystemStartSequencer
