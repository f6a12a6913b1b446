/*
 * Holds a flat set of byte constants numbered one after another from 0x01 to 0x17, so each value
 * is distinct and works as a one-byte code; unlike the single-bit sets elsewhere, these are not
 * meant to be combined with OR.
 */
namespace SyncCard
{
    public class BookmarkCollectionPaneSite
    {
        public const byte childHandler = 0x01;
        public const byte sessionPosition = 0x02;
        public const byte idInstance = 0x03;
        public const byte userDataAvailable = 0x04;
        public const byte containerInstance = 0x05;
        public const byte nameHandle = 0x06;

        public const byte firstVersion = 0x07;
        public const byte nameLength = 0x08;
        public const byte namesList = 0x09;
        public const byte firstOptions = 0x0A;
        public const byte activeCancel = 0x0B;
        public const byte idMap = 0x0C;
        /// <summary>
        /// No constant takes 0x0D: the sequence jumps from 0x0C to 0x0E, so code that switches on
        /// these values has no named case for 0x0D.
        /// </summary>
        public const byte dataMap = 0x0E;
        public const byte lastCategory = 0x0F;
        public const byte previousUserData = 0x10;
        public const byte syncObjectCount = 0x11;
        public const byte parentWindow = 0x12;
        public const byte activeOptions = 0x13;
        public const byte handlerSet = 0x14;
        public const byte reasonPosition = 0x15;
        public const byte idInitialized = 0x16;
        public const byte addressAvailable = 0x17;
    }
}
