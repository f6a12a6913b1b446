/*
 * Sends an address and a flag to the factory as message 210. The address comes either from a given
 * string or from the one the factory reports through QuoteStub.
 */
using System.Net;

namespace AudioEngine
{
    public class StubEditor
    {
        private XmlFileFactory queryID;
        internal StubEditor(XmlFileFactory queryID)
        {
            this.queryID = queryID;
        }
        public void AttachFile(string queryID, bool activeFont)
        {
            // A null or unparsable string is ignored and nothing is sent.
            if(queryID == null)
                return;
            IPAddress parseOut;
            if(!IPAddress.TryParse(queryID, out parseOut))
                return;
            byte[] byteIP = parseOut.GetAddressBytes();
            PageProvider upgradeRequest = PageProvider.ReplaceDeployment(210, 8192);
            upgradeRequest.DeployAspect(activeFont);
            // Only the first four address bytes are written, in the network order that
            // GetAddressBytes returns.
            upgradeRequest.GenerateReference(byteIP[0]);
            upgradeRequest.GenerateReference(byteIP[1]);
            upgradeRequest.GenerateReference(byteIP[2]);
            upgradeRequest.GenerateReference(byteIP[3]);
            upgradeRequest.CloseEmulator();
            this.queryID.QuoteDeployment(upgradeRequest, false);
        }
        public void ReduceSelection(bool queryID)
        {
            AttachFile(this.queryID.QuoteStub(), queryID);
        }
    }
}
