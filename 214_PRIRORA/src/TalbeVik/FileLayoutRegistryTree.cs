using System;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Represents an error that occurs during a file operation.
    /// </summary>
    class FileLayoutRegistryTree : PRIRORA.TalbeVik.FileSystem.FileOpException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FileLayoutRegistryTree()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="urlList">
        /// Message describing the error.
        /// </param>
        public FileLayoutRegistryTree(string urlList)
            : base(urlList)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="urlList">
        /// Message describing the error.
        /// </param>
        /// <param name="cancelInitialized">
        /// The exception that caused this error.
        /// </param>
        public FileLayoutRegistryTree(string urlList, System.Exception cancelInitialized)
            : base(urlList, cancelInitialized)
        {

        }
    }
}
