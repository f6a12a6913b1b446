/*
 * Answers the request with identifier 8 by sending a fixed-layout reply that carries the console's
 * channel and master counts and its model. The constructor registers the object with the message
 * dispatcher. FormatStream rejects a request whose BatchBuildEmulator is nonzero. Otherwise it
 * builds the reply and sends it through system.Comms.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    class ActionLoader:PathDesigner
    {
        readonly ProdAutoSystem system;

        public ActionLoader(ProdAutoSystem system)
        {
            this.system = system;

            system.RxMessageHandler.QuoteActivity(BitmapScope.wrapperLength, this);
        }

        NetworkStream.NackErrorCodes PathDesigner.FormatStream(ushort command, NetworkStream.VectorManager request)
        {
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
            // Reply identifier 32776 is 8 with its top bit set. Six 16-bit values plus the 8
            // passed with the model text add up to the size of 20 given here.
            NetworkStream.WindowService response = new NetworkStream.WindowService(BitmapScope.optionsCache, 20);

            int channelCount = system.Config.DeployCommand(ControllerPathType.Channel).CurrentIntValue;
            int masterCount  = system.Config.DeployCommand(ControllerPathType.Master) .CurrentIntValue;

            response.InsertControl(1);
            response.InsertControl((ushort) channelCount);
            response.InsertControl((ushort) masterCount);
            response.InsertControl(0);
            response.InsertControl(0);
            response.InsertControl((ushort) channelCount);
            response.ConnectPath(Singleton<SystemModel>.Instance.CurrentModel.ToDescription(), 8);

            system.Comms.ExtractSolution(response);
        }
    }   
}
