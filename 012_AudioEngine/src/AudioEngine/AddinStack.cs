using System;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Graphic EQ Module
    /// </summary>
    public sealed class GraphicProcess : CrossfadingEqWithGainFxProcess
    {

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public GraphicProcess(ISendsToConnections config, Int32 consumer)
            : base(config, consumer, 32, FixedRoutes.GRAPHIC_EQ_START_SLOT, 1300, 1303, 1305, 1304, 1307, 1306, 1309, 1308, "Graphic EQs")
        {
            // initialise fields
            Init();
        }

    }

}
