/*
 * Contract that exposes a read-only sequence of FunctionContext objects through ListPath.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    public interface MemoryFactory {
        IEnumerable<FunctionContext> ListPath { get; }

    }
}
