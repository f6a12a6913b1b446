/*
 * A string parameter whose value lives in an IConMonValueManager, assigned through the explicit
 * ISupportsConMonValueManager property. Reads, host sets, propagation checks and dependency
 * detection are all handed to the shared SlavedToRenraTroDeviceComponentExtensions instance
 * together with that manager. Native and formatted values are the same string. Two values are
 * equal only when string.Equals says so, which is an ordinal, case-sensitive comparison.
 */
using System;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(StringParameter))]
    public sealed class StringDeviceParameter : DeviceParameter<string, string>, ISupportsConMonValueManager
    {
        #region Constructors

        public StringDeviceParameter(ParameterContext context)
            : base(context.Host)
        {
            Name = context.Name;
            // No value manager is assigned yet, so any SetValueInHost call this request leads to
            // returns false.
            SetValue(string.Empty);
        }

        #endregion

        /// <summary>
        /// The explicit implementation is reachable only through the interface, which is why the
        /// members below cast this to read it.
        /// </summary>
        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get
            {
                return conMonValueManager;
            }
            set
            {
                conMonValueManager = value;
            }
        }
        private IConMonValueManager conMonValueManager;

        internal StringFormatSpecifier FormatSpecifier
        {
            get
            {
                return formatSpecifier;
            }
            set
            {
                formatSpecifier = value;
            }
        }
        private StringFormatSpecifier formatSpecifier;

        public override void BuildNetParameter()
        {
            NetParameter = new StringParameter(Name, this);
        }

        protected override bool SetValue(string paramValue)
        {
            // Because native and formatted values are the same, the value goes straight to
            // RequestSet without conversion.
            return RequestSet(paramValue);
        }

        public override string AcceptedValues
        {
            get { return ""; }
        }

        protected override bool AreConsideredEqual(string first, string second)
        {
            // Ordinal comparison: two nulls are equal, and a null never equals an empty string.
            return string.Equals(first, second);
        }

        public override bool ConvertFormattedValueToNativeValue(string formattedValue, out string nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(string nativeValue, out string formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }

        public override bool GetCurrentNativeValue(out string nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue);
        }

        protected override bool SetValueInHost(string formattedValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost(this, ((ISupportsConMonValueManager)this).ConMonValueManager, formattedValue);
        }

        protected override bool ShouldPropagateReceivedNativeValue(string nativeValue, bool isValueFromBulkStatus)
        {
            // The manager-aware check runs first, and the base rule then has to agree as well.
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(nativeValue, this))
            {
                return false;
            }

            bool shouldPropagate =
                base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
            return shouldPropagate;
        }

        protected override bool IsFormattedValueSetViaDependency
        {
            get
            {
                // True only when the manager has recorded a dependency thread that matches the
                // thread of the last request.
                return SlavedToRenraTroDeviceComponentExtensions.Instance
                    .GetCurrentRequestedValueIsFromDependencyThread(((ISupportsConMonValueManager)this).ConMonValueManager);
            }
        }
    }

}
