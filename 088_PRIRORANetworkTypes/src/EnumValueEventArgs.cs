/*
 * Wraps one enum value as a value event argument and shares one instance per value where the enum
 * allows it. A static constructor builds one shared object per value when every value fits as an
 * index into a small array. The GetEnumValueEventArgs overloads, taking a value, a name or an
 * integer, return those objects when available and new ones otherwise. The non-generic base builds
 * instances by reflection from a Type and exposes the value as a name, an integer and an Enum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(BusFeedValueEventArgs))]
    public class EnumValueEventArgs<TEnum> : EnumValueEventArgs where TEnum : struct, Enum
    {
        private static readonly EnumValueEventArgs<TEnum>[] s_sharedInstances;

        static EnumValueEventArgs()
        {
            // build a shared instances array of this enum type with a slot for each entry in the enum, assuming the enum is small and continuous.
            TEnum[] chanSourceTypes = ((IEnumerable<TEnum>)Enum.GetValues(typeof(TEnum))).Cast<TEnum>().ToArray();

            // The array has one slot more than there are values. Values 0, 1 and 2 fill slots 0 to
            // 2 and leave slot 3 null, while a two-value enum with values 0 and 10 gives length 3,
            // so 10 does not fit.
            var potentialSharedInstances = new EnumValueEventArgs<TEnum>[chanSourceTypes.Length + 1];

            foreach (var chanSourceType in chanSourceTypes)
            {
                int index = Convert.ToInt32(chanSourceType, CultureInfo.InvariantCulture);
                if (index >= 0 && index < potentialSharedInstances.Length)
                    potentialSharedInstances[index] = new EnumValueEventArgs<TEnum>(chanSourceType);
                else
                {
                    // One value out of range disables sharing for the whole enum, so every later
                    // lookup returns null and the factories build new objects.
                    potentialSharedInstances = null;
                    break;
                }
            }

            s_sharedInstances = potentialSharedInstances;
        }

        #region Instance Fields

        [DataMember]
        [ProtoMember(1)]
        private readonly TEnum m_enumValue;

        #endregion
        #region Construction and Destruction

        public static EnumValueEventArgs<TEnum> GetEnumValueEventArgs(TEnum enumValue)
        {
            // Shared objects come from the one-argument constructor and so carry the default
            // SurfaceId; use the surfaceId constructor for any other id.
            return GetSharedValueEventArgs(enumValue) ?? new EnumValueEventArgs<TEnum>(enumValue);
        }

        public static EnumValueEventArgs<TEnum> GetEnumValueEventArgs(EnumValueEventArgs<TEnum> enumValue)
        {
            // Swaps a deserialized copy for the shared instance when one exists. A value with no
            // shared slot, a subclass value or one with another surface id is returned as passed.
            var shared = enumValue.GetSharedValueEventArgs() as EnumValueEventArgs<TEnum>;
            return shared != null && shared.SurfaceId == enumValue.SurfaceId ? shared : enumValue;
        }

        public static EnumValueEventArgs<TEnum> GetEnumValueEventArgs(string enumValueName)
        {
            TEnum enumEntry;
            // On a failed lookup the assert fires first, and then an ArgumentException naming the
            // text and the enum type is thrown.
            if (EnumExtensions.TryGetEnumValue(enumValueName, out enumEntry))
                return GetEnumValueEventArgs(enumEntry);

            PriroraAssert.Assert(false, "EnumValueEventArgs(string) passed name which doesn't have exactly one match in the enum type.");
            throw new ArgumentException($"EnumValueEventArgs(string) passed name {enumValueName} which doesn't give exactly 1 match for enum type {typeof(TEnum)}.");
        }

        public static EnumValueEventArgs<TEnum> GetEnumValueEventArgs(int enumIntValue)
        {
            try
            {
                // Any exception from the conversion or the lookup is written to the console with
                // its stack trace and replaced by an ArgumentException.
                var enumValue = (TEnum) Enum.ToObject(typeof (TEnum), enumIntValue);
                return GetEnumValueEventArgs(enumValue);
            }
            catch(Exception e)
            {
                Console.WriteLine($"EnumAssignerArgs | EnumValueEventArgs Error: {e.StackTrace}");
                throw new ArgumentException($"EnumValueEventArgs(int) passed int value {enumIntValue} which isn't a member of enum type {typeof(TEnum)}.");
            }
        }

        #endregion

        internal static EnumValueEventArgs<TEnum> GetSharedValueEventArgs(TEnum enumValue)
        {
            EnumValueEventArgs<TEnum> result = null;

            if (s_sharedInstances != null)
            {
                // Uses the same index mapping as the static constructor; values outside the array
                // return null.
                int index = Convert.ToInt32(enumValue, CultureInfo.InvariantCulture);
                if (index >= 0 && index < s_sharedInstances.Length)
                {
                    result = s_sharedInstances[index];
                }
            }
            return result;
        }

        internal override EnumValueEventArgs GetSharedValueEventArgs()
        {
            // Only the exact generic type is swapped for a shared object; subclasses such as
            // BusFeedValueEventArgs get null, so they are never replaced by a plain instance.
            if (this.GetType() == typeof(EnumValueEventArgs<TEnum>))
                return GetSharedValueEventArgs(m_enumValue);
            return null;
        }

        #region Instance Properties

        public override Enum EnumValueAsEnum { get { return m_enumValue; } }

        public TEnum EnumValue { get { return m_enumValue; } }

        public override string EnumValueName { get { return EnumValueHelper<TEnum>.GetEnumValueDisplayName(EnumValue); } }

        public override int EnumValueAsInt { get { return Convert.ToInt32(EnumValue, CultureInfo.InvariantCulture); } }

        #endregion


        #region Construction

        /// <summary>
        /// The constructors are protected so that plain instances come from the factories; the
        /// public surfaceId constructor always builds a new object.
        /// </summary>
        protected EnumValueEventArgs() { }

        protected EnumValueEventArgs( TEnum enumValue )
        {
            m_enumValue = enumValue;
        }


        public EnumValueEventArgs(TEnum enumValue, short surfaceId) : this(enumValue)
        {
            SurfaceId = surfaceId;
        }

        #endregion


        #region Instance Methods

        public override string ToString()
        {
            return base.ToString() + " " + m_enumValue;
        }


        /// <summary>
        /// Uses the enum's own ToString, while EnumValueName goes through EnumValueHelper, so the
        /// two can differ.
        /// </summary>
        public override string ToDisplayString()
        {
            return m_enumValue.ToString();
        }

        public bool Equals(EnumValueEventArgs<TEnum> other)
        {
            if( other == null )
                return false;

            // The value is compared first and the exact type second, so a subclass with the same
            // value is not equal; SurfaceId is not compared.
            if( !EqualityComparer<TEnum>.Default.Equals( m_enumValue, other.m_enumValue ) )
                return false;

            return other.GetType() == GetType();
        }


        public override bool Equals( object obj )
        {
            if( obj == this )
                return true;
            return Equals( obj as EnumValueEventArgs<TEnum> );
        }


        public override int GetHashCode()
        {
            return Convert.ToInt32( m_enumValue, CultureInfo.InvariantCulture );
        }

        #endregion
    }

    [DataContract]
    public abstract class EnumValueEventArgs : ValueEventArgs
    {
        #region Static Methods

        public static ValueEventArgs BuildEnumValueEventArgs(Type enumValueEventArgsType, int enumEntryValue)
        {
            // Finds the public static GetEnumValueEventArgs(int) on the given type and calls it
            // with no target. Exceptions from the factory reach the caller wrapped in
            // TargetInvocationException.
            var genericMethod = enumValueEventArgsType.GetMethod( "GetEnumValueEventArgs", new[] { typeof( int ) } );
            PriroraAssert.Assert( genericMethod != null );
            return genericMethod.Invoke( null, new object[] { enumEntryValue } ) as ValueEventArgs;
        }

        public static ValueEventArgs BuildEnumValueEventArgs(Type enumValueEventArgsType, string enumEntryName)
        {
            // Resolves the string factory instead, whose ArgumentException for an unknown name
            // arrives wrapped in the same way.
            var genericMethod = enumValueEventArgsType.GetMethod( "GetEnumValueEventArgs", new[] { typeof( string ) } );
            PriroraAssert.Assert( genericMethod != null );
            return genericMethod.Invoke( null, new object[] { enumEntryName } ) as ValueEventArgs;
        }

        #endregion

        /// <summary>
        /// Returns the shared object for this instance's value, or null when none applies; the
        /// generic GetEnumValueEventArgs uses it to swap in shared objects.
        /// </summary>
        internal abstract EnumValueEventArgs GetSharedValueEventArgs();

        #region Instance Properties

        public abstract string EnumValueName { get; }
        public abstract int EnumValueAsInt { get; }
        public abstract Enum EnumValueAsEnum { get; }

        #endregion
    }
}
