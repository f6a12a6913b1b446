/*
 * Rewrites a domain name for the status bar based on which flags are set. The steps run in order:
 * dots become spaces, "(Compensated)" becomes "(Comp)", and a trailing " M" is removed. For
 * example, "A.B (Compensated) M" with all three flags becomes "A B (Comp)".
 */
namespace PRIRORA.DualDomainRouting
{
    public static class StatusBarFormatter
    {
        public static string Format(this string domainName, StatusBarFormatFlags flags)
        {
            if (flags.HasBitFlag(StatusBarFormatFlags.SpaceSeparated))
            {
                domainName = domainName.Replace('.', ' ');    
            }

            if (flags.HasBitFlag(StatusBarFormatFlags.AbbreviateCompensated))
            {
                domainName = domainName.Replace("(Compensated)", "(Comp)");
            }

            const string monoLabel = " M";
            // Only one trailing " M" is removed, and only when it is the very end of the string.
            if (flags.HasBitFlag(StatusBarFormatFlags.RemoveMonoLabel) && domainName.EndsWith(monoLabel))
            {
                domainName = domainName.Remove(domainName.Length - monoLabel.Length, monoLabel.Length);
            }

            return domainName;
        }

        public static bool HasBitFlag(this StatusBarFormatFlags groupOfFlags, StatusBarFormatFlags individualFlag)
        {
            // True only when every bit of individualFlag is set in groupOfFlags.
            return (groupOfFlags & individualFlag) == individualFlag;
        }
    }
}
