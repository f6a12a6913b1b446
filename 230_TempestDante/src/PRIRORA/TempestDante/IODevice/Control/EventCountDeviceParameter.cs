/*
 * Mirrors a read-only event counter from the device: the host's uint is cast to an int formatted
 * value and published as an IntParameter. Reads go through
 * SlavedToRenraTroDeviceComponentExtensions.Instance with a stored value manager, while every set
 * path returns false and AcceptedValues is null. Each formatted-value update traces whether the
 * count was discovered, reset or changed, by comparing it with the last traced value.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public sealed class EventCountDeviceParameter
        :
        DeviceParameter<uint, int>,
        ISupportsConMonValueManager
    {

        /// <summary>
        /// Holds the last traced formatted value, not a native one. It stays null until the first
        /// trace, and that null is what marks a count as discovered.
        /// </summary>
        int? previousNativeValue;
        IConMonValueManager valueManager;

        public EventCountDeviceParameter(ParameterContext context) : base(context.Host)
        {
            this.Name = context.Name;
        }

        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get { return this.valueManager; }
            set { this.valueManager = value; }
        }

        public override void BuildNetParameter()
        {
            NetParameter = new IntParameter(this.Name, this);
        }

        /// <summary>
        /// Null when the host is not a DeviceIO, when it has no parameterised domain, or when the
        /// domain lookup by host ID finds nothing.
        /// </summary>
        private string DeviceName
        {
            get
            {
                var deviceIo = (Host as DeviceIO);

                var domain = deviceIo?.ParameterisedNetDomain;

                return domain == null ? null : NetManager.Instance.Domains.Lookup(new Address(domain.Address.HostID))?.ToString();
            }
        }

        private void TraceEventCount()
        {
            var deviceName = this.DeviceName;

            // Returning here also leaves previousNativeValue untouched, so the next traced update
            // is compared with the last traced count.
            if (deviceName == null)
                return;

            var prefix = $"{deviceName}: count of event [{Host}]";

            // With no previous value, a count of 5 traces "discovered to be 5". A following 8
            // traces "changed to 8", and a 2 after that, being below 8, traces "reset to 2". An
            // equal value also traces as changed.
            if (previousNativeValue == null)
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} discovered to be {1}.", prefix, this.FormattedValue);
            else if (this.previousNativeValue.Value > this.FormattedValue)
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} reset to {1}.", prefix, this.FormattedValue);
            else
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} changed to {1}.", prefix, this.FormattedValue);

            this.previousNativeValue = this.FormattedValue;
        }

        /// <summary>
        /// Tracing follows the base handling and reads FormattedValue at that point.
        /// </summary>
        protected override void OnFormattedValueUpdated()
        {
            base.OnFormattedValueUpdated();

            this.TraceEventCount();
        }

        protected override bool AreConsideredEqual(
            int first,
            int second)
        {
            return first == second;
        }

        /// <summary>
        /// These are plain casts in both directions, with no range check between uint and int.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(int formattedValue, out uint nativeValue)
        {
            nativeValue = (uint)formattedValue;

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(uint nativeValue, out int formattedValue)
        {
            formattedValue = (int)nativeValue;

            return true;
        }

        public override bool GetCurrentNativeValue(out uint nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager)this).ConMonValueManager,
                out nativeValue);
        }

        /// <summary>
        /// Text requests are always refused, as are host writes below.
        /// </summary>
        protected override bool SetValue(string paramValue)
        {
            return false;
        }

        public override string AcceptedValues
        {
            get { return null; }
        }

        protected override bool SetValueInHost(int formattedValue)
        {
            return false;
        }

        /// <summary>
        /// The extension check must pass before the base class is asked.
        /// </summary>
        protected override bool ShouldPropagateReceivedNativeValue(
            uint nativeValue,
            bool isValueFromBulkStatus)
        {
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(
                nativeValue,
                this))
                return false;

            return base.ShouldPropagateReceivedNativeValue(
                nativeValue,
                isValueFromBulkStatus);
        }

        protected override bool IsFormattedValueSetViaDependency =>
            SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(
                (this as ISupportsConMonValueManager)?.ConMonValueManager,
                null);

        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            /// <summary>
            /// Ignores the behaviours array and returns a new parameter for the context.
            /// </summary>
            protected override DeviceParameter Build(
                ParameterContext context,
                object[] behaviours)
            {
                return new EventCountDeviceParameter(context);
            }
        }
    }
}
