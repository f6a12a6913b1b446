using System;
using PRIRORA.Assigner;

namespace AudioEngine
{
    /// <summary>
    /// Graphic EQ Module
    /// </summary>
    public sealed class AddinStack : PathCollection
    {

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public AddinStack(BuilderOptions config, Int32 consumer)
            : base(config, consumer, 32, MemoryCollection.rootWindow, 1300, 1303, 1305, 1304, 1307, 1306, 1309, 1308, "Graphic EQs")
        {
            // initialise fields
            DisposeSymbol();
        }

    }

}
