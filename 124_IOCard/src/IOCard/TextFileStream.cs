/*
 * Describes an I/O card kind and how many channels of each kind it has: SelectIcon, ShowDatabase,
 * ToggleDevice and QuoteDeployment hold the ADC, DAC, Rensavia input and Rensavia output counts.
 * Four presets are registered under numeric ids. QuoteStub returns the preset for an id, or null
 * when none is registered.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public class TextFileStream
    {
        public const int queryID = 16;
        public const int activeFont = 16;
        public const int sessionCache = 16;
        public const int uriHandle = 16;

        readonly ActivityProvider kind;
        ushort adcCount;
        ushort dacCount;
        ushort rensaviaInputCount;
        ushort rensaviaOutputCount;
        bool isStandard;

        public TextFileStream(ActivityProvider cardKind)
        {
            kind = cardKind;
        }

        /// <summary>
        /// These presets must stay above standardCards: static initializers run in textual order,
        /// so moving the dictionary up would store null values.
        /// </summary>
        public static readonly TextFileStream pathCache = new TextFileStream(ActivityProvider.queryID) { IsStandard = true, SelectIcon = 16, ShowDatabase = 16 };
        public static readonly TextFileStream uriCache = new TextFileStream(ActivityProvider.queryID) { IsStandard = true, SelectIcon = 16 };
        public static readonly TextFileStream previousHandler = new TextFileStream(ActivityProvider.queryID) { IsStandard = true, ShowDatabase = 16 };
        public static readonly TextFileStream activePropStore = new TextFileStream(ActivityProvider.activeFont) { IsStandard = true, ToggleDevice = 16, QuoteDeployment = 16 };

        static readonly System.Collections.Generic.Dictionary<int, TextFileStream> standardCards = new System.Collections.Generic.Dictionary<int, TextFileStream>{ { 19, pathCache }, { 18, uriCache }, { 17, previousHandler }, { 35, activePropStore } };

        public static TextFileStream QuoteStub(int id)
        {
            // Returns the shared preset itself, not a copy, so a change through its public count
            // setters affects every caller.
            if( !standardCards.ContainsKey( id ) )
                return null;

            return standardCards[id];
        }

        public ActivityProvider ExtractTextFile { get { return kind; } }
        public bool IsStandard { get { return isStandard; } private set { isStandard = value; } }
        public ushort SelectIcon { get { return adcCount; } set { adcCount = value; } } 
        public ushort ShowDatabase { get { return dacCount; } set { dacCount = value; } }
        public ushort ToggleDevice { get { return rensaviaInputCount; } set { rensaviaInputCount = value; } }
        public ushort QuoteDeployment { get { return rensaviaOutputCount; } set { rensaviaOutputCount = value; } }
    }
}
