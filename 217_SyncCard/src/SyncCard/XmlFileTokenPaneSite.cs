/*
 * Defines seven byte constants, each a single distinct bit from 0x01 to 0x40, so they can be
 * combined with OR and tested with AND.
 */
namespace SyncCard
{
    public class XmlFileTokenPaneSite
    {
        public const byte childHandler = 0x01;
        public const byte sessionPosition = 0x02;
        public const byte idInstance = 0x04;
        public const byte userDataAvailable = 0x08;
        public const byte containerInstance = 0x10;
        public const byte nameHandle = 0x20;

        public const byte firstVersion = 0x40;
    }
}
