/*
 * Carries the single proxy that the manager reports in its KvmCardProxyCreated event; the proxy
 * cannot be changed after construction.
 */
namespace PRIRORA.KvmCard
{
    public class KvmCardProxyEventArgs
    {
        private KvmCardProxy _kvmCardProxy;

        public KvmCardProxyEventArgs(KvmCardProxy kvmCardProxy)
        {
            KvmCardProxy = kvmCardProxy;
        }

        public KvmCardProxy KvmCardProxy
        {
            get { return _kvmCardProxy; }
            private set { _kvmCardProxy = value; }
        }
    }
}
