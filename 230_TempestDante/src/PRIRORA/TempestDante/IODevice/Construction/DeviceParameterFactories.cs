/*
 * Turns a parameter context plus an array of behaviour attributes into gain device parameters.
 * Each Build picks the first attribute of each kind it needs from the behaviours and falls back
 * when none is present. The plain gain factory passes a null range and a null initial value, while
 * the serial gain factory substitutes a fixed decibel range.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    ///     Provides the base class of enum parameter factories.
    /// </summary>
    /// <typeparam name="TEnum">
    ///     The enum type.
    /// </typeparam>
	public abstract class EnumParameterFactory<TEnum> : ParameterFactory
		where TEnum : struct
	{
	}

    /// <summary>
    ///     Factory for gain parameters.
    /// </summary>
	public sealed class GainParameterFactory : ParameterFactory
	{
        internal GainParameterFactory()
        {
        }

		protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
		{
			// Only the first DecibelRangeAttribute counts; any later ones in behaviours are
			// ignored.
			DecibelRangeAttribute decibelRange =
				behaviours.OfType<DecibelRangeAttribute>().FirstOrDefault();

			DecibelRange range;
			float? initialValue;

			// Without a range attribute, both the range and the initial value are passed to
			// GainDeviceParameter as null.
			if(decibelRange == null)
			{
				range = null;
				initialValue = null;
			}
			else
			{
				range = decibelRange.BuildRange();
				initialValue = decibelRange.InitialValue;	
			}

            return new GainDeviceParameter(context, range, initialValue, 0.0F);
		}
	}

    /// <summary>
    ///     Factory for gain serial parameters.
    /// </summary>
    public sealed class GainSerialParameterFactory : ParameterFactory
    {
        internal GainSerialParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            SerialParameterNameAttribute serialParameterNameAttribute =
            behaviours.OfType<SerialParameterNameAttribute>().FirstOrDefault();

            DecibelRangeAttribute decibelRange =
            behaviours.OfType<DecibelRangeAttribute>().FirstOrDefault();

            string name = null;

            // The name is built from the host's IO number only when the host is a DeviceIO. Any
            // other host, or a null host, passes 0 to GetParameterName. Without the attribute the
            // name stays null.
            if (serialParameterNameAttribute != null)
                name = serialParameterNameAttribute.GetParameterName((context.Host as DeviceIO)?.Number ?? default(int));

            // Unlike GainParameterFactory, a missing range attribute yields a fixed 0 to 100 dB
            // range rather than null. The attribute's InitialValue is not used by this factory.
            var range = decibelRange?.BuildRange() ?? new DecibelRange
            {
                LowerLimitDecibels = 0,
                UpperLimitDecibels = 100
            };
            return new GainSerialDeviceParameter(context, name, range, 0.0F);
        }
    }

}
