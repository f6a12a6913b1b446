/*
 * Defines an exception type derived from FileOpException whose constructors add no logic and only
 * forward their arguments to the base.
 */
namespace PRIRORA.TalbeVik {
    using PRIRORA.TalbeVik.FileSystem;
    using System;

    internal class ServerSerializer : FileOpException
    {
        public ServerSerializer()
        {
        }

        public ServerSerializer(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as the inner exception.
        /// </summary>
        public ServerSerializer(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
