/*
 * Abstract base implementing IRepresentsNameValue whose long name, short name and format component
 * are each the empty string, so every subclass inherits those fixed values.
 */
namespace PRIRORA.DisplayUtils
{
    internal abstract class ActivatorSet : PRIRORA.DisplayUtils.IRepresentsNameValue
    {

        protected ActivatorSet()
        {
        }

        public string LongName
        {
            get { return string.Empty; }
        }
        public string ShortName
        {
            get { return string.Empty; }
        }

        public string FormatComponent
        {
            get { return string.Empty; }
        }
    }
}
