/*
 * Pairs a real value with an effective value and offers a factory that reuses a few static
 * instances for common pairs. Callers of GetDisplayRealValueEventArgs may therefore get the very
 * same object for equal inputs. Equality needs the exact runtime type, an equal EffectiveValue and
 * base equality. The hash XORs the effective value's hash with the base hash.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DisplayRealValueEventArgs : RealValueEventArgs
    {
        #region Instance Fields

        [DataMember]
        [ProtoMember(1)]
        public readonly double EffectiveValue;

        #endregion


        #region Shared Instance Properties

        public static readonly DisplayRealValueEventArgs Zero = new DisplayRealValueEventArgs(0.0, 0.0);
        public static readonly DisplayRealValueEventArgs One = new DisplayRealValueEventArgs(1.0, 1.0);
        public static readonly DisplayRealValueEventArgs FaderClosedDB = new DisplayRealValueEventArgs(-10000.0, -10000.0);
        public static readonly DisplayRealValueEventArgs OneHundred = new DisplayRealValueEventArgs(100.0, 100.0);

        public static readonly DisplayRealValueEventArgs ValueZeroEffectiveValueFaderClosedDb =
            new DisplayRealValueEventArgs(0.0, -10000.0);

        #endregion
        #region Construction and Destruction

        public static DisplayRealValueEventArgs GetDisplayRealValueEventArgs(double realValue, double effectiveValue)
        {
            // Only five exact pairs map to shared objects: (0, 0), (0, -10000), (-10000, -10000),
            // (100, 100) and (1, 1). Any other pair, including 0 with some other effective value,
            // leaves result null and gets a new instance.
            DisplayRealValueEventArgs result = default(DisplayRealValueEventArgs);

            // commonise some common instances we're likely to use often
            // if you are using a range.... why are you trying to create
            // the same object over and over again?!
            if (realValue.Equals(0.0))
            {
                if (effectiveValue.Equals(0.0))
                {
                    result = Zero;
                }
                else if (effectiveValue.Equals(-10000.0))
                {
                    result = ValueZeroEffectiveValueFaderClosedDb;
                }
            }
            else if (realValue.Equals(-10000.0) && effectiveValue.Equals(-10000.0))
            {
                result = FaderClosedDB;
            }
            else if (realValue.Equals(100.0) && effectiveValue.Equals(100.0))
            {
                result = OneHundred;
            }
            else if (realValue.Equals(1.0) && effectiveValue.Equals(1.0))
            {
                result = One;
            }

            if (result == null)
            {
                result = new DisplayRealValueEventArgs(realValue, effectiveValue);
            }

            return result;
        }

        /// <summary>
        /// The base receives only the real value, so no surface id is set through this constructor.
        /// </summary>
        public DisplayRealValueEventArgs(double realValue, double effectiveValue) : base(realValue)
        {
            EffectiveValue = effectiveValue;
        }

        public DisplayRealValueEventArgs() {}


        public override string ToString()
        {
            return base.ToString() + " (" + EffectiveValue + ")";
        }


        public bool Equals(DisplayRealValueEventArgs other)
        {
            if( other == null )
                return false;

            if( other.GetType() != GetType() )
                return false;

            // double.Equals treats NaN as equal to NaN, unlike ==.
            if( !EffectiveValue.Equals(other.EffectiveValue ) )
                return false;

            return base.Equals( other );
        }


        public override bool Equals( object obj )
        {
            if( obj == this )
                return true;
            return Equals( obj as DisplayRealValueEventArgs );
        }

        public override int GetHashCode()
        {
            return EffectiveValue.GetHashCode() ^ base.GetHashCode();
        }

        #endregion
    }
}
