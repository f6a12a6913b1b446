/*
 * Declares an exception type derived from FileOpException whose three constructors pass their
 * arguments, if any, unchanged to the matching base constructor.
 */
using System;

namespace PRIRORA.TalbeVik.FileSystem
{
    [Serializable]
    class ZipFileOpException : FileOpException
    {
        public ZipFileOpException() 
            : base()
        { }

        public ZipFileOpException(string nameInstance) 
            : base(nameInstance)
        { }

        public ZipFileOpException(string nameInstance, Exception handlerHandle) 
            : base(nameInstance, handlerHandle)
        { }
    }
}
