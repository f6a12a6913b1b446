/*
 * Immutable pair of a stream value and a destination value, with value equality over both parts,
 * so equal pairs hash and compare alike.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteRouting
{
    internal sealed class ClientScope<TStream, TAudioDest>
    {
        #region Instance Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TStream streamValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly TAudioDest audioDestValue;

        #endregion

        #region Constructors

        [DebuggerHidden]
        public ClientScope(TStream streamValue, TAudioDest audioDestValue)
        {
            this.streamValue = streamValue;
            this.audioDestValue = audioDestValue;
        }

        #endregion

        #region Instance Properties

        public TStream stream
        {
            get { return streamValue; }
        }

        public TAudioDest audioDest
        {
            get { return audioDestValue; }
        }

        #endregion

        #region Instance Methods

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast on this sealed type means only another ClientScope with the same type
            // arguments can compare equal.
            var other = value as ClientScope<TStream, TAudioDest>;

            // The default comparers handle null components, so two pairs with null streams compare
            // equal when their destinations match.
            return null != other
                   && EqualityComparer<TStream>.Default.Equals(streamValue, other.streamValue)
                   && EqualityComparer<TAudioDest>.Default.Equals(audioDestValue, other.audioDestValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash code mixes the two component hashes with a fixed multiplier. The unchecked
            // keyword lets the constant product wrap instead of failing to compile.
            return (unchecked(-1521134295*
                    -1042817544) + EqualityComparer<TStream>.Default.GetHashCode(streamValue))*-1521134295 +
                   EqualityComparer<TAudioDest>.Default.GetHashCode(audioDestValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null component is formatted as empty text, giving output such as "{ stream = ,
            // audioDest = x }".
            return string.Format(null,
                                 "{{ stream = {0}, audioDest = {1} }}", streamValue?.ToString(), audioDestValue?.ToString());
        }

        #endregion
    }
}
