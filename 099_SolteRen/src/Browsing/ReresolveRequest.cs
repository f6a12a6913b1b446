/*
 * A request that names one device for a reresolve, with a callback run when it gets a response.
 */
namespace SolteRen.Browsing
{
    public class ReresolveRequest : RequestWithCallback<ReresolveRequest>
    {
        private string m_deviceName;

        public ReresolveRequest(string deviceName)
        {
            m_deviceName = deviceName;
        }

        public string DeviceName => m_deviceName;
    }
}
