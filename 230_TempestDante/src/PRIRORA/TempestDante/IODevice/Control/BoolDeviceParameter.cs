using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Parameters;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice.Control
{
    /// <summary>
    ///     Provides functionality for Boolean device parameters.
    /// </summary>
    [ParameterType(typeof(BoolParameter))]
    public abstract class BoolDeviceParameter : PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>
    {
        /// <summary>
        ///     Initialise a new instance of <see cref="BoolDeviceParameter" />.
        /// </summary>
        /// <param name="context">The parameter context.</param>
        protected BoolDeviceParameter(ParameterContext context) : base(context.Host)
        {
        }

        /// <summary>
        /// The network parameter is built on request, not in the constructor, and shares this
        /// parameter's name.
        /// </summary>
        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        /// <summary>
        /// Native and formatted values are the same boolean, so conversion always succeeds; sealed
        /// so subclasses cannot change this.
        /// </summary>
        public sealed override bool ConvertFormattedValueToNativeValue(bool formattedValue, out bool nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public sealed override bool ConvertNativeValueToFormattedValue(bool nativeValue, out bool formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }
    }
}
