/*
 * Holds the fixed description of one eq type: its long and short names, its DspEqType and its
 * maximum Q. Everything except the legend array is set once in the constructor. RegisterTreeNode
 * builds that array lazily from the two names and caches it, and BookmarkLayout passes it to its
 * switch as legends.
 */
using static PRIRORA.AudioEngineLib.DynamicEqProcess;


namespace AudioServer
{
    /// <summary>
    /// Lightweight class holding the names, DSP eq type and maximum Q of
    /// one type of eq.
    /// </summary>
    internal class QueueStream
    {
        /// <summary>
        /// Null until RegisterTreeNode is first read. It is the only field that is not readonly.
        /// </summary>
        private string[] legends;
        private readonly string typeName;
        private readonly string shortTypeName;
        private readonly EqType dspEqType;
        private readonly double maxQ;

        public QueueStream(string typeName, string shortTypeName, EqType dspEqType, double maxQ)
        {
            this.typeName = typeName;
            this.shortTypeName = shortTypeName;
            this.dspEqType = dspEqType;
            this.maxQ = maxQ;
        }


        public string TypeName
        {
            get { return typeName; }
        }

        public string ShortTypeName
        {
            get { return shortTypeName; }
        }

        public EqType DspEqType
        {
            get { return dspEqType; }
        }

        public double MaxQ
        {
            get { return maxQ; }
        }

        public string[] RegisterTreeNode
        {
            get
            {
                // The first read builds the array and stores it. Later reads return that same
                // array object, so writing into it changes what every later caller sees.
                return legends ?? (legends = new[]
                                                   {
                                                       ShortTypeName,
                                                       TypeName
                                                   });
            }
        }
    }
}
