/*
 * A request that names one device for a reconfirm, with a callback run when it gets a response.
 */
namespace SolteRen.Browsing
{
    public class ReconfirmRequest : RequestWithCallback<ReconfirmRequest>
    {
        private string m_deviceName;

        public ReconfirmRequest(string deviceName)
        {
            m_deviceName = deviceName;
        }

        public string DeviceName => m_deviceName;
    }
}
