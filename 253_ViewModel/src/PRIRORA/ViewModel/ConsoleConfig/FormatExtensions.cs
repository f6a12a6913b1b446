/*
 * Converts between FormatName enum values and FormatId names: ToFormatName parses the id's name as
 * an enum member name, whereas IsSameAs compares it with the member's Description attribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PRIRORA.ConfigImportExport;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public static class FormatExtensions
    {
        public static FormatName? ToFormatName(this NetworkTypes.FormatId formatId)
        {
            FormatName formatName;
            // Returns null for names that are not members; the match is case-sensitive and also
            // accepts numeric strings.
            return Enum.TryParse(formatId.Name, out formatName) ? (FormatName?) formatName : null;
        }

        public static bool IsSameAs(this FormatName formatName, NetworkTypes.FormatId formatId)
        {
            var enumName = Enum.GetName(typeof(FormatName), formatName);

            var descriptionAttribute = (DescriptionAttribute)typeof(FormatName).GetField(enumName).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();

            return descriptionAttribute != null && descriptionAttribute.Description == formatId.Name;
        }
    }
}
