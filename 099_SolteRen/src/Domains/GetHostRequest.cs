/*
 * Carries the reply to a host query: the hostname starts empty and the port at 0 until the
 * internal setters fill them, and callers read both through the properties.
 */
namespace SolteRen.Domains
{
    public class GetHostRequest : RequestWithCallback<GetHostRequest>
    {
        private string m_hostname;
        private ushort m_port;

        public GetHostRequest()
        {
            m_hostname = string.Empty;
            m_port = 0;
        }

        public string Hostname  { get { return m_hostname; } }
        public ushort Port      { get { return m_port; } }

        internal void SetHostname(string hostname)
        {
            m_hostname = hostname;
        }

        internal void PriroraSetPort(ushort port)
        {
            m_port = port;
        }
    }
}
