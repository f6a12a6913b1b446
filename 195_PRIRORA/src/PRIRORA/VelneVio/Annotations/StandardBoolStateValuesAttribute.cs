/*
 * Boolean annotation that passes the strings "on" then "off" to its string-based base attribute.
 */
using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.VelneVio.Annotations
{
    public class StandardBoolStateValuesAttribute : StringBoolStateValuesAttribute
    {
        public StandardBoolStateValuesAttribute()
            : base("on", "off")
        { }
    }
}
