/*
 * Holds console I/O helpers: a fixed slot index constant and a routine that registers extra event
 * argument types for the assigner messages.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ConsoleIO
{
    public static class ConsoleIoUtils
    {
        public const ushort DanteFixedSlotIndex = 15;

        /// <summary>
        /// Adds necessary message types to the prepare and value event args which the various Console will utilise.
        /// </summary>
        public static void RegisterAssignerEventArgsForSolraLorTypes()
        {
            // Each derived args type is registered twice, once as a known type of its base class
            // and once as an extra subtype in the protobuf type model; a type added here belongs
            // in both.
            PrepareEventArgs.AddKnownTypes(typeof(EnumPrepareEventArgs<Families>));

            ValueEventArgs.AddKnownTypes(typeof(DomainNamesValueEventArgs), typeof(EnumValueEventArgs<Families>));

            // Subtypes are registered against the same base classes used in the known-type calls
            // above.
            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(PrepareEventArgs), typeof(EnumPrepareEventArgs<Families>));

            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(ValueEventArgs), typeof(DomainNamesValueEventArgs));
            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(ValueEventArgs), typeof(EnumValueEventArgs<Families>));
        }
    }
}
