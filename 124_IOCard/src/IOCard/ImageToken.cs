/*
 * Holds fixed channel-layout presets and looks them up by an integer key. Each preset pairs a
 * PaneConverter with start offsets for ADC, DAC and RENSAVIA input and output pairs.
 * UnregisterProcess returns one of four shared preset instances, or null for an unknown key. The
 * offset setters are public, so changing a returned preset changes it for every later lookup.
 * Offsets left out of a preset's initializer stay 0.
 */
using System.Collections.Generic;

namespace PRIRORA.IOCard {
    public class ImageToken {
        /// <summary>
        /// All four offset constants are 16. For example, containerInstance starts both its ADC and
        /// DAC channels at 16, while nameHandle starts only its ADC channels there and leaves DAC
        /// at 0.
        /// </summary>
        public const int childHandler = 16;
        public const int sessionPosition = 16;
        public const int idInstance = 16;
        public const int userDataAvailable = 16;
        private readonly PaneConverter userToken;
        private ushort adcOffset;
        private ushort dacOffset;
        private ushort rensaviaInputPairOffset;
        private ushort rensaviaOutputPairOffset;
        private bool isStandard;
        public ImageToken(PaneConverter userToken) {
            this.userToken = userToken;
        }
        /// <summary>
        /// IsStandard has a private setter, so only initializers inside this class, like these, can
        /// set it to true.
        /// </summary>
        public static readonly ImageToken containerInstance = new ImageToken(PaneConverter.childHandler) { IsStandard = true, ToggleConnection = childHandler, UncheckAddin = sessionPosition };
        public static readonly ImageToken nameHandle = new ImageToken(PaneConverter.childHandler) { IsStandard = true, ToggleConnection = childHandler };
        public static readonly ImageToken firstVersion = new ImageToken(PaneConverter.childHandler) { IsStandard = true, UncheckAddin = sessionPosition };
        public static readonly ImageToken nameLength = new ImageToken(PaneConverter.sessionPosition) { IsStandard = true, IncreasePane = idInstance, DisconnectBookmark = userDataAvailable };
        /// <summary>
        /// Must stay below the four preset fields. Static initializers run in source order, so if
        /// this were declared earlier it would capture null values.
        /// </summary>
        private static readonly Dictionary<int, ImageToken> dictionary = new Dictionary<int, ImageToken> {
            { 19, containerInstance },
            { 18, nameHandle },
            { 17, firstVersion },
            { 35, nameLength }
        };
        /// <summary>
        /// An unknown key gives null rather than throwing, so callers must check the result.
        /// </summary>
        public static ImageToken UnregisterProcess(int numberOfChannels) {
            return dictionary.ContainsKey(numberOfChannels) ? dictionary[numberOfChannels] : null;
        }
        public PaneConverter Exit {
            get {
                return userToken;
            }
        }
        public bool IsStandard {
            get {
                return isStandard;
            }
            private set {
                isStandard = value;
            }
        }
        public ushort ToggleConnection {
            get {
                return adcOffset;
            }
            set {
                adcOffset = value;
            }
        }
        public ushort UncheckAddin {
            get {
                return dacOffset;
            }
            set {
                dacOffset = value;
            }
        }
        /// <summary>
        /// RENSAVIA input pair start offset.
        /// </summary>
        public ushort IncreasePane {
            get {
                return rensaviaInputPairOffset;
            }
            set {
                rensaviaInputPairOffset = value;
            }
        }
        /// <summary>
        /// RENSAVIA output pair start offset.
        /// </summary>
        public ushort DisconnectBookmark {
            get {
                return rensaviaOutputPairOffset;
            }
            set {
                rensaviaOutputPairOffset = value;
            }
        }
    }
}
