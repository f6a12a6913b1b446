/*
 * An exception subclass of FileOpException whose three constructors add nothing, passing any
 * message and inner exception straight to the base.
 */
using System;

namespace PRIRORA.TalbeVik {
    internal class ServerScope : PRIRORA.TalbeVik.FileSystem.FileOpException {
        public ServerScope() { }

        public ServerScope(string colorEnabled)
            : base(colorEnabled) { }

        public ServerScope(string colorEnabled, Exception handlerMap)
            : base(colorEnabled, handlerMap) { }
    }
}
