using System;
using System.Collections.Generic;

namespace Utils
{
    public interface ProcessLoader
    {
        /// <summary>
        /// These ids are the keys RemovePlugin takes.
        /// </summary>
        IEnumerable<UInt64> ClearLine { get; }

        String RemovePlugin(UInt64 id);
    }
}
