/*
 * Holds the title, default name and audio input and output channel counts for three device models,
 * with each model's constants sharing one name prefix.
 */
namespace PRIRORA.VelneVio
{
    public class Constants
    {
        public const string ANI22_Title = "ANI22";
        /// <summary>
        /// Each default name is a fixed prefix followed by the model title.
        /// </summary>
        public const string ANI22_DefaultName = "Renvelia-ANI22";
        public const ushort ANI22_AudioChannelInputCount = 2;
        public const ushort ANI22_AudioChannelOutputCount = 2;

        public const string ANI4IN_Title = "ANI4IN";
        public const string ANI4IN_DefaultName = "Renvelia-ANI4IN";
        public const ushort ANI4IN_AudioChannelInputCount = 4;
        /// <summary>
        /// A zero count means the model has no outputs; ANI4OUT has zero inputs in the same way.
        /// </summary>
        public const ushort ANI4IN_AudioChannelOutputCount = 0;

        public const string ANI4OUT_Title = "ANI4OUT";
        public const string ANI4OUT_DefaultName = "Renvelia-ANI4OUT";
        public const ushort ANI4OUT_AudioChannelInputCount = 0;
        public const ushort ANI4OUT_AudioChannelOutputCount = 4;
    }
}
