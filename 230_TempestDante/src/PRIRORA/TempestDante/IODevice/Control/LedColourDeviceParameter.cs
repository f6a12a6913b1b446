/*
 * A device parameter for an LedColourType value, exposed on the network as an EnumParameter of
 * that type.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class LedColourDeviceParameter : EnumDeviceParameter<LedColourType>
        {
            public sealed class Factory : EnumParameterFactory<LedColourType>
            {
                public Factory() { }

                protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
                {
                    return new LedColourDeviceParameter(context);
                }
            }

            /// <summary>
            /// The constructor is internal, so code outside this assembly obtains instances through
            /// the nested Factory, which passes the context straight through.
            /// </summary>
            internal LedColourDeviceParameter(ParameterContext context) : base(context) {}

            public override void BuildNetParameter()
            {
                NetParameter = new EnumParameter<LedColourType>(Name, this);
            }
        }
}
