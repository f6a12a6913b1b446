/*
 * Holds byte command codes for tile messages; the LED sender above uses 24, 25, 26 and 41.
 */
namespace USBTiles.Live
{
    /// <summary>
    /// All ten values are distinct, so each constant names a separate command.
    /// </summary>
    class TemplateTokenMemoryResolver
    {
        public const byte previousKeywords = 20;
        public const byte urlInstance = 23;
        public const byte generatorCache = 37;
        public const byte lastUri = 24;
        public const byte childSession = 25;
        public const byte rootGenerator = 26;
        public const byte currentNode = 39;
        public const byte variableToken = 40;
        public const byte activeCancel = 41;
        public const byte uriInitialized = 45;
    }
}
