/*
 * Declares an internal exception type derived from FileOpException; each constructor forwards its
 * arguments unchanged to the matching base constructor.
 */
using System;

namespace PRIRORA.TalbeVik {
    internal class PathDictionaryActivityService : PRIRORA.TalbeVik.FileSystem.FileOpException {
        public PathDictionaryActivityService() {}
        public PathDictionaryActivityService(string categoryHeader) : base(categoryHeader) {}
        /// <summary>
        /// Passes containerInstance to the base constructor as the wrapped inner exception.
        /// </summary>
        public PathDictionaryActivityService(string categoryHeader, Exception containerInstance) : base(categoryHeader, containerInstance) {}
    }
}
