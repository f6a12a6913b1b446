/*
 * Prepare arguments that describe an enum field: which enum type it uses, which value event type
 * carries its values, and which entries are valid, along with their display names. The abstract
 * base lets callers work without knowing TEnum. The generic class fills in these members from its
 * entry list, taking names from EnumValueHelper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public abstract class EnumPrepareEventArgs : PrepareEventArgs
    {
        #region Instance Properties

        public abstract Type EnumType { get; }

        public abstract Type EnumValueEventArgsType { get; }


        #endregion

        public abstract string[] ValidEnumEntryNames { get; }

        public abstract string[] ValidEnumEntryShortNames { get; }


        #region Instance Methods

        public override string ToString()
        {
            return base.ToString() + " Valid entries: " + ValidEnumEntryNames.AsString();
        }

        #endregion
    }


    [DataContract]
    [ProtoContract]
    [ProtoInclude(101, typeof(PRIRORA.NetworkTypes.IODevice.DanteDeviceSampleRatePrepareEventArgs))]
    [ProtoInclude(100, typeof(BusFeedPrepareEventArgs))]
    public class EnumPrepareEventArgs<TEnum> : EnumPrepareEventArgs where TEnum : struct, Enum
    {
        /// <summary>
        /// Null means different things depending on the route. The parameterless constructor leaves
        /// it null, so ValidEnumEntries reads as empty, while assigning null through the setter or
        /// the constructor stores every value of TEnum.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private IReadOnlyList<TEnum> m_validEnumEntries;

        #region Shared Instances

        /// <summary>
        /// Every declared value of TEnum, computed once per closed generic type.
        /// </summary>
        private static readonly IReadOnlyList<TEnum> s_allTEnumValues = ((IEnumerable<TEnum>)Enum.GetValues(typeof(TEnum))).Cast<TEnum>().ToArray();

        #endregion

        #region Instance Properties

        public override Type EnumType { get { return typeof(TEnum); } }

        /// <summary>
        /// Names the closed EnumValueEventArgs type whose static factories
        /// EnumValueEventArgs.BuildEnumValueEventArgs can call by reflection.
        /// </summary>
        public override Type EnumValueEventArgsType { get { return typeof( EnumValueEventArgs< TEnum > ); } }

        #endregion

        #region Construction and Destruction

        public EnumPrepareEventArgs()
        {
            m_validEnumEntries = null;
        }

        public EnumPrepareEventArgs( IReadOnlyList<TEnum> validEntries )
        {
            ValidEnumEntries = validEntries;
        }


        #endregion

        #region Other Instance Methods

        public IReadOnlyList<TEnum> ValidEnumEntries
        {
            get { return m_validEnumEntries ?? Array.Empty<TEnum>(); }
            set { m_validEnumEntries = value ?? s_allTEnumValues; }
        }


        public override string[] ValidEnumEntryNames { get { return ValidEnumEntries.Select(EnumValueHelper<TEnum>.GetEnumValueDisplayName).ToArray(); } }
        public override string[] ValidEnumEntryShortNames { get { return ValidEnumEntries.Select(EnumValueHelper<TEnum>.GetEnumValueShortDisplayName).ToArray(); }}

        #endregion
    }
}
