/*
 * Pairs a BlockType with a Block in an immutable object whose equality, hash and text form all
 * come from both fields. Equal pairs therefore land in the same hash bucket.
 */
using System.Collections.Generic;
using System.Text;

namespace AudioServer
{
    internal sealed class ToolboxStream<T0, T1>
    {
        private readonly T0 _blockType;
        private readonly T1 _block;

        /// <summary>
        /// The constructor parameters share the property names, so the fields are assigned from
        /// them directly.
        /// </summary>
        public ToolboxStream(T0 BlockType, T1 Block)
        {
            _blockType = BlockType;
            _block = Block;
        }

        public T0 BlockType
        {
            get { return _blockType; }
        }

        public T1 Block
        {
            get { return _block; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ BlockType = ");
            builder.Append((object)_blockType);
            builder.Append(", Block = ");
            builder.Append((object)_block);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            ToolboxStream<T0, T1> other = value as ToolboxStream<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(_blockType, other._blockType)
                && EqualityComparer<T1>.Default.Equals(_block, other._block);
        }

        public override int GetHashCode()
        {
            // A different seed from the sibling pair classes, combined with the shared multiplier,
            // gives each field order its own hash.
            int hash = 1154452092;
            hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode(_blockType);
            hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode(_block);
            return hash;
        }
    }
}
