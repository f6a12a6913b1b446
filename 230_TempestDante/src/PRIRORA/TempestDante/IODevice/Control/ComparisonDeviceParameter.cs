#region

using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

#endregion

namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    ///     Important!!! This is only a one-way parameter. It can be used to imply settings on model(s), but does not require
    ///     that the device do anything in response to set calls. Therefore CanSetValueInHost must return false. Do not use set
    ///     methods on this class.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public sealed class ComparisonDeviceParameter
        : BoolDeviceParameter
    {
        /// <summary>
        /// When null, GetCurrentNativeValue falls back to reference equality of the two objects.
        /// </summary>
        private Func<object, object, bool> comparisonFunction;
        private object object1;
        private object object2;

        public ComparisonDeviceParameter(ParameterContext context)
            : base(context)
        {
            Name = context.Name;
        }

        /// <summary>
        ///     Allows us to override the default comparison function of reference equality.
        /// </summary>
        public void SetComparisonFunction(Func<object, object, bool> function)
        {
            comparisonFunction = function;
        }

        public void SetObjectOne(object object1)
        {
            this.object1 = object1;
            // Each side triggers a refresh immediately, so between the two calls the value
            // reflects a half-updated pair.
            RefreshValue();
        }

        public void SetObjectTwo(object object2)
        {
            this.object2 = object2;
            RefreshValue();
        }

        public override bool CanSetValueInHost
        {
            // The value is only derived from the two objects, so hosts must never be asked to
            // apply it.
            get { return false; }
        }

        protected override bool SetValueInHost(
            bool formattedValue)
        {
            return false;
        }

        public override bool GetCurrentNativeValue(
            out bool nativeValue)
        {
            if (comparisonFunction != null)
                nativeValue = comparisonFunction.Invoke(object1, object2);
            else
                nativeValue = object1 == object2;

            return true;
        }
    }
}
