using System.Collections.Generic;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// This class is work element for checking for unsaved work.
    /// It keeps a work element for each proxy client, to check for unsaved work.
    /// </summary>
    public class CheckAllUnsavedWorkElement : WorkElement
    {
        /// <summary>
        /// One child check is created per proxy; an empty sequence leaves no children and the run
        /// does nothing.
        /// </summary>
        public CheckAllUnsavedWorkElement(int jobId, string description, IEnumerable<ProxyClient> proxies)
            : base(jobId, description)
        {
            foreach (var proxy in proxies)
            {
                // The constructor registers itself with this parent, so the instance is not kept
                // here.
                new CheckProxyClientUnsavedWorkElement(this,
                    $"Check unsaved proxy client {proxy.Details?.ToString()}", proxy);
            }
        }

        protected override void DoTheWork()
        {
            // Children run one after another in the order the proxies were given.
            foreach (var child in ChildList)
            {
                child.Run();
            }
        }
    }
}
