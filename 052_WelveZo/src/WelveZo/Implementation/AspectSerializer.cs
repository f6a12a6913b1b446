/*
 * Holds an immutable pair of an id and a word-stream value and gives it value semantics: two
 * instances are equal when both components are equal under their types' default comparers, and the
 * hash code mixes both components.
 */
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.WelveZo.Implementation
{
    sealed class AspectSerializer<T0, T1> {
        readonly T0 idValue;
        readonly T1 wordStreamValue;

        public AspectSerializer(T0 id, T1 wordStream) {
            this.idValue = id;
            this.wordStreamValue = wordStream;
        }

        public T0 id {
            get { return idValue; }
        }

        public T1 wordStream {
            get { return wordStreamValue; }
        }

        /// <summary>
        /// The output has the form { id = ..., wordStream = ... }, and a null component adds
        /// nothing between the labels.
        /// </summary>
        public override string ToString() {
            var builder = new StringBuilder();
            builder.Append("{ id = ");
            builder.Append(idValue);
            builder.Append(", wordStream = ");
            builder.Append(wordStreamValue);
            builder.Append(" }");

            return builder.ToString();
        }

        public override bool Equals(object value) {
            // The cast yields null for a null argument or any other type, so Equals then returns
            // false instead of throwing.
            var pair = value as AspectSerializer<T0, T1>;
            return pair != null
                && EqualityComparer<T0>.Default.Equals(idValue, pair.idValue)
                && EqualityComparer<T1>.Default.Equals(wordStreamValue, pair.wordStreamValue);
        }

        public override int GetHashCode() {
            // The components are folded in a fixed order, so swapping the id and wordStream values
            // usually changes the hash, and a null component adds zero.
            int hash = -283858870;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(idValue);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(wordStreamValue);
            return hash;
        }
    }
}
