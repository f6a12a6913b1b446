/*
 * Names six byte codes in two runs: 0 to 2 and 48 to 50.
 */
namespace SyncCard
{
    public class IconSettingsPaneSite
    {
        public const byte childHandler = 0;
        public const byte sessionPosition = 1;
        public const byte idInstance = 2;

        /// <summary>
        /// The second run starts at 48 rather than continuing from 3.
        /// </summary>
        public const byte userDataAvailable = 48;
        public const byte containerInstance = 49;
        public const byte nameHandle = 50;
    }
}
