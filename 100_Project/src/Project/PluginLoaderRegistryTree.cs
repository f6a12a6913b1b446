/*
 * Runs a shutdown sequence against the server while reporting progress through a timer object.
 * ControlServiceRegistryTree passes a PluginLoaderRegistryTree, carrying a handler and an
 * AutoResetEvent, to the server's AttachConfig. It then blocks until that event is signalled,
 * forwarding integer progress values to _timer in the meantime, and finally reports 100 whether or
 * not the sequence threw.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    public class PluginLoaderRegistryTree
    {
        private readonly AutoResetEvent _mmrts;
        public PluginLoaderRegistryTree()
        {
            // Starts unsignalled, so the WaitOne in RunCommands blocks until something sets this
            // event.
            _mmrts = new AutoResetEvent(false);
        }

        public EventHandler Handler { get; set; }

        public AutoResetEvent DetachBookmark
        {
            get { return _mmrts; }
        }
    }

    public class ControlServiceRegistryTree
    {
        private readonly Utils.ActionServiceStubLoader _timer;
        private readonly int _timeout;

        public ControlServiceRegistryTree(Utils.ActionServiceStubLoader timer, int timeoutMs)
        {
            _timer = timer;
            _timeout = timeoutMs;
        }

        public void DetachBookmark()
        {
            try
            {
                RunCommands();
            }
            catch (Exception eEx)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(
                    TraceEventType.Error, 0, "Exception during SafeShutdown.RunCommands: {0}", eEx);
            }
            finally
            {
                // Runs even after an exception, so the timer always receives the final value 100.
                _timer.QuoteOptions(_timeout, 100);
            }
        }

        private void RunCommands()
        {
            PluginLoaderRegistryTree eCmd = new PluginLoaderRegistryTree{Handler = UnregisterEditor};
            Singleton<NodeRegistryTree>.Instance.Server.AttachConfig(eCmd);

            // Waits with no timeout, so the call returns only once the event is set.
            eCmd.DetachBookmark.WaitOne();
        }

        private void UnregisterEditor(Object sender, EventArgs e)
        {
            // Event arguments of any other type are ignored.
            IntValueEventArgs eIevma = e as IntValueEventArgs;
            if (eIevma != null)
            {
                _timer.QuoteOptions(_timeout, eIevma.IntValue);
            }
        }
    }
}
