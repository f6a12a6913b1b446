/*
 * Sends input-route changes for registered DSP destinations to an IHandler. Registering a
 * destination subscribes to its input route monitor, so RoutesChanged events reach
 * ProcessDspDestRoutes. When the DSP route-name change notifier calls in, every registered
 * destination's monitor is fetched again and asked to broadcast its routes. The destination list
 * is shared between registration and the notifier thread and is guarded by locking on itself.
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
    public sealed class DspDestRouteNamesRefresher : IHandlesDspRouteNameChanges {

        private readonly DspSignalRouter m_dspSignalRouter;
        private readonly List<IDspDest> m_dspDests = new List<IDspDest>();
        private readonly IHandler m_handler;

        internal DspDestRouteNamesRefresher(IHandler handler) {
            PriroraAssert.Assert(handler != null, "handler is null");
            m_handler = handler;

            m_dspSignalRouter = DeviceEnvironment.Instance.Services.Get<DspSignalRouter>();
            PriroraAssert.Assert(m_dspSignalRouter != null, "m_dspSignalRouter is null");

            // The refresher registers with the notifier before any destination is added. A
            // notification that arrives while the list is empty broadcasts nothing.
            DspRouteNamesChangeNotifier.AddHandler(this);
        }

        public void RegisterRoutingDest(IDspDest dspDest) {
            PriroraAssert.Assert(dspDest != null, "dspDest != null");
            // Adding under the same lock the notification handler holds keeps the list from
            // changing while it is enumerated.
            lock (m_dspDests)
            {
                m_dspDests.Add(dspDest);
            }

            DomainRoutesMonitor<IDspDest> monitor = m_dspSignalRouter.GetInputRouteMonitor(dspDest);
            PriroraAssert.Assert(monitor != null, "monitor != null");
            // Registering the same destination twice adds it twice and subscribes twice, so the
            // handler then gets each change twice.
            monitor.RoutesChanged += HandleRoutesChanged;
        }

        void IHandlesDspRouteNameChanges.HandleDspRouteNameChanges(Address[] dspSourceRouteNamesToRefresh) {
            lock (m_dspDests) {      // Lock for change notifier thread
                // Monitors are looked up from the router on each notification, and every
                // registered destination is rebroadcast.
                foreach (DomainRoutesMonitor<IDspDest> monitor in m_dspDests.Select(m_dspSignalRouter.GetInputRouteMonitor)) {
                    monitor.BroadcastRoutes();
                }
            }
        }

        private void HandleRoutesChanged(object monitor, RoutesEventArgs<IDspDest> args) {
            m_handler.ProcessDspDestRoutes(args);
        }

        public interface IHandler {
            void ProcessDspDestRoutes(RoutesEventArgs<IDspDest> args);
        }
    }
}
