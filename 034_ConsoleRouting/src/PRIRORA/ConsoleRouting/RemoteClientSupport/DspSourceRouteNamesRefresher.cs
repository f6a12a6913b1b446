/*
 * Sends output-route changes for registered DSP sources to an IHandler. Registering a source
 * subscribes to its output route monitor, so RoutesChanged events reach ProcessDspSourceRoutes.
 * When the DSP route-name change notifier calls in, every registered source's monitor is fetched
 * again and asked to broadcast its routes. The source list is shared between registration and the
 * notifier thread and is guarded by locking on itself.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    public sealed class DspSourceRouteNamesRefresher : IHandlesDspRouteNameChanges {

        private readonly DspSignalRouter m_dspSignalRouter;
        private readonly List<IDspSource> m_dspSources = new List<IDspSource>();
        private readonly IHandler m_handler;

        public DspSourceRouteNamesRefresher(IHandler handler) {
            PriroraAssert.Assert(handler != null, "handler is null");
            m_handler = handler;

            m_dspSignalRouter = DeviceEnvironment.Instance.Services.Get<DspSignalRouter>();
            PriroraAssert.Assert(m_dspSignalRouter != null, "m_dspSignalRouter is null");

            // The refresher registers with the notifier before any source is added. A notification
            // that arrives while the list is empty broadcasts nothing.
            DspRouteNamesChangeNotifier.AddHandler(this);
        }

        public void RegisterRoutingSource(IDspSource dspSource) {
            PriroraAssert.Assert(dspSource != null, "dspSource != null");
            // Adding under the same lock the notification handler holds keeps the list from
            // changing while it is enumerated.
            lock (m_dspSources)
            {
                m_dspSources.Add(dspSource);
            }

            DomainRoutesMonitor<IDspSource> monitor = m_dspSignalRouter.GetOutputRouteMonitor(dspSource);
            PriroraAssert.Assert(monitor != null, "monitor != null");
            // Registering the same source twice adds it twice and subscribes twice, so the handler
            // then gets each change twice.
            monitor.RoutesChanged += HandleRoutesChanged;
        }

        void IHandlesDspRouteNameChanges.HandleDspRouteNameChanges(Address[] dspSourceRouteNamesToRefresh) {
            lock (m_dspSources) {      // Lock for change notifier thread
                // Monitors are looked up from the router on each notification, and every
                // registered source is rebroadcast.
                foreach (DomainRoutesMonitor<IDspSource> monitor in m_dspSources.Select(m_dspSignalRouter.GetOutputRouteMonitor)) {
                    monitor.BroadcastRoutes();
                }
            }
        }

        private void HandleRoutesChanged(object monitor, RoutesEventArgs<IDspSource> args) {
            m_handler.ProcessDspSourceRoutes(args);
        }

        public interface IHandler {
            void ProcessDspSourceRoutes(RoutesEventArgs<IDspSource> args);
        }
    }
}
