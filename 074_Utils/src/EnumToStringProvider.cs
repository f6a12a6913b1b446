using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Use Reflection.
    /// Parse Description Attribute to Enum value.
    /// </summary>
    public static class ActivityInvoker
    {
        /// <summary>
        /// Gets the description attribute from enum value.
        ///  If there exist Description Attrribute, then refer to it.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string BatchBuildMenu(this System.Enum value)
        {
            // value.ToString() names a field only when the value is one defined member. Combined
            // flags or undefined values give no field, so field is null here.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Any() ? attributes.First().Description : value.ToString();
        }

        /// <summary>
        /// Gets the enum value with the given description.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="description">The description.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static bool OpenStub<T>(this string description, out T value) where T : struct
        {
            // Only an exact, case-sensitive match on one member counts. No match or several
            // matches give false and default(T).
            var matches = System.Enum.GetValues(typeof(T)).Cast<T>().Where(y => string.Equals(description, TreeNodeEditor<T>.BatchBuildMenu(y))).ToArray();
            int count = matches.Length;

            var found = count == 1;
            value = found ? matches.First() : default(T);
            return found;
        }
    }

    /// <summary>
    /// Convert EnumType to Description.
    /// </summary>
    /// <typeparam name="TEnumType">The type of the enum type.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
    [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
    public static class TreeNodeEditor<TEnumType> where TEnumType : struct
    {
        /// <summary>
        /// Gets the description attribute from enum value.
        ///  If there exist Description Attrribute, then refer to it.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string BatchBuildMenu(TEnumType value)
        {
            // Here too, GetField returns null for a value that is not one defined member.
            object member = value.GetType().GetField(value.ToString());
            FieldInfo field = (FieldInfo)member;
            if (field == null) return value.ToString();
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Any() ? attributes.First().Description : value.ToString();
        }
    }
}
