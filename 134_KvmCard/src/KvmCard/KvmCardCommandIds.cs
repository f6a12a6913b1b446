/*
 * Gathers eight ushort constants, each equal to the number in its name, on an internal class that
 * holds no state and whose constructor does nothing.
 */
namespace KvmCard
{
    internal class KvmCardCommandIds
    {
        public const ushort Code404      = 404;
        public const ushort Code409           = 409;
        public const ushort Code410                = 410;
        public const ushort Code411             = 411;
        public const ushort Code412        = 412;
        public const ushort Code413    = 413;
        public const ushort Code414   = 414;
        public const ushort Code415       = 415;

        public KvmCardCommandIds()
        { }
    }
}
