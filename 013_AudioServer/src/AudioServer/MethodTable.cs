/*
 * Answers request 242 with reply 33010, which holds the single 16-bit value given to the
 * constructor. Registration happens in the constructor. A request with a nonzero
 * BatchBuildEmulator gets ByteCountError instead of a reply.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class MethodTable:PathDesigner
    {
        readonly ProdAutoSystem                     system;

        readonly ushort value;

        public MethodTable(ProdAutoSystem system, int value)
        {   this.system = system;

            // Convert.ToUInt16 throws OverflowException for values below 0 or above 65535, so a
            // bad value fails at construction rather than when replying.
            this.value = System.Convert.ToUInt16(value);

            system.RxMessageHandler.QuoteActivity(BitmapScope.activeSyncObject, this);
        }

        NetworkStream.NackErrorCodes PathDesigner.FormatStream(ushort command, NetworkStream.VectorManager request)
        {
			PriroraAssert.Assert(command == BitmapScope.activeSyncObject);

			NetworkStream.NackErrorCodes result = NetworkStream.NackErrorCodes.NoError;

            if(request.BatchBuildEmulator != 0)
            {   result = NetworkStream.NackErrorCodes.ByteCountError;
            }
            else
            {   SendReply();
            }

            return result;
        }

        void SendReply()
        {
            NetworkStream.WindowService response = new NetworkStream.WindowService(BitmapScope.lockInitialized, 2);

            response.InsertControl(value);

            system.Comms.ExtractSolution(response);
        }
    }
}
