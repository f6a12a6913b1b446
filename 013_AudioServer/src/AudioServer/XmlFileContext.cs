/*
 * A momentary trigger switch labelled for copying the main path pan to send pans. It shows LED On
 * and Off states and, each time it is triggered, logs the request and then asks the owning
 * ComponentHelper to act through EnableDevice.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioServer
{
    internal class XmlFileContext : TriggerSwitchGenericFunction
    {
        private static readonly string[] legends = new string[] { "CpyP", "Copy Pan", "Copy Main Path Pan to Send Pan" };
        /// <summary>
        /// This source is built with SourceLevels.Warning, while TriggerInput logs at Information
        /// level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CopyMainPanToSendPanFunction", SourceLevels.Warning);
        private readonly ComponentHelper block;

        public XmlFileContext(string name, AssignerRegularity regularity, int regular,
            int index, ComponentHelper owner)
            : base(name, regularity, regular, index, legends, LedStatus.On, LedStatus.Off)
        {
            block = owner;
        }

        /// <summary>
        /// The log entry is written before the owner is called, so it appears even if EnableDevice
        /// fails.
        /// </summary>
        protected override void TriggerInput()
        {
            trace.TraceEvent(TraceEventType.Information, "{0} About to copy Main pans to per-send Pans",
                GenericAssignerFunction.Id);

            block.EnableDevice();
        }
    }
}
