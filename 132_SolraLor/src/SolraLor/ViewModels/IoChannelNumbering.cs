/*
 * Derives a channel number from the leading decimal digits of an Io's name and a component named L
 * or R, returning -1 otherwise.
 */
using PRIRORA.SolraLor.Domains;

using System.Linq;

using PRIRORA.UtilsLib;

namespace SolraLor.ViewModels
{
    static class IoChannelNumbering
    {
        internal static int GetChannelNumber(Io disk, Component component)
        {
            PriroraAssert.Assert(disk != null);
            PriroraAssert.Assert(component != null);

            int id;
            // Only digits before the first non-digit count, so a disk named "4x" with component
            // "R" gives 5.
            if (int.TryParse(new string(disk.Name.TakeWhile(char.IsDigit).ToArray()), out id))
            {
                switch (component.Name)
                {
                    case "L":
                        return id;

                    case "R":
                        return id + 1;
                }
            }
            return -1;
        }
    }
}
