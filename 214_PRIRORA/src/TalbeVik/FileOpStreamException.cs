/*
 * Marks stream failures as their own kind of FileOpException; each constructor passes its
 * arguments unchanged to the base.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{ 
    internal class FileOpStreamException : FileOpException
    {
        public FileOpStreamException()
        {
        }

        public FileOpStreamException(string message) : base(message)
        {
        }

        public FileOpStreamException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
