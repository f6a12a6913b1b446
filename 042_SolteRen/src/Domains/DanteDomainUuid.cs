using static SolteRen.Module1;

namespace SolteRen.Domains
{
    /// <summary>
    /// Encapsulates a Dante Domain UUID
    /// </summary>
    public class DanteDomainUuid : ByteArrayId
    {
        /// <summary>
        /// Convenience instance of an Ad Hoc domain UUID. All devices
        /// operating in ad hoc mode will have this uuid
        /// </summary>
        public static DanteDomainUuid AdHoc;

        /// <summary>
        /// Convenience instance of a blank domain UUID. This is returned by
        /// some internal implementations to represent a null value
        /// </summary>
        public static DanteDomainUuid None;

        #region Infrastructure
        internal unsafe dante_domain_uuid* ToDapiDanteDomainUuid(dante_domain_uuid* t)
        {
            // Dante domain UUIDs are byte arrays
            CopyToUnmanagedArray((byte*)t, 16);
            return t;
        }
        #endregion
    }
}
