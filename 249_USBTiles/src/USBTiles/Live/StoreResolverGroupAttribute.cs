/*
 * Groups named byte constants, where rootUri, lockList, namesHeader and variablePosition hold 24,
 * 25, 26 and 41, the same values ServerInfoGroupAttribute writes as literal command bytes.
 */
namespace USBTiles.Live
{
    class StoreResolverGroupAttribute
    {
        public const byte handlerCount = 20;

        public const byte generatorList = 23;

        public const byte propStoreLength = 37;

        public const byte rootUri = 24;

        public const byte lockList = 25;

        public const byte namesHeader = 26;

        public const byte captionPosition = 39;

        public const byte timerMap = 40;

        public const byte variablePosition = 41;

        public const byte optionsCount = 45;
    }
}
