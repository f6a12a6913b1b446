/*
 * Base for decibel parameters whose float formatted value is offset from the float native value
 * and limited by a DecibelRange. The formatted value equals the native value plus NativeOffset,
 * and changing the offset re-derives the formatted value from the unchanged native one. Without an
 * explicit initial value, the parameter starts at the range's lower limit. It re-initialises there
 * whenever the range reports a change, until initialisation fails or the object is disposed.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [SuppressMessage("Microsoft.Design", "CA1052", Justification = "Needs to be extended.")]
    public abstract class DecibelValueDeviceParameter
        :
        DeviceParameter<Single, Single>
    {
        private Single nativeOffset;
        private DecibelRange range;
        private string name;

        protected DecibelValueDeviceParameter(
            ParameterContext context,
            DecibelRange range,
            Single? initialValue = null,
            Single nativeOffset = 0
            )
            :
            base(context.Host)
        {
            this.Name = context.Name;

            this.NativeOffset = nativeOffset;

            this.Range = range;

            // Only the path without an initial value subscribes to RangeChanged. Range must
            // already be assigned at this point because InitialiseToLowerLimit reads it.
            if (initialValue.HasValue)
                this.InitialiseFormattedValue(initialValue.Value);
            else
            {
                if (this.Range != null)
                    this.Range.RangeChanged += this.OnRangeChanged;

                this.InitialiseToLowerLimit();
            }

            return;
        }

        public Single NativeOffset
        {
            get { return this.nativeOffset; }
            private set { this.nativeOffset = value; }
        }

        public DecibelRange Range
        {
            get { return this.range; }
            private set { this.range = value; }
        }

        public sealed override string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
    

        /// <summary>
        /// Blocking stays in force until this is called again with false; calling it with no
        /// argument blocks.
        /// </summary>
        public void BlockSetRequestsWhileRangeChanges(bool block = true)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} BlockSetRequestsWhileRangeChanges: {1}", this, block);

            this.RequestsBlocked = block;
        }

        protected override bool SetValue(string paramValue)
        {
            float formattedValue;

            // Parsing uses the current culture. Unparsable text returns false and no request is
            // made.
            if (!float.TryParse(paramValue, out formattedValue))
                return false;

            return this.RequestSet(formattedValue);
        }

        /// <summary>
        /// Passes the value, together with the range's lower and upper decibel limits cast to
        /// float, to RangeLimitHelper.RangeLimit. Range is dereferenced here, so it must be
        /// non-null.
        /// </summary>
        protected override Single LimitValue(Single value)
        {
            return RangeLimitHelper.RangeLimit(
                value,
                (float)this.Range.LowerLimitDecibels,
                (float)this.Range.UpperLimitDecibels);
        }

        /// <summary>
        /// Order matters: the native value is taken with the old offset before the offset changes.
        /// With a formatted value of -4 and an old offset of 6, the native value is -10. After a
        /// new offset of 3, that native value converts back to -7.
        /// </summary>
        public void UpdateNativeOffset(Single nativeOffset)
        {
            Single nativeValue;

            this.ConvertFormattedValueToNativeValue(this.FormattedValue, out nativeValue);

            this.NativeOffset = nativeOffset;

            this.ProcessNativeValue(nativeValue);
        }

        public override string AcceptedValues
        {
            get
            {
                // Reads Range once so that the null test and ToString use the same reference.
                DecibelRange localRange = this.Range;

                return localRange == null ? "None" : localRange.ToString();
            }
        }

        public override bool ConvertFormattedValueToNativeValue(
            float formattedValue,
            out float nativeValue)
        {
            nativeValue = formattedValue - this.NativeOffset;

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(
            float nativeValue,
            out float formattedValue)
        {
            formattedValue = nativeValue + this.NativeOffset;

            return true;
        }

        /// <summary>
        ///     Initialises the formatted value to the lower limit of the range.
        /// </summary>
        private void InitialiseToLowerLimit()
        {
            DecibelRange localRange = this.Range;

            if (localRange == null)
                return; // nothing to set.

            // A false result detaches the handler, so later range changes no longer re-initialise
            // the value.
            if (!this.InitialiseFormattedValue((float)localRange.LowerLimitDecibels))
                localRange.RangeChanged -= this.OnRangeChanged;

            return;
        }

        private void OnRangeChanged(
            object sender,
            EventArgs e)
        {
            this.InitialiseToLowerLimit();
        }

        /// <summary>
        /// Detaches from the range before dropping it. The base Dispose runs even if that step
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.Range != null)
                        this.Range.RangeChanged -= this.OnRangeChanged;

                    this.Range = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }

            return;
        }
    }
}
