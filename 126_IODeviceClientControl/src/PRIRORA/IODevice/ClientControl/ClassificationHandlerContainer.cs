using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.ClientControl
{
    /// <summary>
    /// The process-wide register of classification handlers, keyed by the classifications their
    /// <see cref="DeviceClassificationAttribute"/>s name.
    /// </summary>
    public class ClassificationHandlerContainer : Singleton<ClassificationHandlerContainer>
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ClassificationHandlerContainer");

        private readonly Dictionary<Classification, ClassificationsHandler> handlers = new Dictionary<Classification, ClassificationsHandler>();
        private readonly object syncObject = new object();

        private ClassificationHandlerContainer()
        {
        }

        /// <summary>
        /// Registers each handler for every classification its class is marked with. Only one
        /// handler may serve a classification.
        /// </summary>
        public void RegisterClassificationsHandlers(params ClassificationsHandler[] classificationsHandlers)
        {
            var pairs = classificationsHandlers
                .SelectMany(handler => handler.GetType()
                    .GetCustomAttributes(typeof(DeviceClassificationAttribute), true)
                    .Cast<DeviceClassificationAttribute>()
                    .Select(attribute => new PartitionFactoryDriveConverter<Classification, ClassificationsHandler>(attribute.Classification, handler)))
                .ToList();

            lock (syncObject)
            {
                foreach (var pair in pairs)
                {
                    if (handlers.TryGetValue(pair.classification, out var registered))
                    {
                        PriroraAssert.Fail($"{registered.GetType().Name} already handles classification {pair.classification}; {pair.handler.GetType().Name} cannot be registered for it");
                    }

                    handlers.Add(pair.classification, pair.handler);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Registered {0}", pair);
                }
            }
        }

        /// <summary>
        /// Finds the handler registered for the classification.
        /// </summary>
        internal bool TryGetHandler(Classification classification, out ClassificationsHandler handler)
        {
            lock (syncObject)
            {
                return handlers.TryGetValue(classification, out handler);
            }
        }
    }
}
