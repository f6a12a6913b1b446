/*
 * Base for gain parameters backed by a host device. It reads its limits from a range object set by
 * the subclass. It converts decibel values to raw values and writes them to host memory under a
 * host lock, and reads raw values back through the host. When the host's NavigateCommand setting
 * changes, it reruns DeleteProject and raises RangeChanged so that listeners re-read the limits.
 * RangeChanged keeps a lock-free handler list. Dispose unsubscribes from the setting, drops the
 * host and disposes the range.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public abstract class XmlFileServiceServerLayout : AssemblyContextServerLayout, IDecibelRange
    {
        /// <summary>
        /// The limit properties and ProcessIcon dereference this range without a null check, so it
        /// must be assigned before they are read.
        /// </summary>
        private TemplateStreamServerLayout limits;

        protected TemplateStreamServerLayout PrintTeltanex
        {
            get { return limits; }
            set { limits = value; }
        }

        private EventHandler rangeChanged;

        private AssistantDesignerServerLayout gainParameterHost;

        /// <summary>
        /// The host and its NavigateCommand must be non-null, because the subscription dereferences
        /// both.
        /// </summary>
        protected internal XmlFileServiceServerLayout(AssistantDesignerServerLayout host) : base(host)
        {
            GainParameterHost = host;
            host.NavigateCommand.ValueChanged += new EventHandler(OperatingLevelSettingOnValueChanged);
        }

        protected AssistantDesignerServerLayout GainParameterHost
        {
            get { return gainParameterHost; }
            private set { gainParameterHost = value; }
        }

        public double LowerLimitDecibels
        {
            get
            {
                TemplateStreamServerLayout range = PrintTeltanex;
                // A range with no lower-limit callback reports 0 dB.
                Func<double> limit = range.LowerLimit;
                if (limit == null)
                {
                    return 0;
                }
                return limit();
            }
        }

        public double UpperLimitDecibels
        {
            get
            {
                TemplateStreamServerLayout range = PrintTeltanex;
                // A range with no upper-limit callback likewise reports 0 dB.
                Func<double> limit = range.UpperLimit;
                if (limit == null)
                {
                    return 0;
                }
                return limit();
            }
        }

        /// <summary>
        /// Returns the current value of the host's NavigateCommand setting, and throws once Dispose
        /// has cleared the host.
        /// </summary>
        protected double DisableTextFile()
        {
            AssistantDesignerServerLayout host = GainParameterHost;
            if (host == null)
            {
                throw new InvalidOperationException("No host attached to gain device parameter");
            }
            return host.NavigateCommand.SearchPartition;
        }

        protected override double TogglePlugin(double value)
        {
            return AspectStreamServerLayout.EnablePane<double>(value, LowerLimitDecibels, UpperLimitDecibels);
        }

        protected override bool SelectComponent(double value, double other)
        {
            return NetworkStackServerLayout.SearchPartition(value, other);
        }

        public override bool ShowIcon(out ushort rawValue)
        {
            rawValue = 0;
            AssistantDesignerServerLayout host = GainParameterHost;
            // Without a host the raw value stays 0 and the read fails.
            return host != null && host.DisposeDomain(out rawValue);
        }

        /// <summary>
        /// The steps run in order: an inactive parameter is skipped with a trace, the value is
        /// converted by TestVector, then it is written under the host's DisposeActivator lock. With
        /// no host, a successful conversion still counts as success. The method is sealed, so
        /// subclasses cannot change this order.
        /// </summary>
        protected sealed override bool NavigateNetwork(double value)
        {
            if (!IsActive)
            {
                syncObjectList.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} WriteToMemory: parameter is not active, so not writing {1} to memory", this, value);
                return false;
            }
            ushort rawValue;
            if (!TestVector(value, out rawValue))
            {
                return false;
            }
            var host = GainParameterHost;
            if (host != null)
            {
                // Locking serializes this write with any other code that locks the same object.
                lock (host.DisposeActivator)
                {
                    if (!(host.ReplaceAssembly(rawValue)))
                    {
                        syncObjectList.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "{0} WriteToMemory: FAILED to set memory to {1}", this, value);
                        return false;
                    }
                }
            }
            return true;
        }

        private void OperatingLevelSettingOnValueChanged(object sender, EventArgs e)
        {
            // The as cast yields null for any other sender type, and the trace dereferences it, so
            // only a DeploymentResolverServerLayout may raise this event.
            DeploymentResolverServerLayout operatingLevel = sender as DeploymentResolverServerLayout;

            syncObjectList.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} OperatingLevelSettingOnValueChanged: gain recalculating for new OpLvl {1}dBu", this, operatingLevel.SearchPartition.ToString("F2"));

            // The subclass first re-applies its value for the new level, and only then are
            // listeners told the range may have changed.
            DeleteProject();
            ViewConnection();
        }

        public override void UpdateCondition()
        {
            NetParameter = new GainParameter(Name, this, this);
        }

        public event EventHandler RangeChanged
        {
            add
            {
                // This compare-and-swap loop combines the new handler with a snapshot of the list.
                // It retries if another thread replaced the field in the meantime, so concurrent
                // subscribers are not lost.
                EventHandler current = rangeChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler) Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref rangeChanged, combined, previous);
                }
                while (current != previous);
            }

            remove
            {
                EventHandler current = rangeChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    // Removal uses the same retry loop, so a concurrent add or remove is never
                    // overwritten.
                    EventHandler remaining = (EventHandler) Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref rangeChanged, remaining, previous);
                }
                while (current != previous);
            }
        }

        protected void ViewConnection()
        {
            // Copying to a local keeps an unsubscribe from clearing the field between the null
            // check and the call.
            var handler = rangeChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }

        public override string ProcessIcon => PrintTeltanex.ToString();

        /// <summary>
        /// Teardown runs whether or not disposing is true. The handler is removed through a new
        /// delegate for the same method, which compares equal to the one subscribed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            AssistantDesignerServerLayout host = GainParameterHost;
            if (host != null)
            {
                DeploymentResolverServerLayout operatingLevel = host.NavigateCommand;
                if (operatingLevel != null)
                {
                    operatingLevel.ValueChanged -= new EventHandler(OperatingLevelSettingOnValueChanged);
                }
                GainParameterHost = null;
            }
            TemplateStreamServerLayout range = PrintTeltanex;
            range?.Dispose();
            base.Dispose(disposing);
        }

        public override string ToString()
        {
            return $"{Host}.{Name}[{FormattedValue.ToString("F2")}dB]";
        }
    }
}
