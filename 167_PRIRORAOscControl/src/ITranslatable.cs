/*
 * Contract for settings that convert argument values to and from device form.
 */
namespace PRIRORA.OscControl
{
    internal interface ITranslatable
    {
        bool TranslateValue(object input, out object output);

        bool ReverseTranslateValue(object input, out object output);
    }
}
