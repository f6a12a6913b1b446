/*
 * Shortens IO index names for display, with rules chosen by sub-host. Exact, case-sensitive
 * matches on a few known names become abbreviations or empty strings, and every other name passes
 * through unchanged.
 */
using PRIRORA.ConsoleIO;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    public static class LocalIoIndexNameDisplayHandler
    {
        /// <summary>
        /// A null name throws on Equals or Replace, except under the default case, which returns it
        /// as is.
        /// </summary>
        public static string GetLocalIOIndexCompactString(SubHostID subHost, string ioIndexName)
        {
            string result;
            switch (subHost)
            {
                // These three share rules: "Output" is dropped entirely, so labels show only the
                // slot.
                case SubHostID.Aux:
                case SubHostID.Stem:
                case SubHostID.MixMinus:

                    if (ioIndexName.Equals("Output"))
                    {
                        result = string.Empty;
                    }else if (ioIndexName.Equals("Insert Send"))
                    {
                        result = "Ins";
                    }
                    else 
                    {
                        result = ioIndexName;
                    }
                    break;
                // Channel keeps "Output" visible as "Op" and adds a record-send abbreviation.
                case SubHostID.Channel:
                    if (ioIndexName.Equals("Output"))
                    {
                        result = "Op";
                    }
                    else if (ioIndexName.Equals("Insert Send"))
                    {
                        result = "Ins";
                    }else if (ioIndexName.Equals("Record Send"))
                    {
                        result = "Rec";
                    }
                    else
                    {
                        result = ioIndexName;
                    }
                    break;

                // Master drops "Output" but shows "Monitor Output" as "Mon".
                case SubHostID.Master:
                    if (ioIndexName.Equals("Output"))
                    {
                        result = string.Empty;
                    }
                    else if (ioIndexName.Equals("Insert Send"))
                    {
                        result = "Ins";
                    }
                    else if (ioIndexName.Equals("Monitor Output"))
                    {
                        result = "Mon";
                    }
                    else
                    {
                        result = ioIndexName;
                    }
                    break;

                // Same mapping as Channel except that "Output" becomes empty instead of "Op".
                case SubHostID.DryChannel:
                    if (ioIndexName.Equals("Output"))
                    {
                        result = string.Empty;
                    }
                    else if (ioIndexName.Equals("Insert Send"))
                    {
                        result = "Ins";
                    }else if (ioIndexName.Equals("Record Send"))
                    {
                        result = "Rec";
                    }
                    else
                    {
                        result = ioIndexName;
                    }
                    break;

                // Substring replacement, not an exact match: "Insert Return" gives "Ins Return".
                case SubHostID.MonitorSection:
                    result = ioIndexName.Replace("Insert", "Ins");
                    break;
                default:
                    result = ioIndexName;
                    break;
            }
            return result;
        }
    }
}
