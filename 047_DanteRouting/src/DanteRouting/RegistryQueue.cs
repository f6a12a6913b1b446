/*
 * Immutable pair of a source value and a destination value with value equality, so two pairs
 * holding equal members compare and hash alike and can serve as keys in hashed collections.
 */
namespace PRIRORA.DanteRouting
{
    internal sealed class RegistryQueue<TSource, TDest>
    {
        public RegistryQueue(TSource stream, TDest audioDest)
        {
            this.stream = stream;
            this.audioDest = audioDest;
        }

        public TSource stream { get; }

        public TDest audioDest { get; }

        public override bool Equals(object value)
        {
            RegistryQueue<TSource, TDest> other = value as RegistryQueue<TSource, TDest>;
            return other != null
                && System.Collections.Generic.EqualityComparer<TSource>.Default.Equals(this.stream, other.stream)
                && System.Collections.Generic.EqualityComparer<TDest>.Default.Equals(this.audioDest, other.audioDest);
        }

        public override int GetHashCode()
        {
            // The arithmetic is unchecked so that multiplication overflow wraps instead of
            // throwing; a null member is hashed through the default comparer without throwing.
            unchecked
            {
                int hash = -1871428062 * -1521134295;
                hash = (hash + System.Collections.Generic.EqualityComparer<TSource>.Default.GetHashCode(this.stream)) * -1521134295;
                return hash + System.Collections.Generic.EqualityComparer<TDest>.Default.GetHashCode(this.audioDest);
            }
        }

        public override string ToString()
        {
            // Null members print as nothing and doubled braces print literal braces, giving for
            // example { stream = A, audioDest = }.
            return string.Format("{{ stream = {0}, audioDest = {1} }}", this.stream?.ToString(), this.audioDest?.ToString());
        }
    }
}
