/*
 * Request that carries a device name; on completion the inherited callback receives this same
 * instance.
 */
using Microsoft.Win32.SafeHandles;


namespace SolteRen.Browsing
{
    /// <summary>
    /// Control request for reconfirming device state.
    /// </summary>
    public class ReconfirmRequest : RequestWithCallback<ReconfirmRequest>
    {
        public ReconfirmRequest(string deviceName)
        {
            // The name is stored as given, and null or empty is not rejected.
            m_deviceName = deviceName;
        }


        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }


        private string m_deviceName;
    }
}
