namespace SolteRen.Domains
{
    public class DanteDomainUuid : ByteArrayId
    {
        public static DanteDomainUuid AdHoc = new DanteDomainUuid(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });

        public static DanteDomainUuid None = new DanteDomainUuid(new byte[16]);

        /// <summary>
        /// A domain UUID from its bytes; fewer than 16 are padded with zeros.
        /// </summary>
        public DanteDomainUuid(byte[] bytes)
            : base(ValidateAndPad(bytes, 16))
        {
        }

        /// <summary>
        /// Whether this is the UUID every device in ad hoc mode has.
        /// </summary>
        public bool IsAdHocDomainUuid { get { return Equals(AdHoc); } }

        /// <summary>
        /// Whether this names a managed domain: neither blank nor ad hoc.
        /// </summary>
        public bool IsManagedDomainUuid { get { return !Equals(None) && !Equals(AdHoc); } }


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
