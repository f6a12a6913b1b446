/*
 * Base for card proxies: it fixes a serial at construction and leaves GPI registration and output
 * clearing to subclasses.
 */
namespace PRIRORA.KvmCard
{
    public abstract class KvmCardProxy
    {
        private string _serial;

        protected KvmCardProxy(string serial)
        {
            Serial = serial;
        }

        public abstract void BuildAndRegisterGpiIO(IODevice.IEnvironment environment, SolraLor.Domains.SubHost gpiSubHostDomain);

        public abstract void ClearAllGpos();

        public string Serial
        {
            get { return _serial; }
            // The private setter keeps the serial fixed, which matters because the manager uses it
            // as the dictionary key.
            private set { _serial = value; }
        }
    }
}
