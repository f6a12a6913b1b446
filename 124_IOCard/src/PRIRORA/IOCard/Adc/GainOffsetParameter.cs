/*
 * Models a read-only dB value that is the sum of offsets contributed by bool parameters.
 * CleanCommandAndAddCommand registers the contributors, lets the subclass hook their change
 * events, and computes a first value. RefreshFormattedValue is protected for subclasses to call
 * again, and SelectValue decides which value of a contributor is read. The parameter starts
 * disabled and is enabled by the first refresh that passes ValidateOffsetters. It has no native
 * form: conversions and host writes all report failure.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.SolraLor.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard.Adc
{
    public abstract class GainOffsetParameter
        : DoubleDeviceParameter, IDecibelRange
    {
        protected GainOffsetParameter(
            IHostsDeviceParameters host
            )
                : base(host)
        {
            IsEnabled = false;
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Copies entries under the same lock that RefreshFormattedValue and Dispose take. Add
        /// throws on a key already present, so each contributor can be registered once. Handlers
        /// are attached outside the lock.
        /// </summary>
        internal void CleanCommandAndAddCommand(
            Dictionary<DeviceParameter<bool>, double> offsetters
            )
        {
            lock (offsettersByParameter)
            {
                foreach (var kvp in offsetters)
                {
                    offsettersByParameter.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (var param in offsetters.Select(h => h.Key))
            {
                AttachValueChangedHandler(param);
            }

            // Computes the value straight away, so the offset matches the contributors' current
            // states.
            RefreshFormattedValue();
        }

        protected abstract void AttachValueChangedHandler(
            DeviceParameter<bool> deviceParameter
            );

        protected virtual void DetachValueChangedHandler(
            DeviceParameter<bool> deviceParameter
            )
        {
        }

        /// <summary>
        /// If ValidateOffsetters rejects, the value and IsEnabled stay unchanged. Otherwise the sum
        /// is taken under the lock and applied after it. For example, high sensitivity on and pad
        /// off give -15.1. With neither on the sum is 0, which is still applied and still enables
        /// the parameter.
        /// </summary>
        protected void RefreshFormattedValue(
            )
        {

            double offset;
            lock (offsettersByParameter)
            {
                if (!ValidateOffsetters(offsettersByParameter))
                {
                    return;
                }

                offset = offsettersByParameter.Where(ShouldApplyOffset).Sum(h => h.Value);
            }

            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "{0} all offsetters confirmed, applying {1}",
                this,
                offset);

            ApplyFormattedValue(offset, true);
            IsEnabled = true;
        }

        /// <summary>
        /// The default accepts any set, so the first refresh always applies a value unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual bool ValidateOffsetters(
            Dictionary<DeviceParameter<bool>, double> offsettingParameters
            )
        {
            return true;
        }

        /// <summary>
        /// An InvertedBoolDeviceParameter reverses the test, so it contributes when its selected
        /// value is false.
        /// </summary>
        private bool ShouldApplyOffset(KeyValuePair<DeviceParameter<bool>, double> offsetter)
        {
            var applyOffset = SelectValue(offsetter.Key);
            if (offsetter.Key is InvertedBoolDeviceParameter)
            {
                return !applyOffset;
            }
            return applyOffset;
        }

        protected abstract bool SelectValue(
            DeviceParameter<bool> deviceParameter
            );

        protected override bool AreConsideredEqual(
            double first, double second
            )
        {
            return DecibelUtils.GainsAreConsideredEqual(first, second);
        }

        /// <summary>
        /// These overrides give the parameter no native value; both conversions and
        /// GetCurrentNativeValue return false with a zero output.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(
            double formattedValue,
            out ushort nativeValue
            )
        {
            nativeValue = 0;
            return false;
        }

        public override bool ConvertNativeValueToFormattedValue(
            ushort nativeValue,
            out double formattedValue
            )
        {
            formattedValue = default(double);
            return false;
        }

        /// <summary>
        /// Refusing host writes leaves RefreshFormattedValue as the only path shown that sets the
        /// value.
        /// </summary>
        protected override bool SetValueInHost(
            double formattedValue
            )
        {
            return false;
        }

        public override void BuildNetParameter(
            )
        {
            NetParameter = new PRIRORA.SolraLor.Parameters.DoubleGainParameter(Name, this, this);
        }

        public override bool GetCurrentNativeValue(
            out ushort nativeValue
            )
        {
            nativeValue = 0;
            return false;
        }

        public override string AcceptedValues
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Clamps to the fixed -100 to +100 dB range, so 150 becomes 100.
        /// </summary>
        protected override double LimitValue(
            double value
            )
        {
            return value.RangeLimit(LowerLimitDecibels, UpperLimitDecibels);
        }

        public double LowerLimitDecibels
        {
            get { return -100; }
        }

        public double UpperLimitDecibels
        {
            get { return 100; }
        }

        /// <summary>
        /// The range never changes, so handlers are neither stored nor raised.
        /// </summary>
        public event EventHandler RangeChanged
        {
            add { }
            remove { }
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}[{2}dB]", Host, Name, FormattedValue.ToString("F2"));
        }

        /// <summary>
        /// Detaches every registered contributor and clears the map under the lock. The base
        /// Dispose runs in finally, even if detaching throws.
        /// </summary>
        protected override void Dispose(
            bool disposing
            )
        {
            try
            {
                if (disposing)
                {
                    lock (offsettersByParameter)
                    {
                        foreach (var param in offsettersByParameter.Keys)
                        {
                            DetachValueChangedHandler(param);
                        }
                        offsettersByParameter.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private Dictionary<DeviceParameter<bool>, double> offsettersByParameter = new Dictionary<DeviceParameter<bool>, double>();
    }
}
