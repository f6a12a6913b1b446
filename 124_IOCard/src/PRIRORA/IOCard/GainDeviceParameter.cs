/*
 * Models a gain setting in decibels whose allowed range and value depend on the host's operating
 * level. A requested value is limited to the bounds the GainRange delegates give at that moment.
 * It is then converted to a native ushort and written to memory through the host under its lock,
 * but only while the parameter is active. Each operating level change refreshes the value and
 * raises RangeChanged so listeners can re-read the limits. Dispose unhooks that subscription and
 * detaches the range.
 */
#region using

using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib.Ranges;

#endregion

namespace PRIRORA.IOCard
{
    public abstract class GainDeviceParameter : DoubleDeviceParameter, IDecibelRange
    {
        /// <summary>
        /// Assigned by subclasses; it must be set before the limits or AcceptedValues are read,
        /// because those dereference it without a check.
        /// </summary>
        private GainRange gainRange;
        private IHostsGainParameters gainParameterHost;
        private EventHandler rangeChanged;

        protected internal GainDeviceParameter(IHostsGainParameters host) : base(host)
        {
            GainParameterHost = host;
            // The host must not be null here. The subscription keeps this parameter referenced
            // from the operating level until Dispose removes it.
            host.OperatingLevel.ValueChanged += SubscribeToOperatingLevel;
        }

        protected IHostsGainParameters GainParameterHost
        {
            get
            {
                return this.gainParameterHost;
            }

            private set
            {
                this.gainParameterHost = value;
            }
        }

        protected GainRange GainRange
        {
            get
            {
                return this.gainRange;
            }
            set
            {
                this.gainRange = value;
            }
        }

        public double LowerLimitDecibels
        {
            get
            {
                var gainRange = this.GainRange.LowerLimit;
                // The delegate is evaluated on each read rather than cached; a detached range
                // yields 0.
                return gainRange != null ? gainRange() : 0;
            }
        }

        public double UpperLimitDecibels
        {
            get
            {
                var gainRange = this.GainRange.UpperLimit;
                return gainRange != null ? gainRange() : 0;
            }
        }

        protected double GetOperatingLevelDecibels()
        {
            var host = this.GainParameterHost;
            if (host == null)
            {
                // Reached once Dispose has cleared the host.
                throw new InvalidOperationException("No host attached to gain device parameter");
            }
            return host.OperatingLevel.Value;
        }

        protected override double LimitValue(double value)
        {
            // Both limits are re-read through the delegates on every call.
            return RangeLimitHelper.RangeLimit(value, LowerLimitDecibels, UpperLimitDecibels);
        }

        protected override bool AreConsideredEqual(double first, double second)
        {
            // Equality is left to DecibelUtils instead of an exact comparison of doubles.
            return DecibelUtils.GainsAreConsideredEqual(first, second);
        }

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            // Reports 0 and false when no host is attached.
            nativeValue = 0;
            var parameterHost = GainParameterHost;
            return parameterHost != null && parameterHost.ReadGainFromMemory(out nativeValue);
        }

        protected sealed override bool SetValueInHost(double formattedValue)
        {
            // An inactive parameter returns false before any conversion, so nothing reaches
            // memory.
            if (!IsActive)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} WriteToMemory: parameter is not active, so not writing {1} to memory", this, formattedValue);
                return false;
            }
            ushort nativeValue;
            if (!ConvertFormattedValueToNativeValue(formattedValue, out nativeValue)) return false;
            var parameterHost = GainParameterHost;
            if (parameterHost != null)
            {
                // Holding the host's LockObject serialises this write with any other code that
                // locks the same object.
                lock (parameterHost.LockObject)
                {
                    if (parameterHost.SetGainInMemory(nativeValue) == false)
                    {
                        Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} WriteToMemory: FAILED to set memory to {1}", this, formattedValue);
                        return false;
                    }
                }
            }
            return true;
        }

        private void SubscribeToOperatingLevel(object sender, EventArgs e)
        {
            var operatingLevelSetting = sender as IProvidesOperatingLevel;
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} OperatingLevelSettingOnValueChanged: gain recalculating for new OpLvl {1}dBu", this, operatingLevelSetting.Value.ToString("F2"));
            // RefreshValue runs first so the value is current when RangeChanged listeners run.
            RefreshValue();
            OnRangeChanged();
        }

        public override void BuildNetParameter()
        {
            NetParameter = new DoubleGainParameter(Name, this, this);
        }

        public event EventHandler RangeChanged
        {
            add
            {
                // Uses the same lock-free compare-exchange loop as the other event accessors,
                // retried until no other thread has changed the delegate in between.
                EventHandler handler2;
                EventHandler gainRangeChanged = this.rangeChanged;
                do
                {
                    handler2 = gainRangeChanged;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    gainRangeChanged = System.Threading.Interlocked.CompareExchange(ref this.rangeChanged, handler3, handler2);
                }
                while (gainRangeChanged != handler2);
            }

            remove
            {
                EventHandler handler2;
                EventHandler gainRangeChanged = this.rangeChanged;
                do
                {
                    handler2 = gainRangeChanged;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    gainRangeChanged = System.Threading.Interlocked.CompareExchange(ref this.rangeChanged, handler3, handler2);
                }
                while (gainRangeChanged != handler2);
            }
        }

        protected void OnRangeChanged()
        {
            // The local copy guards against a concurrent removal between the null check and the
            // call.
            var handler = this.rangeChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override string AcceptedValues
        {
            get
            {
                return this.GainRange.ToString();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooking and range disposal run whether or not disposing is true, and always before
            // base.Dispose.
            var host = GainParameterHost;

            if (host != null)
            {
                var operatingLevel = host.OperatingLevel;
                if (operatingLevel != null)
                {
                    operatingLevel.ValueChanged -= this.SubscribeToOperatingLevel;
                }
                GainParameterHost = null;
            }

            var gainRange = this.GainRange;
            if (gainRange != null) gainRange.Dispose();

            base.Dispose(disposing);
        }

        public override string ToString()
        {
            // For example, a FormattedValue of 3.456 prints as 3.46dB inside the brackets.
            return string.Format("{0}.{1}[{2}dB]", Host, Name, FormattedValue.ToString("F2"));
        }
    }
}
