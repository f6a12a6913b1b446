/*
 * Lists autotuner scale types, each carrying display text at several lengths through Description,
 * ShortDescription and, for five of them, LegendDescription. Custom is 0 and is therefore the
 * default value; Major is 1 and Chromatic is 8. Only the harmonic, melodic and pentatonic scales
 * have a LegendDescription. For those, ShortDescription is the longer form, such as Harm Major,
 * and the legend is the four-letter one, such as HMjr.
 */
using System.ComponentModel;
using ProtoBuf;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Autotuner scale types
    /// </summary>
    public enum AutotunerScaleType
    {
        [ShortDescription("Cstm")]      [Description("Custom")]                               Custom,          // should only be written, not used as input
                                        [ShortDescription("Mjr")]       [Description("Major")]                Major,
                                        [ShortDescription("Mnr")]       [Description("Minor")]                Minor,
        [LegendDescription("HMjr")]     [ShortDescription("Harm Major")] [Description("Harmonic Major")]        HarmonicMajor,
        [LegendDescription("HMnr")]     [ShortDescription("Harm Minor")] [Description("Harmonic Minor")]        HarmonicMinor,
        [LegendDescription("MMnr")]     [ShortDescription("Mel Minor")]  [Description("Melodic Minor")]         MelodicMinor,
        [LegendDescription("PMjr")]     [ShortDescription("Pent Major")] [Description("Pentatonic Major")]      PentatonicMajor,
        [LegendDescription("PMnr")]     [ShortDescription("Pent Minor")] [Description("Pentatonic Minor")]      PentatonicMinor,
                                        [ShortDescription("Chrm")]      [Description("Chromatic")]            Chromatic,
    }
}
