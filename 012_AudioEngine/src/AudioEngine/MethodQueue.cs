/*
 * Interface exposing a getter-only, though still mutable, list of XmlFileContext entries.
 */
using System.Collections.Generic;

namespace AudioEngine
{
    public interface MethodQueue
    {
        IList<XmlFileContext> OpenAssembly { get; }
    }
}
