/*
 * Answers the request with identifier 7 by sending back a board name made of a fixed prefix and
 * the current model's description. The constructor registers this object with the message
 * dispatcher. FormatStream sends the reply only when the request's BatchBuildEmulator is zero.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    // Produce the reply to a command asking for the board name.
    class ConnectionStack:PathDesigner
    {
        readonly ProdAutoSystem system;

        public ConnectionStack(ProdAutoSystem system)
        {
            this.system = system;

            system.RxMessageHandler.QuoteActivity(BitmapScope.wrapperCache, this);
        }

        /// <summary>
        /// Serves both as the reply's size and as the longest name allowed.
        /// </summary>
        const int maxNameLength = 32;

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

        private void SendReply()
        {
            NetworkStream.WindowService response = new NetworkStream.WindowService(BitmapScope.handlerAvailable, maxNameLength);

            string solution = "Example Audio " + Singleton<SystemModel>.Instance.CurrentModel.ToDescription();

            // The name is cut to 32 characters before the assert. The reply is therefore still
            // sent, and the assert message shows the cut name.
            if (solution.Length > maxNameLength)
            {   solution = solution.Truncate(maxNameLength);
                PriroraAssert.Assert(false, "Board name " + solution + " too long.");
            }

            response.ExtractControl(solution);

            system.Comms.ExtractSolution(response);
        }
    }
}
