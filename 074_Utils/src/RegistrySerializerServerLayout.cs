/*
 * Abstract base declaring an int array property, DisconnectAspect, and a constant id of -1.
 */
namespace PRIRORA.UtilsLib
{
    public abstract class RegistrySerializerServerLayout
    {
        public const int id = -1;

        protected RegistrySerializerServerLayout()
        { }

        public abstract int[] DisconnectAspect { get; }
    }
}
