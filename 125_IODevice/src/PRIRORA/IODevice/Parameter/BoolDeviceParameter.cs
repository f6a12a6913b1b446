using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Text listed as accepted values for all boolean parameters; matches what bool.TryParse
    /// accepts, ignoring case.
    /// </summary>
    public static class BoolValueHelper
    {
        public static string StaticAcceptedValues = @"""True"", ""False""";
    }

    /// <summary>
    /// Type-parameterised implementation of IDeviceParameter for boolean parameters.
    /// <para />
    /// Note that this is an abstract base class; a concrete derived type must be declared
    /// for every individual boolean parameter.
    /// </summary>
    public abstract class BoolDeviceParameter<TNativeValue> : DeviceParameter<TNativeValue, bool>
    {
        protected BoolDeviceParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        protected sealed override bool AreConsideredEqual(bool first, bool second)
        {
            return first == second;
        }

        /// <summary>
        /// Rejects unparsable text without issuing a set request; otherwise the result is that of
        /// RequestSet.
        /// </summary>
        protected internal sealed override bool SetValue(string paramValue)
        {
            return bool.TryParse(paramValue, out bool b)
                   &&
                   RequestSet(b);
        }

        public sealed override string AcceptedValues => BoolValueHelper.StaticAcceptedValues;
    }
}
