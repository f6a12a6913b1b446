/*
 * Abstract base for text-valued items; PrintAspect casts CurrentValue to TextValueEventArgs and
 * throws InvalidCastException for any other type.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class DirectoryContext : DialogCollection
    {
        protected DirectoryContext(TextValueEventArgs childHandler)
            : base(childHandler)
        {
        }

        public TextValueEventArgs PrintAspect
        {
            get { return (TextValueEventArgs) CurrentValue; }
        }
    }
}
