/*
 * Declares an internal FileOpException subtype whose three constructors just forward any message
 * and inner exception to the base.
 */
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik {
    internal class ResourceToken : FileOpException {
        public ResourceToken() {}

        public ResourceToken(string message)
            : base(message) {}

        public ResourceToken(string message, System.Exception innerException)
            : base(message, innerException) {}
    }
}
