/*
 * Names integer offsets into a client data buffer, one constant per field, numbered consecutively
 * from 0 to 41 with no gaps or repeats, so each constant is directly the field's index. The class
 * holds no state and its constructor does nothing; callers read the constants through the type
 * name.
 */
namespace AudioEngine
{
    //
    // Offsets to fields in the client data buffer.
    //
    internal class ViewToken
    {
        //
        // MMEDRV EXTERNAL MEM OFFSETS - - - - - - - - - - - - - - - - - - - - - - - -
        //
        public const int LOCAL_ACTIVE_INPUTS = 0;
        public const int LOCAL_ACTIVE_OUTPUTS = 1;
        public const int LOCAL_LATENCY = 2;
        public const int LOCAL_BUFFER_SIZE = 3;
        public const int LOCAL_FREQUENCY = 4;
        public const int LOCAL_EXT_SYNC = 5;
        public const int LOCAL_FORMAT = 6;
        /// <summary>
        /// The UNUSED entries (7 and 10 to 15) keep their indices reserved so the numbering stays
        /// contiguous; if one is put to use, keep its number, because every constant is a fixed
        /// literal and renumbering would move a field that both sides of the buffer rely on.
        /// </summary>
        public const int LOCAL_UNUSED7 = 7;
        public const int LOCAL_FILTER_INPUT_SLOT = 8;
        public const int LOCAL_FILTER_COUNT = 9;
        public const int LOCAL_UNUSED10 = 10;
        public const int LOCAL_UNUSED11 = 11;
        public const int LOCAL_UNUSED12 = 12;
        public const int LOCAL_UNUSED13 = 13;
        public const int LOCAL_UNUSED14 = 14;
        public const int LOCAL_UNUSED15 = 15;
        public const int LOCAL_KEYWORDS_TOKEN = 16;
        public const int LOCAL_FIRST_KEYWORDS = 17;
        public const int LOCAL_NODE_LENGTH = 18;
        public const int LOCAL_CURRENT_LOCK = 19;
        public const int LOCAL_QUERY_STATUS = 20;
        public const int LOCAL_CHILD_VALUES = 21;
        public const int LOCAL_ACTIVE_NAMES = 22;
        public const int LOCAL_FILTER_MAP = 23;
        public const int LOCAL_CURRENT_WINDOW = 24;
        public const int LOCAL_VALUES_HEADER = 25;
        public const int LOCAL_PARENT_NAMES = 26;
        public const int LOCAL_FIRST_CATEGORY = 27;
        public const int LOCAL_SYNC_OBJECT_TOKEN = 28;
        public const int LOCAL_HANDLER_COUNT = 29;
        public const int LOCAL_CURRENT_NAMES = 30;
        public const int LOCAL_REASON_INITIALIZED = 31;
        public const int LOCAL_PARENT_REASON = 32;
        public const int LOCAL_ADDR_HEADER = 33;
        public const int LOCAL_ACTIVE_WINDOW = 34;
        public const int LOCAL_PREVIOUS_OUTPUT = 35;
        public const int LOCAL_ACTIVE_USER_DATA = 36;
        public const int LOCAL_NAME_HEADER = 37;
        public const int LOCAL_VALUES_STATUS = 38;
        public const int LOCAL_NAMES_LIST = 39;
        public const int LOCAL_OPTIONS_LENGTH = 40;
        /// <summary>
        /// This is the highest offset, so a buffer addressed with these constants needs at least 42
        /// entries (indices 0 to 41).
        /// </summary>
        public const int LOCAL_OFFSET_41 = 41;

        // -----------------------------------------------------------------

        public ViewToken()
        {
        }
    }
}
