/*
 * Names the byte message IDs that ToolbarSiteDatabaseEditor passes to TxMessage.Allocate and
 * GetMessageKey; that class uses only namesInstance, variableHandle, idAvailable and colorLength.
 */
using USBTiles;
using PRIRORA.Severity;
using PRIRORA.FtdiComms;
using PRIRORA.SerialFramework;

namespace USBTiles.Live
    {
    class DiskTreeDatabaseEditor
        {
        public const byte outputID = 20;
        public const byte firstLog = 23;
        public const byte timerHandle =  37;
        public const byte namesInstance =  24;
        public const byte variableHandle =  25;
        public const byte idAvailable =  26;
        public const byte addressAvailable = 39;
        public const byte querySet =  40;
        public const byte colorLength =  41;
        public const byte firstUserData =  45;
        }
    }
