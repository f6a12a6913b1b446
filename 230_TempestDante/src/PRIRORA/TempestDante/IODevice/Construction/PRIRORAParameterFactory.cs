/*
 * Four sealed factories each override Build to turn a ParameterContext and an array of behaviour
 * objects into one concrete DeviceParameter. Each scans the behaviours with OfType and
 * FirstOrDefault for the first attribute of a single type, so later attributes of that type are
 * ignored. When no such attribute is present, each falls back to a default: a null format
 * specifier, a null serial name, or a false switch value. The constructors are internal, so these
 * factories can only be created from within this assembly.
 */
using System;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Factory to create Str Param object
    /// </summary>
    public sealed class StringParameterFactory: ParameterFactory
    {
        internal StringParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            StringFormatSpecifierAttribute specifierAttribute =
                behaviours.OfType<StringFormatSpecifierAttribute>().FirstOrDefault();

            // The null-conditional yields a null FormatSpecifier when no
            // StringFormatSpecifierAttribute is among the behaviours.
            return new StringDeviceParameter(context) {FormatSpecifier = specifierAttribute?.FormatSpecifier};
        }
    }

    /// <summary>
    /// The String Device Factory
    /// </summary>
    public sealed class StringSerialParameterFactory : ParameterFactory
    {
        internal StringSerialParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            SerialParameterNameAttribute nameAttribute = behaviours.OfType<SerialParameterNameAttribute>().FirstOrDefault();

            string formattedName = null;
            // Without a SerialParameterNameAttribute, formattedName stays null and is passed to
            // the parameter as null; a host that is not a DeviceIO is formatted with number 0.
            if (nameAttribute != null)
            {
                // Serial numbers are formatted using an integer that serves as a device ID.
                formattedName = nameAttribute.GetParameterName(!(context.Host is DeviceIO device)? 0: device.Number);
            }

            return new StringSerialDeviceParameter(context, formattedName);
        }
    }

    /// <summary>
    /// Factory to create Switch Param object
    /// </summary>
    public sealed class SwitchParameterFactory : ParameterFactory
    {
        internal SwitchParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            BoolValueAttribute specifierAttribute =
                behaviours.OfType<BoolValueAttribute>().FirstOrDefault();

            // The switch starts off when no BoolValueAttribute is supplied; otherwise the first
            // attribute's Value is used.
            bool value = false;
            if (specifierAttribute != null)
            {
                value = specifierAttribute.Value;
            }
            return new SwitchDeviceParameter(context, value);
        }
    }

    /// <summary>
    /// Factory to create Switch Param object
    /// </summary>
    public sealed class SwitchWithMomentaryParameterFactory : ParameterFactory
    {
        internal SwitchWithMomentaryParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            BoolValueAttribute specifierAttribute =
                behaviours.OfType<BoolValueAttribute>().FirstOrDefault();

            // Defaults exactly like SwitchParameterFactory; only the constructed parameter type
            // differs.
            bool value = false;
            if (specifierAttribute != null)
            {
                value = specifierAttribute.Value;
            }
            return new SwitchWithMomentaryDeviceParameter(context, value);

        }

    }
}
