/*
 * Declares a sealed, serializable exception for software update errors; its constructors hand
 * their arguments unchanged to the matching Exception base constructors.
 */
using System;

namespace PRIRORA.RalneRen.Platform.SoftwareUpdate
{
    [Serializable]
    internal sealed class SoftwareUpdateException : Exception
    {
        public SoftwareUpdateException(String nameToken)
            : base(nameToken)
        {
        }

        /// <summary>
        /// Takes no arguments, so Exception supplies its default message.
        /// </summary>
        public SoftwareUpdateException()
        {
        }

        public SoftwareUpdateException(String nameToken, Exception reasonCount)
            : base(nameToken, reasonCount)
        {
        }
    }
}
