/*
 * Lists bundled processing packs with explicit values: None is 0 and PackN is N, for N from 1 to
 * 5; Description holds the labels None and P1 to P5.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Enumerates AudioCore's bundled RackObject processing packages
    /// </summary>
    public enum AudioProcessingPack
    {
        [Description("None")]
        None = 0,

        [Description("P1")]
        Pack1 = 1,

        [Description("P2")]
        Pack2 = 2,

        [Description("P3")]
        Pack3 = 3,

        [Description("P4")]
        Pack4 = 4,

        [Description("P5")]
        Pack5 = 5
    }
}
