/*
 * Defines two label display choices: ShowInfo = 0 and ShowSolo = 1.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes
{
    [Obfuscation(Exclude = true)]
    public enum PathLabelLcd
    {
        ShowInfo,
        ShowSolo
    }
}
