/*
 * Exposes a parameter of LedColourType values as an enum device parameter, published on the
 * network as an EnumParameter. A nested factory creates it from a ParameterContext.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class ColourDeviceParameter : 
        EnumDeviceParameter<LedColourType>
    {
        internal ColourDeviceParameter(ParameterContext nameToken)
            : base(nameToken)
        {
        }

        public override void BuildNetParameter()
        {
            this.NetParameter =
                new EnumParameter<LedColourType>(
                    base.Name,
                    this);

            return;
        }

        public sealed class ParameterFactory :
            EnumParameterFactory<LedColourType>
        {
            public ParameterFactory() { }

            /// <summary>
            /// Ignores the behaviours array, and every build returns a fresh ColourDeviceParameter
            /// for the given context.
            /// </summary>
            protected override DeviceParameter Build(
                ParameterContext context,
                object[] behaviours)
            {
                return new ColourDeviceParameter(context);
            }
        }
    }
}
