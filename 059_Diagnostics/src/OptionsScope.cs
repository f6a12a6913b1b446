/*
 * Delegate type that takes an XmlFileSerializer and returns a bool.
 */
namespace PRIRORA.Diagnostics
{
    internal delegate bool OptionsScope(XmlFileSerializer profile);
}
