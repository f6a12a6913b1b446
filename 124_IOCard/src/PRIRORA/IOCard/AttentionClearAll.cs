using System.Collections.Generic;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    public sealed class AttentionClearAll : BoolDeviceParameter
    {
        private class ParameterHost : IODevice.HardwareObject, IHostsDeviceParameters
        {
            private readonly SeverityTraceSource trace;

            public ParameterHost(SeverityTraceSource trace)
            {
                this.trace = trace;
            }

            string IHostsDeviceParameters.ParameterNamePrefix
            {
                // This prefix, together with an empty suffix, gives the parameter its qualified
                // name.
                get { return "IOCard.AttentionClearAllContext."; }
            }

            string IHostsDeviceParameters.ParameterNameSuffix
            {
                get { return string.Empty; }
            }

            SeverityTraceSource IHostsDeviceParameters.Trace
            {
                get { return trace; }
            }

            bool IHostsDeviceParameters.CanBeWrittenTo
            {
                get { return true; }
            }

            Families IHostsDeviceParameters.Family
            {
                get { return Families.ControlSurface; }
            }
        }

        private readonly List<DeviceParameter<bool>> attentionParameters =
            new List<DeviceParameter<bool>>();

        /// <summary>
        ///     Construction.
        /// </summary>
        /// <param name="trace"><see cref="SeverityTraceSource" /> to emit events via.</param>
        public AttentionClearAll(SeverityTraceSource trace)
            : base(new ParameterHost(trace))
        {
        }

        /// <summary>
        ///     Gets the device parameter name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public override string Name
        {
            get { return "AttentionClearAll"; }
        }

        /// <summary>
        ///     Gets the formatted value for this <see cref="DeviceParameter{TFmt}.Name" />.
        /// </summary>
        public override bool FormattedValue
        {
            // It always reads false because this acts as a momentary trigger with no state of its
            // own.
            get { return false; }
        }

        /// <summary>
        ///     Performs the validation/assured setting of the native setting via
        ///     <see cref="SetValueInHostCommand{TSet}.ExecuteRequest" /> for this method's wrapped command.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>
        ///     <c>true</c> if request passed initial validation for execution.
        /// </returns>
        /// <remarks>
        ///     This is intended to be overriden by derived classes where required to assure static parameter validity.
        /// </remarks>
        public override bool RequestSet(bool value)
        {
            // Only true triggers a clear. A false request returns false without touching any
            // flags.
            return value && SetValueInHost(true);
        }

        protected override bool SetValueInHost(bool formattedValue)
        {
            // The lock here and in Register keeps the list from changing while it is being
            // iterated.
            lock (attentionParameters)
            foreach (DeviceParameter<bool> param in attentionParameters)
                param.RequestSet(false);
            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        /// <summary>
        ///     Gets the current native <see cref="ushort" /> value.
        /// </summary>
        /// <param name="nativeValue">Receives the current native value.</param>
        /// <returns>
        ///     True if the card had sufficient information to formulate the native value.
        /// </returns>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            // Zero matches the constant false formatted value, and returning true reports that the
            // value is always available.
            nativeValue = 0;
            return true;
        }

        public void Register(DeviceParameter<bool>[] attentionDeviceParameters)
        {
            lock (attentionParameters)
            attentionParameters.AddRange(attentionDeviceParameters);
        }
    }
}
