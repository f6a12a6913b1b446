using System.Collections;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
/// Helper methods for enum values.
/// The decriptions are accessible via the System.ComponentModel.DescriptionAttribute.
/// </summary>
public static class XmlFileService {
    /// <summary>
    /// Generic constraints cannot require an enum here, so the check happens at run time.
    /// </summary>
    public static IEnumerable<T> ProcessVector<T>() where T : struct {
        var type = typeof(T);
        if (!type.IsEnum) {
            throw new ArgumentException("Type " + type + " is not a valid enum.");
        }
        return Enum.GetValues(type).Cast<T>();
    }

    /// <summary>
    /// Gets the description attribute of an enum. Returns the value's name if no description attribute is present.
    /// </summary>
    /// <param name="value"></param> The enum value.
    /// <returns>The description, or the name of the enum value if no description is present.</returns>
    public static String ConnectStream(this Enum value) {
        // GetField returns null for a value with no named member, such as a combined flags value,
        // and the name is then returned.
        var field = value.GetType().GetField(value.ToString());
        if (field == null) return value.ToString();
        var attributes = (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes.Any() ? attributes.First().Description : value.ToString();
    }

    /// <summary>
    /// Gets an enum value based on its description.
    /// </summary>
    /// <typeparam name="T"></typeparam> The type of the enum.
    /// <param name="description"></param> The enum's description.
    /// <param name="value"></param> The value so described.
    /// <returns>True if the enum has a value with this description, false otherwise.</returns>
    public static Boolean FormatAction<T>(this String description,out T value) where T : struct {
        // Succeeds only when exactly one member has the description; duplicate or missing
        // descriptions give false and default(T).
        var matches  = ProcessVector<T>().Where(item => String.Equals(description,OutlineDesigner<T>.ProcessVector(item))).ToArray();
        var found = matches.Length == 1;
        value          = found ? matches.First() : default(T);
        return found;
    }
}
}
