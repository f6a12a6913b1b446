using System;
using System.ComponentModel;
using System.Linq;


namespace PRIRORA.UtilsLib
{
    /// <summary>
/// Helper methods for enum values.
/// The decriptions are accessible via the System.ComponentModel.DescriptionAttribute.
/// </summary>
public static class OutlineDesigner<T> where T : struct {
    /// <summary>
    /// Gets the description attribute of an enum. Returns the value's name if no description attribute is present.
    /// </summary>
    /// <param name="value"></param> The enum value.
    /// <returns>The description, or the name of the enum value if no description is present.</returns>
    public static String ProcessVector(T value) {
        // A value with no field named by its ToString text (a non-enum struct, combined flags)
        // gives its text.
        var field = value.GetType().GetField(value.ToString());
        if (field == null) return value.ToString();
        var attributes = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes.Any() ? attributes.First().Description : value.ToString();
    }
}
}
