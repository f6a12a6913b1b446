namespace SolteRen.Domains
{
    public class DanteDomainUuid : ByteArrayId
    {
        public static DanteDomainUuid AdHoc;

        public static DanteDomainUuid None;


        /// <summary>
        /// Writes exactly 16 bytes into t, so t must point to at least that much writable memory.
        /// Returns t so calls can be chained.
        /// </summary>
        internal unsafe dante_domain_uuid* ToDapiDanteDomainUuid(dante_domain_uuid* t)
        {
            CopyToUnmanagedArray((byte*)t, 16);
            return t;
        }
    }
}
