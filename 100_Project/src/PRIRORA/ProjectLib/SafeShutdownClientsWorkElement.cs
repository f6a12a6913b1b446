using System.Collections.Generic;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// This class wraps all the work required to safe shutdown clients.
    /// It has a work element to safe shutdown for each proxy client.
    /// </summary>
    public class SafeShutdownClientsWorkElement : WorkElement
    {

        public SafeShutdownClientsWorkElement(int jobId, string description, IEnumerable<ProxyClient> proxies)
            : base(jobId, description)
        {
            // Each child registers with this parent in its constructor; a null Details only drops
            // the name text.
            foreach (var proxy in proxies)
                new SafeShutdownProxyClientWorkElement(this, "Safe shutdown proxy client " + proxy.Details?.ToString(), proxy);
        }

        protected override void DoTheWork()
        {
            // Clients are shut down one at a time, in the order the proxies were given.
            foreach (var child in ChildList)
            {
                child.Run();
            }
        }
    }
}
