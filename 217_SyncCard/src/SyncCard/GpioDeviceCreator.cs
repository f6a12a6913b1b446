/*
 * Builds the default I/O layout for an output-style GPIO profile: one Io on the profile's slot and
 * one transmit Component per output, wrapped in a single VectorDictionary. The component count
 * comes from the profile's I/O style, so only analog-out and opto-out profiles are accepted.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    //Class which takes an incompletely specified array of components and fills in the missing values with defaults
    internal class GpioDeviceCreator : DialogQueue
    {
        public const int DefaultSessionId = 2147483647;

        #region Constructors (1)

        public GpioDeviceCreator()
        {}

        #endregion Constructors

        #region Methods (2)

        //This needs to be an array of VectorDictionaries, since multiple IoFamilyProfiles are specified
        public override VectorDictionary[] UncheckRegistry(IoFamilyProfile profile)
        {
            // For either supported style the count is 12, so the components are numbered 1 to 12
            // and named "1" to "12". Any other style throws here, before anything is built.
            int count = GetComponentCount(profile);
            Io io = new Io(profile.Slot, 1, profile.IoStyle, "1", Signals.Tx, DefaultSessionId);
            Component[] components = Enumerable.Range(1, count)
                .Select(number => new Component(io, (ushort)number,
                                                number.ToString(CultureInfo.InvariantCulture), Signals.Tx, DefaultSessionId))
                .ToArray();


            return new[] {new VectorDictionary(io, components)};
        }

        private static int GetComponentCount(IoFamilyProfile profile)
        {
            switch (profile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.ANALOG_OUT:
                    return 12;
                case RoutingAssignerArgs.IoStyle.OPTO_OUT:
                    return 12;
                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }

        #endregion Methods
    } // }}}
} // }}}
